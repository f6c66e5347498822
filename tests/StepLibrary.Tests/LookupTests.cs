/*
 * Tests for the lookup and query steps. These send a request through the session's dialer and
 * finish only when a reply is fed in with Reply or the timer is run out with ExpireTimer. The text
 * after TK in a sent message is not fixed, so sent messages are checked by prefix, and replies
 * that must name the request use LastToken. ScriptFieldLookup and ScriptFieldDBUpdate work as a
 * pair. The lookup fills existing var_ variables from the returned row, and a later update on the
 * same session builds its UPDATE from the same table, columns and key. That update fails if no
 * lookup came first or the session's Identity has changed.
 */
using Fenrorel.StepLibrary;
using Xunit;

namespace StepLibrary.Tests
{
    public class LookupTests
    {
        /// <summary>
        /// A successful query reply with one entry holding Name, City and id. ScriptFieldLookup
        /// treats its RR1 as a single match, while RR2 ends that step on Many Records.
        /// </summary>
        private const string OneRow = "CG:AG:QR\\RS0\\RR1\\QO<collection><entries><entry Name=\"Ann\" City=\"Leeds\" id=\"7\"/></entries></collection>";

        [Fact]
        public void RecordLookups()
        {
            // Name1, IsNumeric1 and Value11 are sent together as one key, AccountNo~Y~42. With no
            // timeout assigned, 5 is sent after XT.
            Scripter session = Session.Step<DataLookup>("Name1=AccountNo", "IsNumeric1=Yes", "Value11=42");
            Assert.StartsWith("CG:AG:DL\\TDtenant1\\CNcampaign1\\ANagent1\\DTAccountNo~Y~42\\XT5\\TK", session.Sent());
            // An RS0 reply counts as success. Its DT text becomes both OutputData and the
            // session's CallData.
            session.Reply("CG:AG:DR\\RS0\\DTname=Ann");
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("name=Ann", session.Output("OutputData"));
            Assert.Equal("name=Ann", session.CallData);

            // CLILookup sends the number after TN in place of a named key, and its LookupTimeout
            // of 3 after XT.
            session.Then<CLILookup>("CLINumber=0113", "LookupTimeout=3");
            Assert.StartsWith("CG:AG:DL\\TDtenant1\\CNcampaign1\\ANagent1\\TN0113\\XT3\\TK", session.Sent());
            session.Reply("CG:AG:DR\\RS0\\DTname=Bob");
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("name=Bob", session.CallData);
        }

        [Fact]
        public void LookupsThatFail()
        {
            // With RS1 the step fails. OutputData and CallData keep the CallData set beforehand
            // instead of taking the reply's data.
            Scripter notFound = new Scripter { CallData = "old" }.Then<DataLookup>("Name1=AccountNo", "IsNumeric1=No", "Value11=42");
            notFound.Reply("CG:AG:DR\\RS1\\DTname=Ann");
            Assert.Equal("Fail", notFound.Outcome);
            Assert.Equal("old", notFound.Output("OutputData"));
            Assert.Equal("old", notFound.CallData);

            Scripter error = Session.Step<CLILookup>("CLINumber=0113");
            // An error reply carrying another token is ignored and the step keeps waiting. Only
            // the reply quoting LastToken ends it on Fail.
            error.Reply("CG:AG:ER\\TKsomeone-else");
            Assert.False(error.Finished);
            error.Reply("CG:AG:ER\\TK" + error.LastToken);
            Assert.Equal("Fail", error.Outcome);

            Scripter timer = Session.Step<DataLookup>("Name1=AccountNo", "IsNumeric1=Yes", "Value11=42");
            // ExpireTimer returns true because a timer was pending, and the lookup then ends on
            // Fail.
            Assert.True(timer.ExpireTimer());
            Assert.Equal("Fail", timer.Outcome);
        }

