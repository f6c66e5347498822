/*
 * Runs an SQL statement as a workflow step over the messaging layer. BeginStep builds one CG:AG:DQ
 * request from the designer properties, registers reply handlers, starts a guard timer and sends
 * the request. A CG_AG_QR reply goes to HandleQR, which fills ResultSet, ResultRows and
 * ErrorStatus and picks Next or Fail from its RS field. A CG_AG_ER reply carrying this run's
 * token, an exception while formatting or sending, or the timer running out ends the step with
 * Fail. The token generated in each BeginStep is what ties error replies to this request.
 */
using System;
using System.Text;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;
using System.Globalization;

namespace Fenrorel.StepLibrary
{
    /// <summary>
    /// Send a database query (in SQL) to a database.
    /// </summary>
    [ReturnCodes("Next", "Fail")]
    [DesignerPaletteCategory("Database")]
    [DesignerDisplayName("Data Query")]
    [DesignerDescription("Request to execute a database query using SQL.")]
    [ConsumesMessages]
    public class DataQuery : StepBase
    {
        /// <summary>
        /// Empty RowLimit and Timeout fail int.TryParse in BeginStep, so by default neither \RL nor
        /// \XT is sent. GeneratesResultset starts at Yes, so a new step asks for rows unless it is
        /// set otherwise.
        /// </summary>
        public DataQuery()
        {
            QueryText = string.Empty;
            GeneratesResultset = "Yes";
            RowLimit = string.Empty;
            Timeout = string.Empty;
        }

        [DesignerDisplayName("Query Text")]
        [DesignerDescription("The SQL query that will be executed against the database.")]
        public string QueryText
        {
            private get;
            set;
        }

        [LegalValues("Yes", "No")]
        [DesignerDisplayName("Generates Resultset")]
        [DesignerDescription("Set to Yes to retrieve the results of the query. Generally, set to Yes for SELECT queries and No, for INSERT, UPDATE and DELETE queries.")]
        public string GeneratesResultset
        {
            private get;
            set;
        }

        [Optional]
        [DesignerDisplayName("Row Limit")]
        [DesignerDescription("The maximum number of rows to return if a Resultset is required. Default value is 25.")]
        public string RowLimit
        {
            private get;
            set;
        }

        [Optional]
        [DesignerDisplayName("Time Out")]
        [DesignerDescription("The number of seconds to allow for the query before failing this step for taking too long. Default value is 5 seconds.")]
        public string Timeout
        {
            private get;
            set;
        }

        /// <summary>
        /// Written only by HandleQR, so it stays null until a query reply arrives.
        /// </summary>
        [Optional]
        [DesignerDisplayName("Result Set")]
        [DesignerDescription("The results of the query if Generates Resultset is used.  The data will contain at most Row Limit specified number of rows.")]
        public string ResultSet
        {
            get;
            private set;
        }
        [Optional]
        [DesignerDisplayName("Result Rows")]
        [DesignerDescription("If Generates Resultset is used, the number of rows in the result set. Otherwise the number of rows affected.")]
        public string ResultRows
        {
            get;
            private set;
        }

        [Optional]
        [DesignerDisplayName("Error Status")]
        [DesignerDescription("For use for diagnostic purposes only. If executing the query generated an error, the error reported by the database interface.")]
        public string ErrorStatus
        {
            get;
            private set;
        }

        /// <summary>
        /// A null value reads as "5", which BeginStep turns into a 15-second timer. A set value
        /// must parse as an int, because BeginStep reads it with int.Parse.
        /// </summary>
        private string _LookupTimeout;
        [Optional]
        [DesignerDisplayName("Lookup Timeout")]
        [DesignerDescription("The number of seconds to run the query for before timing out. Defaults to 5 seconds")]
        public string LookupTimeout
        {
            protected get
            {
                return _LookupTimeout != null ? _LookupTimeout : "5";
            }

            set
            {
                _LookupTimeout = value;
            }
        }

