/*
 * Writes script field values back to the database row that an earlier ScriptFieldLookup step
 * matched. BeginStep reads the table, key columns, key values and column names that the lookup
 * cached under keys built from this step's Identity. It builds an UPDATE with ? placeholders and
 * the values after a ;?? marker, then sends it with a fresh token. HandleQR ends the step with
 * Next or Fail from the reply's RS status, an error reply carrying the token ends it with Fail,
 * and TimerExpired ends it with Fail if neither arrives in time.
 */
using Fenrorel.Mdn.SDConnection;
using Fenrorel.Mdn2;
using System;

namespace Fenrorel.StepLibrary
{
    [ReturnCodes("Next", "Fail")]
    [DesignerPaletteCategory("Database")]
    [DesignerDisplayName("Script field database update")]
    [DesignerDescription("Updates script fields with the same name as database fields that were read in the script field lookup step")]
    [ConsumesMessages]
    public class ScriptFieldDBUpdate : StepBase
    {
        /// <summary>
        /// Seconds sent as the query timeout; stays 15 unless LookupTimeout is set.
        /// </summary>
        private int _Timeout = 15;

        [Optional]
        [DesignerDisplayName("Lookup Timeout")]
        [DesignerDescription("The number of seconds to allow for the query before failing this step for taking too long. Default value is 15 seconds, with a minimum value of 5 and a maximum of 60.")]
        public string LookupTimeout
        {
            private get { return Convert.ToString(_Timeout); }
            set
            {
                // Numbers are clamped to 5 through 60, so "2" gives 5 and "90" gives 60; text that
                // isn't a whole number gives 5, not the 15 used when the property is never set.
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
        [DesignerDisplayName("Error Status")]
        [DesignerDescription("For use for diagnostic purposes only. If executing the query generated an error, the error reported by the database interface.")]
        public string ErrorStatus { get; private set; }

        public override void BeginStep()
        {
            // The step timer runs 10 seconds past the query timeout: with the default 15, XT
            // carries 15 and the timer starts at 25.
            int stepTimeout = int.Parse(this.LookupTimeout);
            stepTimeout = stepTimeout + 10;
            this.StartTimer(stepTimeout);

            string msgToken = Guid.NewGuid().ToString("N");
            
            object c_tbl;
            object c_key1;
            object c_key2;
            object c_key3;
            object c_keyval1;
            object c_keyval2;
            object c_keyval3;
            string srcTable = string.Empty;
            string key1 = string.Empty;
            string key2 = string.Empty;
            string key3 = string.Empty;
            string val1 = string.Empty;
            string val2 = string.Empty;
            string val3 = string.Empty;
            string colName;
            string colValue;
            int colCount = 0;

            // Only the table entry is required; the lookup writes it only after matching exactly
            // one row, so its absence means no usable lookup ran for this Identity.
            if (!this.Scripter.GetCacheItem(string.Format("ALTDB_{0}_TBL", this.Identity), out c_tbl))
            {
                RaiseErrorNotification("Script Field database update called in script where Script field lookup not successeful.");
                EndStep("Fail");
                return;
            }

            srcTable = c_tbl as string;

            // Missing key or value entries stay empty strings, which keep the second and third
            // predicates out of the WHERE clause; key 1 is always used.
            if (this.Scripter.GetCacheItem(string.Format("ALTDB_{0}_KEY1", this.Identity), out c_key1))
            {
                key1 = c_key1 as string;
            }

            if (this.Scripter.GetCacheItem(string.Format("ALTDB_{0}_KEY2", this.Identity), out c_key2))
            {
                key2 = c_key2 as string;
            }


            if (this.Scripter.GetCacheItem(string.Format("ALTDB_{0}_KEY3", this.Identity), out c_key3))
            {
                key3 = c_key3 as string;
            }

            if (this.Scripter.GetCacheItem(string.Format("ALTDB_{0}_VAL1", this.Identity), out c_keyval1))
            {
                val1 = c_keyval1 as string;
            }

            if (this.Scripter.GetCacheItem(string.Format("ALTDB_{0}_VAL2", this.Identity), out c_keyval2))
            {
                val2 = c_keyval2 as string;
            }

            if (this.Scripter.GetCacheItem(string.Format("ALTDB_{0}_VAL3", this.Identity), out c_keyval3))
            {
                val3 = c_keyval3 as string;
            }

            if (this.Scripter.GetCacheItem(string.Format("ALTDB_{0}_COL_COUNT", this.Identity), out c_tbl))
            {
                // The count reuses c_tbl as its holder; without a cached count, colCount stays 0
                // and the step fails below without sending anything.
                colCount = int.Parse(c_tbl as string);
            }

            int i;
            // Build query
            string updStmt = string.Format("UPDATE {0} SET ", srcTable);
            string parmString = string.Empty;

            if (colCount == 0)
            {
                RaiseErrorNotification("0 item count. No update.");
                EndStep("Fail");
                return;
            }

            string add = string.Empty;
            for (i = 0; i < colCount; i++)
            {
                // Indexes with no cache entry are skipped, and the comma is set only after a
                // column is added, so the SET list never starts with a separator. Values are read
                // from the script fields now, so any edits made after the lookup are what gets
                // written.
                if (this.Scripter.GetCacheItem(string.Format("ALTDB_{0}_COL{1}", this.Identity, i), out c_tbl))
                {
                    colName = c_tbl as string;
                    colValue = GetFieldValue(DataFieldCategory.Script, colName);
                    updStmt += string.Format("{0}{1} = ?", add, colName);
                    parmString += string.Format("{0}{1}={2}", add, colName, colValue);
                    add = ",";
                }
            }

            // Add WHERE keys
            updStmt += string.Format(" WHERE {0} = ?", key1);
            // Example: table T, columns Name and City holding Ann and Rome, and key Id = 7 give
            // UPDATE T SET Name = ?,City = ? WHERE Id = ?;??Name=Ann,City=Rome,Id=7, with the
            // values after ;?? in the order of the ? marks.
            parmString += string.Format(",{0}={1}", key1, val1);
            if (!string.IsNullOrEmpty(key2) && !string.IsNullOrEmpty(val2))
            {
                updStmt += string.Format(" AND {0} = ?", key2);
                parmString += string.Format(",{0}={1}", key2, val2);
            }

            if (!string.IsNullOrEmpty(key3) && !string.IsNullOrEmpty(val3))
            {
                updStmt += string.Format(" AND {0} = ?", key3);
                parmString += string.Format(",{0}={1}", key3, val3);
            }
            
            // Craft final update statement
            updStmt += ";??";
            updStmt += parmString;

            // Only an error carrying this run's token ends the step; others reaching this handler
            // are ignored.
            this.MessageHandler["CG_AG_ER"] = (msg) =>
            {
                if (LibraryUtility.MatchesErrorMessageToken(msg, msgToken))
                {
                    this.RaiseErrorNotification(string.Format("Unable to match error message token {0}. Please contact technical support", msgToken));
                    this.EndStep("Fail");
                }
            };
            this.MessageHandler["CG_AG_QR"] = this.HandleQR;

            // Make query packet and send it.
            try
            {
                this.SendMessage(string.Format("CG:AG:DQ\\TD{0}\\AN{1}\\QD{2}\\XT{3}\\TK{4}",
                    TenantDescriptor, Identity, updStmt, LookupTimeout, msgToken));
            }
            catch (Exception er)
            {
                StepTrace(er.ToString());
                RaiseErrorNotification("Problem formatting data query message. Please contact technical support");
                EndStep("Fail");
            }
        }

        private void HandleQR(SoftdialMessage message)
        {
            this.ErrorStatus = message.GetString("ES");
            if (this.ErrorStatus == null)
            {
                this.ErrorStatus = string.Empty;
            }

            int status;
            message.GetMandatoryParam("RS", out status);

            // Any nonzero RS ends with Fail, whatever ErrorStatus holds.
            this.EndStep(status == 0 ? "Next" : "Fail");
        }

        public override void TimerExpired()
        {
            // fail step    
            EndStep("Fail");
        }
    }
}
