/*
 * Looks up rows in a database table by up to three key column and value pairs and, when exactly
 * one row comes back, copies its columns into matching script fields. BeginStep builds a SELECT
 * with ? placeholders and the values after a ;?? marker, then sends it with a row limit, timeout
 * and fresh token. HandleQR stores the raw result, row count and error text and picks the outcome.
 * After a single-row match, ExtractFields caches the table, keys and copied column names under
 * this step's Identity for ScriptFieldDBUpdate to read.
 */
using Fenrorel.Mdn.SDConnection;
using Fenrorel.Mdn2;
using System;
using System.Data;
using System.Linq;
using System.Xml;

namespace Fenrorel.StepLibrary
{
    [ReturnCodes("Next", "No Record", "Many Records")]
    [DesignerPaletteCategory("Database")]
    [DesignerDisplayName("Script field lookup")]
    [DesignerDescription("Performs a lookup on a table and if a unique row is found, sets script variables accordingly")]
    [ConsumesMessages]
    public class ScriptFieldLookup : StepBase
    {
        /// <summary>
        /// _RowLimit and _Timeout hold the clamped values behind the string properties; _ResultRows
        /// is filled directly from the reply's RR field.
        /// </summary>
        private int _RowLimit = 5;
        private int _Timeout = 15;
        private int _ResultRows = 0;

        /// <summary>
        /// SourceTable and the key column names go into the SQL text as written; only the key
        /// values travel as separate parameters after ;??.
        /// </summary>
        [DesignerDisplayName("Source Table")]
        [DesignerDescription("The table that data will be selected from. This has to be a table that is accessible via the DSN configured for the campaign.")]
        public string SourceTable { private get; set; }

        [DesignerDisplayName("Key Column 1")]
        [DesignerDescription("The column name for the key column used to select a row.")]
        public string KeyColumn1 { private get; set; }

        [DesignerDisplayName("Key Value 1")]
        [DesignerDescription("The expected value for Key Column 1.")]
        public string KeyValue1 { private get; set; }


        [Optional]
        [DesignerDisplayName("Key Column 2")]
        [DesignerDescription("The column name for a second key column used to select a row. Only set this if there is more than one predicate required to build the WHERE clause.")]
        public string KeyColumn2 { private get; set; }

        [Optional]
        [DesignerDisplayName("Key Value 2")]
        [DesignerDescription("The expected value for Key Column 2. Only set this if there is more than one predicate required to build the WHERE clause.")]
        public string KeyValue2 { private get; set; }


        [Optional]
        [DesignerDisplayName("Key Column 3")]
        [DesignerDescription("The column name for a third key column used to select a row. Only set this if there are multiple predicates required to build the WHERE clause.")]
        public string KeyColumn3 { private get; set; }

        [Optional]
        [DesignerDisplayName("Key Value 3")]
        [DesignerDescription("The expected value for Key Column 3. Only set this if there are multiple predicates required to build the WHERE clause.")]
        public string KeyValue3 { private get; set; }


        [Optional]
        [DesignerDisplayName("Row Limit")]
        [DesignerDescription("In the case where the query returns more than one row, the maximum number of rows to return in the result set. Defaults to 5 with a minimum of 1 and maximum of 25")]
        public string RowLimit
        {
            private get { return Convert.ToString(_RowLimit); }
            set
            {
                // Clamped to 1 through 25: "0" gives 1, "40" gives 25, and non-numeric text gives
                // 5, the same as the default.
                if (int.TryParse(value, out _RowLimit))
                {
                    if (_RowLimit < 1) { _RowLimit = 1; }
                    if (_RowLimit > 25) { _RowLimit = 25; }
                }
                else
                {
                    _RowLimit = 5;
                }
            }
        }