        public override void BeginStep()
        {
            // The timer runs 10 seconds past LookupTimeout; for example, the default "5" gives 15
            // seconds. On expiry, TimerExpired ends the step with Fail.
            int timeoutValue = int.Parse(this.LookupTimeout);
            timeoutValue = timeoutValue + 10;
            this.StartTimer(timeoutValue);

            // Format "N" gives 32 hex digits with no hyphens. The token is sent as \TK so the
            // error handler can tell this request's errors from others.
            string msgToken = System.Guid.NewGuid().ToString("N");
            // Only error messages that MatchesErrorMessageToken pairs with this token end the
            // step; all other error messages are ignored.
            this.MessageHandler["CG_AG_ER"] = (msg) =>
                {
                    if (LibraryUtility.MatchesErrorMessageToken(msg, msgToken))
                    {
                        this.StepTrace(msg.Message);
                        this.EndStep("Fail");
                    }
                };
            // Query replies are not checked against the token: any CG_AG_QR delivered to this step
            // goes to HandleQR.
            this.MessageHandler["CG_AG_QR"] = this.HandleQR;
            try
            {
                // The comparison ignores case, so "yes" or "YES" adds \GR, while "No" or any other
                // text leaves it out.
                string resultSetMessage = string.Compare(
                            this.GeneratesResultset,
                            "Yes",
                            StringComparison.OrdinalIgnoreCase) == 0 ? "\\GR" : string.Empty;
                string rowLimitMessage = string.Empty;
                int rowLimit;
                // The row limit is sent only together with \GR, and only when RowLimit parses as
                // an int. For example, "25" gives \RL25, while an empty or non-numeric value sends
                // no limit.
                if (resultSetMessage != string.Empty && int.TryParse(this.RowLimit, out rowLimit))
                {
                    rowLimitMessage = string.Format(
                        CultureInfo.InvariantCulture,
                        "\\RL{0}",
                        rowLimit);
                }

                string timeoutMessage = string.Empty;
                int timeout;
                // This is sent whether or not a result set is wanted. For example, Timeout "30"
                // gives \XT30, and a value that doesn't parse leaves it out.
                if (int.TryParse(this.Timeout, out timeout))
                {
                    timeoutMessage = string.Format(
                        CultureInfo.InvariantCulture,
                        "\\XT{0}",
                        timeout);
                }

                // Fields appear in a fixed order, and empty optional parts simply vanish. For
                // example, QueryText "SELECT 1", GeneratesResultset "Yes", RowLimit "10" and an
                // empty Timeout give CG:AG:DQ\TD…\AN…\QDSELECT 1\GR\RL10\TK followed by the token.
                string msg = string.Format(
                    "CG:AG:DQ\\TD{0}\\AN{1}\\QD{2}{3}{4}{5}\\TK{6}",
                    this.TenantDescriptor,
                    this.Identity,
                    this.QueryText,
                    resultSetMessage,
                    rowLimitMessage,
                    timeoutMessage,
                    msgToken);
                this.SendMessage(msg);
            }
            catch(Exception ex)
            {
                // The handlers are already registered at this point, but the step ends with Fail
                // right away.
                this.RaiseErrorNotification(
                    string.Format("Exception formatting data query message: {0}", ex.Message));
                    this.EndStep("Fail");
            }
        }

        /// <summary>
        /// Copies the reply's QO, RR and ES fields into the outputs before ending the step. Missing
        /// fields become empty strings, so later steps never read null from a finished query.
        /// </summary>
        private void HandleQR(SoftdialMessage message)
        {
            this.ResultSet = message.GetString("QO");
            if (this.ResultSet == null)
            {
                this.ResultSet = string.Empty;
            }
            this.ResultRows = message.GetString("RR");
            if (this.ResultRows == null)
            {
                this.ResultRows = string.Empty;
            }
            this.ErrorStatus = message.GetString("ES");
            if (this.ErrorStatus == null)
            {
                this.ErrorStatus = string.Empty;
            }

            string replySubType = message.GetString("RS");
            
            // RS "0" is the only success value; any other value, or no RS field at all (null),
            // ends with Fail.
            switch (replySubType)
            {
                case "0":
                    this.EndStep("Next");
                    break;
                default:
                    this.EndStep("Fail");
                    break;
            }

        }

        /// <summary>
        /// Fires when no reply has ended the step within LookupTimeout plus 10 seconds.
        /// </summary>
        public override void TimerExpired()
        {
            this.EndStep("Fail");
        }
    }
}