        [Fact]
        public void DataQueryThenQueryResultExtract()
        {
            // RowLimit and Timeout are sent after RL and XT. GR appears because a result set is
            // wanted unless GeneratesResultset says No.
            Scripter session = Session.Step<DataQuery>("QueryText=select Name, City from customers", "RowLimit=10", "Timeout=4");
            Assert.StartsWith("CG:AG:DQ\\TDtenant1\\ANagent1\\QDselect Name, City from customers\\GR\\RL10\\XT4\\TK", session.Sent());
            session.Reply(OneRow);
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("1", session.Output("ResultRows"));

            // ResultSet holds the entries XML from the reply. RawNumber=1 picks the first entry,
            // counting from one, and a field the entry lacks yields an empty Result3.
            session.Then<QueryResultExtract>("doc=" + session.Output("ResultSet"), "RawNumber=1", "DBFld1=Name", "DBFld2=City", "DBFld3=Missing");
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("Ann", session.Output("Result1"));
            Assert.Equal("Leeds", session.Output("Result2"));
            Assert.Equal("", session.Output("Result3"));
        }

        [Fact]
        public void DataQueryRules()
        {
            // No result set asked for: no GR, and so no row limit either.
            Scripter update = Session.Step<DataQuery>("QueryText=delete from t", "GeneratesResultset=No", "RowLimit=10");
            // GeneratesResultset=No drops both GR and RL even though RowLimit is assigned. No XT
            // appears either, since Timeout is unassigned here.
            Assert.StartsWith("CG:AG:DQ\\TDtenant1\\ANagent1\\QDdelete from t\\TK", update.Sent());

            Scripter failed = Session.Step<DataQuery>("QueryText=select x");
            // A nonzero RS fails the step, copies the ES text into ErrorStatus, and leaves
            // ResultSet empty.
            failed.Reply("CG:AG:QR\\RS2\\ESno such column");
            Assert.Equal("Fail", failed.Outcome);
            Assert.Equal("no such column", failed.Output("ErrorStatus"));
            Assert.Equal("", failed.Output("ResultSet"));

            // Unparseable XML fails, and so does an empty field name on a valid document.
            Assert.Equal("Fail", Session.Step<QueryResultExtract>("doc=<collection>", "RawNumber=1", "DBFld1=Name").Outcome);
            Assert.Equal("Fail", Session.Step<QueryResultExtract>("doc=<collection/>", "RawNumber=1", "DBFld1=").Outcome);
        }

        [Fact]
        public void ScriptFieldLookupThenUpdate()
        {
            Scripter session = new Scripter();
            // Only variables that already exist get filled. var_Name and var_City are declared,
            // while var_id stays absent even though the row holds id.
            session.Variables["var_Name"] = "";
            session.Variables["var_City"] = "";

            session.Then<ScriptFieldLookup>("SourceTable=customers", "KeyColumn1=id", "KeyValue1=7");
            // The key becomes a WHERE clause with a ? placeholder, and the bound values follow
            // after ;?? as name=value. With nothing assigned, RL5 and XT15 are sent.
            Assert.StartsWith("CG:AG:DQ\\TDtenant1\\ANagent1\\QDSELECT * FROM customers WHERE id = ?;??id=7\\GR\\RL5\\XT15\\TK", session.Sent());
            session.Reply(OneRow);
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("Ann", session.Variables["var_Name"]);
            Assert.Equal("Leeds", session.Variables["var_City"]);
            Assert.False(session.Variables.ContainsKey("var_id"));

            // Changing a variable between the two steps shows that the update sends current
            // variable values, not the values the lookup read.
            session.Variables["var_City"] = "York";
            session.Then<ScriptFieldDBUpdate>();
            // SET lists each filled column, and the key goes in the WHERE clause as in the lookup.
            // GR and RL are absent, since an update returns no rows.
            Assert.StartsWith("CG:AG:DQ\\TDtenant1\\ANagent1\\QDUPDATE customers SET Name = ?,City = ? WHERE id = ?;??Name=Ann,City=York,id=7\\XT15\\TK", session.Sent());
            session.Reply("CG:AG:QR\\RS0");
            Assert.Equal("Next", session.Outcome);
        }