        [Optional]
        [DesignerDisplayName("Lookup Timeout")]
        [DesignerDescription("The number of seconds to allow for the query before failing this step for taking too long. Default value is 15 seconds, with a minimum value of 5 and a maximum of 60.")]
        public string LookupTimeout
        {
            private get { return Convert.ToString(_Timeout); }
            set
            {
                // Clamped to 5 through 60; non-numeric text gives 5, while leaving the property
                // unset keeps 15, which BeginStep turns into a 25 second step timer.
                if (int.TryParse(value, out _Timeout))
                {
                    if (_Timeout < 5) { _Timeout = 5; }
                    if (_Timeout > 60) { _Timeout = 60; }
                }
                else
                {
                    _Timeout = 5;
                }
            }
        }

        [Optional]
        [DesignerDisplayName("Result Set")]
        [DesignerDescription("The results of the query. In the case of failure to bind to script fields because multiple rows are selected this contains the rowset that can be presented to the agent for record selection.")]
        public string ResultSet { get; private set; }

        [Optional]
        [DesignerDisplayName("Result Rows")]
        [DesignerDescription("The number of rows in the result set.")]
        public string ResultRows
        {
            get { return Convert.ToString(_ResultRows); }
            private set
            {
                if (!int.TryParse(value, out _ResultRows))
                {
                    _ResultRows = 0;
                }
            }
        }

        [Optional]
        [DesignerDisplayName("Error Status")]
        [DesignerDescription("For use for diagnostic purposes only. If executing the query generated an error, the error reported by the database interface.")]
        public string ErrorStatus { get; private set; }

        public override void BeginStep()
        {
            int stepTimeout = int.Parse(this.LookupTimeout);
            stepTimeout = stepTimeout + 10;
            this.StartTimer(stepTimeout);

            string msgToken = Guid.NewGuid().ToString("N");

            string selectStmt = string.Format("SELECT * FROM {0} WHERE {1} = ?", this.SourceTable, this.KeyColumn1);
            string parmString = string.Format("{0}={1}", this.KeyColumn1, this.KeyValue1);
            // A second or third predicate is added only when both its column and its value are
            // non-empty. Example: Customers, Id = 7 and Region = North give SELECT * FROM
            // Customers WHERE Id = ? AND Region = ?;??Id=7,Region=North.
            if (!string.IsNullOrEmpty(this.KeyColumn2) && !string.IsNullOrEmpty(this.KeyValue2))
            {
                selectStmt += string.Format(" AND {0} = ?", this.KeyColumn2);
                parmString += string.Format(",{0}={1}", this.KeyColumn2, this.KeyValue2);
            }

            if (!string.IsNullOrEmpty(this.KeyColumn3) && !string.IsNullOrEmpty(this.KeyValue3))
            {
                selectStmt += string.Format(" AND {0} = ?", this.KeyColumn3);
                parmString += string.Format(",{0}={1}", this.KeyColumn3, this.KeyValue3);
            }

            selectStmt += ";??";
            selectStmt += parmString;

            // An error reply ends the step only when it carries this run's token.
            this.MessageHandler["CG_AG_ER"] = (msg) =>
            {
                if (LibraryUtility.MatchesErrorMessageToken(msg, msgToken))
                {
                    this.RaiseErrorNotification(string.Format("Unable to match error message token {0}. Please contact technical support", msgToken));
                    this.EndStep("No Record");
                }
            };

            this.MessageHandler["CG_AG_QR"] = this.HandleQR;

            // Make query packet and send it.
            try
            {
                // Compared with the update step's message, this one adds a GR field and RL with
                // the clamped row limit ahead of the timeout and token.
                this.SendMessage(string.Format("CG:AG:DQ\\TD{0}\\AN{1}\\QD{2}\\GR\\RL{3}\\XT{4}\\TK{5}",
                    TenantDescriptor, Identity, selectStmt, RowLimit, LookupTimeout, msgToken));
            }
            catch (Exception er)
            {
                StepTrace(er.ToString());
                RaiseErrorNotification("Problem formatting data query message. Please contact technical support");
                EndStep("No Record");
            }
        }

