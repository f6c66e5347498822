/*
 * Tests the ODBC steps against the FenrorelTest DSN, each running through a Session against a
 * table only that test uses. xUnit makes a new instance for each test, so the GUID-based _table
 * name differs per test, and Dispose drops that table afterwards. Execute and Rows set up data
 * over a plain OdbcConnection with parameter markers, bypassing the steps, so a test checks only
 * the step it runs. Steps chained with Then share one Scripter, so Outcome and Output always
 * reflect the latest step.
 */
using System;
using System.Data.Odbc;
using System.Linq;
using System.Xml.Linq;
using Fenrorel.StepLibrary;
using Xunit;

namespace StepLibrary.Tests
{
    /// <summary>
    /// Against the DSN FenrorelTest (tests/setup-odbc.sh): SQLite through unixODBC. Each test has tables of its own.
    /// </summary>
    public class OdbcTests : IDisposable
    {
        /// <summary>
        /// This is a step assignment, not a connection string; Execute opens "DSN=FenrorelTest"
        /// itself.
        /// </summary>
        private const string Dsn = "DataSourceName=FenrorelTest";
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the "t" prefix makes a plain
        /// identifier that needs no quoting in SQL.
        /// </summary>
        private readonly string _table = "t" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // "if exists" keeps Dispose from failing for tests that never create the table, such
            // as BadStatementsAndDataSourcesFail.
            Execute("drop table if exists " + _table);
        }

        /// <summary>The test's own SQL, with its values as parameters.</summary>
        private static void Execute(string sql, params object[] values)
        {
            using (OdbcConnection connection = new OdbcConnection("DSN=FenrorelTest"))
            {
                connection.Open();
                OdbcCommand command = new OdbcCommand(sql, connection);
                foreach (object value in values)
                {
                    // ODBC binds "?" markers by position, so the repeated name "p" does not matter
                    // but the values must follow the markers' order; null goes in as DBNull.Value
                    // so it reaches the database as SQL NULL.
                    command.Parameters.AddWithValue("p", value ?? DBNull.Value);
                }
                command.ExecuteNonQuery();
            }
        }

        private void Rows(int count)
        {
            // Rows(2) gives the rows (1, "name1") and (2, "name2"); later tests rely on n running
            // from 1 to count.
            Execute(string.Format("create table {0}(n integer, name text)", _table));
            for (int i = 1; i <= count; i++)
            {
                Execute(string.Format("insert into {0} values (?, ?)", _table), i, "name" + i);
            }
        }