        [Fact]
        public void ScriptFieldLookupKeysAndRowCounts()
        {
            // The blank KeyValue2 drops column b from the WHERE clause. RowLimit 100 is sent as 25
            // and LookupTimeout 1 as 5, so both values are held to a range.
            Scripter keys = Session.Step<ScriptFieldLookup>("SourceTable=t", "KeyColumn1=a", "KeyValue1=1", "KeyColumn2=b", "KeyValue2=", "KeyColumn3=c", "KeyValue3=3", "RowLimit=100", "LookupTimeout=1");
            Assert.Contains("\\QDSELECT * FROM t WHERE a = ? AND c = ?;??a=1,c=3\\GR\\RL25\\XT5\\TK", keys.Sent());

            Scripter many = Session.Step<ScriptFieldLookup>("SourceTable=t", "KeyColumn1=a", "KeyValue1=1");
            many.Reply("CG:AG:QR\\RS0\\RR2\\QO<collection/>");
            // A two-row reply is not one record, so the step branches to Many Records.
            Assert.Equal("Many Records", many.Outcome);

            Scripter failed = Session.Step<ScriptFieldLookup>("SourceTable=t", "KeyColumn1=a", "KeyValue1=1");
            // A failed query ends ScriptFieldLookup on No Record rather than Fail, and ErrorStatus
            // still carries the message.
            failed.Reply("CG:AG:QR\\RS1\\ESbad table");
            Assert.Equal("No Record", failed.Outcome);
            Assert.Equal("bad table", failed.Output("ErrorStatus"));
        }

        [Fact]
        public void ScriptFieldUpdateNeedsALookupFirst()
        {
            // With no lookup before it, the update fails and nothing goes to the dialer.
            Scripter session = Session.Step<ScriptFieldDBUpdate>();
            Assert.Equal("Fail", session.Outcome);
            Assert.Empty(session.Dialer.Sent);

            // A lookup by another agent identity is not this session's.
            Scripter other = new Scripter();
            other.Variables["var_Name"] = "";
            other.Then<ScriptFieldLookup>("SourceTable=t", "KeyColumn1=id", "KeyValue1=7").Reply(OneRow);
            // Changing Identity after the lookup makes the remembered lookup belong to another
            // agent.
            other.Identity = "agent2";
            Assert.Equal("Fail", other.Then<ScriptFieldDBUpdate>().Outcome);

            Scripter failed = new Scripter();
            failed.Variables["var_Name"] = "";
            failed.Then<ScriptFieldLookup>("SourceTable=t", "KeyColumn1=id", "KeyValue1=7").Reply(OneRow);
            // A nonzero RS in the update's reply fails it.
            failed.Then<ScriptFieldDBUpdate>().Reply("CG:AG:QR\\RS3");
            Assert.Equal("Fail", failed.Outcome);
        }

        [Fact]
        public void ScriptFieldStepsEndOnBranchesTheyDeclare()
        {
            Scripter session = new Scripter();
            session.Variables["var_Name"] = "";
            session.Then<ScriptFieldLookup>("SourceTable=t", "KeyColumn1=id", "KeyValue1=7").Reply(OneRow);
            session.Then<ScriptFieldDBUpdate>();
            // An error reply ends the update on Fail, and an expired timer ends the lookup on No
            // Record, each on a branch the step declares.
            session.Reply("CG:AG:ER\\TK" + session.LastToken);
            Assert.Equal("Fail", session.Outcome);

            Scripter timer = Session.Step<ScriptFieldLookup>("SourceTable=t", "KeyColumn1=id", "KeyValue1=7");
            timer.ExpireTimer();
            Assert.Equal("No Record", timer.Outcome);
        }
    }
}