        private void HandleQR(SoftdialMessage message)
        {
            // ResultSet keeps the raw rowset text on every outcome, including Many Records.
            this.ResultSet = message.GetString("QO");
            if (this.ResultSet == null)
            {
                this.ResultSet = string.Empty;
            }

            message.GetParam("RR", out this._ResultRows);

            this.ErrorStatus = message.GetString("ES");
            if (this.ErrorStatus == null)
            {
                this.ErrorStatus = string.Empty;
            }

            int status;
            message.GetMandatoryParam("RS", out status);

            // Status 0 with exactly one row copies fields and ends with Next; status 0 with any
            // other count, 0 included, ends with Many Records; a nonzero status ends with No
            // Record.
            if (status == 0)
            {
                // Try to extract dynamic fields
                if (this._ResultRows == 1)
                {
                    // ExtractFields catches its own exceptions, so the step ends with Next even
                    // when no field was copied.
                    ExtractFields();
                    EndStep("Next");
                }
                else
                {
                    EndStep("Many Records");
                }
            }
            else
            {
                EndStep("No Record");
            }
        }

        /// <summary>
        /// Copies values from the first entry of the result into script fields whose names have a
        /// var_ prefixed match in the session data, caching each copied column name under a
        /// consecutive index. Example: an entry with Name="Ann" and Code="X1" where only var_Name
        /// exists sets the Name script field to Ann and caches COL0 as Name and COL_COUNT as 1.
        /// </summary>
        private void ExtractFields()
        {
            try
            {
                SessionDataDictionary session;
                int i = 0;
                XmlDocument msgdoc = new XmlDocument();
                msgdoc.LoadXml(ResultSet);
                this.Scripter.GetSessionDataDictionary(this, out session);
                // Each attribute of the entry element is one column, named by the attribute name
                // and valued by its text; with no entry, colNames is null and the exception is
                // caught below before anything is cached.
                XmlNode colNames = msgdoc.SelectSingleNode("/collection/entries/entry[1]");
                for (int j = 0; j < colNames.Attributes.Count; j++) {

                    XmlAttribute name = colNames.Attributes[j];
                    if (session.ContainsKey(string.Format("var_{0}", name.Name))) {
                        SetFieldValue(DataFieldCategory.Script, name.Name, name.Value);
                        // i counts only copied columns, so the cached indexes run from 0 to
                        // COL_COUNT - 1 with no gaps, matching the 0-based loop in
                        // ScriptFieldDBUpdate.
                        this.Scripter.CacheItem(string.Format("ALTDB_{0}_COL{1}", this.Identity, i), name.Name);
                        StepTrace(string.Format("Found column name {0} in script variables, set value to {1}", name.Name, name.Value));
                        i++;
                    }
                }
                // These entries are written after the column loop, so an exception during it
                // leaves them unwritten for this run; null key columns and values are cached as
                // they are.
                this.Scripter.CacheItem(string.Format("ALTDB_{0}_COL_COUNT", this.Identity), Convert.ToString(i));
                this.Scripter.CacheItem(string.Format("ALTDB_{0}_TBL", this.Identity), SourceTable);
                this.Scripter.CacheItem(string.Format("ALTDB_{0}_KEY1", this.Identity), KeyColumn1);
                this.Scripter.CacheItem(string.Format("ALTDB_{0}_KEY2", this.Identity), KeyColumn2);
                this.Scripter.CacheItem(string.Format("ALTDB_{0}_KEY3", this.Identity), KeyColumn3);
                this.Scripter.CacheItem(string.Format("ALTDB_{0}_VAL1", this.Identity), KeyValue1);
                this.Scripter.CacheItem(string.Format("ALTDB_{0}_VAL2", this.Identity), KeyValue2);
                this.Scripter.CacheItem(string.Format("ALTDB_{0}_VAL3", this.Identity), KeyValue3);
            }
            catch (Exception ex)
            {
                StepTrace(ex.ToString());   
            }
        }

        public override void TimerExpired()
        {
            // Fail is not one of this step's outcomes: like its other failed queries, one that never answers ends with No Record.
            EndStep("No Record");
        }
    }
}