        [Fact]
        public void OdbcSteps()
        {
            Scripter session = Session.Step<ExecuteSqlStatement>(Dsn, string.Format("SQLStatement=create table {0}(name text, day date)", _table));
            Assert.Equal("Success", session.Outcome);
            // date('now','localtime') is SQLite's current local date, so the stored day is today
            // and IsHoliday below answers Yes.
            session.Then<ExecuteSqlStatement>(Dsn, string.Format("SQLStatement=insert into {0} values('Founders Day', date('now','localtime'))", _table));
            Assert.Equal("Success", session.Outcome);
            Assert.Equal("1", session.Output("Rows"));

            session.Then<ExecuteSqlSelect>(Dsn, "SelectStatement=select name from " + _table);
            Assert.Equal("Success", session.Outcome);
            Assert.Equal("1", session.Output("Rows"));
            // The previous step's XML goes in as doc; RawNumber=1 picks the first row, and the
            // value of column "name" comes back as Result1. This step's outcome is Next, not
            // Success.
            session.Then<ExtractSQLOutput>("doc=" + session.Output("Result"), "RawNumber=1", "DBFld1=name");
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("Founders Day", session.Output("Result1"));

            Assert.Equal("Yes", session.Then<IsHoliday>(Dsn, "tablename=" + _table, "NameColumn=name", "DateColumn=day").Outcome);
            // Moving the day to yesterday, written as yyyy-MM-dd text like SQLite's date(), is the
            // only change, so the second IsHoliday answers No.
            Execute(string.Format("update {0} set day = ?", _table), DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            Assert.Equal("No", session.Then<IsHoliday>(Dsn, "tablename=" + _table, "NameColumn=name", "DateColumn=day").Outcome);
        }

        [Fact]
        public void StatementsCountTheRowsTheyAffect()
        {
            Rows(3);
            // Of rows n = 1..3, only 2 and 3 match n > 1, so Rows is "2"; the delete below matches
            // nothing and still succeeds with "0".
            Scripter session = Session.Step<ExecuteSqlStatement>(Dsn, string.Format("SQLStatement=update {0} set name = 'x' where n > 1", _table));
            Assert.Equal("2", session.Output("Rows"));
            Assert.Equal("0", session.Then<ExecuteSqlStatement>(Dsn, string.Format("SQLStatement=delete from {0} where n > 9", _table)).Output("Rows"));
            Assert.Equal("Success", session.Outcome);
        }

        [Fact]
        public void TheResultHoldsARowElementEachWithAChildEachColumn()
        {
            Rows(2);
            // The "null as empty" column shows that a NULL value becomes an empty element rather
            // than being left out.
            Scripter session = Session.Step<ExecuteSqlSelect>(Dsn, string.Format("SelectStatement=select n, name, null as empty from {0} order by n", _table));
            XElement result = XElement.Parse(session.Output("Result"));
            Assert.Equal("QueryResult", result.Name);
            Assert.Equal(new[] { "Row", "Row" }, result.Elements().Select(e => e.Name.LocalName));
            // With "order by n", the last Row is n = 2.
            Assert.Equal("<Row><n>2</n><name>name2</name><empty></empty></Row>", ((XElement)result.LastNode).ToString(SaveOptions.DisableFormatting));
            // A column missing from the row gives an empty Result2, not a failure.
            Assert.Equal("name2", session.Then<ExtractSQLOutput>("doc=" + session.Output("Result"), "RawNumber=2", "DBFld1=name", "DBFld2=missing").Output("Result1"));
            Assert.Equal("", session.Output("Result2"));
            // A column name that is no XML name is encoded, not a failure.
            session.Then<ExecuteSqlSelect>(Dsn, "SelectStatement=select count(*) from " + _table);
            // The count is 2 because Rows(2) ran above.
            Assert.Equal("<QueryResult><Row><count__x002A__>2</count__x002A__></Row></QueryResult>", XElement.Parse(session.Output("Result")).ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void SelectReturnsAtMostRowLimitRows()
        {
            Rows(3);
            Assert.Equal("2", Session.Step<ExecuteSqlSelect>(Dsn, "SelectStatement=select n from " + _table, "RowLimit=2").Output("Rows"));
        }

        [Fact]
        public void ABadRowLimitGivesTheDefault()
        {
            Rows(30);
            // Thirty rows make the default of 25 visible; a zero, a non-number and no RowLimit at
            // all give the same 25.
            Assert.Equal("25", Session.Step<ExecuteSqlSelect>(Dsn, "SelectStatement=select n from " + _table, "RowLimit=0").Output("Rows"));
            Assert.Equal("25", Session.Step<ExecuteSqlSelect>(Dsn, "SelectStatement=select n from " + _table, "RowLimit=many").Output("Rows"));
            Assert.Equal("25", Session.Step<ExecuteSqlSelect>(Dsn, "SelectStatement=select n from " + _table).Output("Rows"));
        }

        [Fact]
        public void BadStatementsAndDataSourcesFail()
        {
            // A failing statement reports Rows as "-1", and its ErrorStatus carries the database's
            // message naming the table.
            Scripter statement = Session.Step<ExecuteSqlStatement>(Dsn, "SQLStatement=update nosuchtable set a = 1");
            Assert.Equal("Fail", statement.Outcome);
            Assert.Contains("nosuchtable", statement.Output("ErrorStatus"));
            Assert.Equal("-1", statement.Output("Rows"));

            Scripter select = Session.Step<ExecuteSqlSelect>("DataSourceName=NoSuchDsn", "SelectStatement=select 1");
            Assert.Equal("Fail", select.Outcome);
            Assert.Contains("Data source name not found", select.Output("ErrorStatus"));
            Assert.Equal("Fail", Session.Step<IsHoliday>("DataSourceName=NoSuchDsn", "tablename=h", "NameColumn=name", "DateColumn=day").Outcome);
            // The doc "<QueryResult>" is never closed, so it is not well-formed XML and the step
            // reports Fail.
            Assert.Equal("Fail", Session.Step<ExtractSQLOutput>("doc=<QueryResult>", "RawNumber=1", "DBFld1=name").Outcome);
        }

        [Fact]
        public void AHolidayWithoutANameFails()
        {
            Execute(string.Format("create table {0}(name text, day date)", _table));
            // The row's day is today, so it would match, yet its name is NULL and IsHoliday fails
            // rather than answering Yes.
            Execute(string.Format("insert into {0} values (?, ?)", _table), null, DateTime.Now.ToString("yyyy-MM-dd"));
            Assert.Equal("Fail", Session.Step<IsHoliday>(Dsn, "tablename=" + _table, "NameColumn=name", "DateColumn=day").Outcome);
        }
    }
}
