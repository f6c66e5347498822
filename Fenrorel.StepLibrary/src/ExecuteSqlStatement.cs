/*
 * Runs a non-query SQL statement through ODBC on the connection the base class builds. It stores
 * the affected-row count from ExecuteNonQuery as invariant text in Rows. Success follows a
 * completed execution; a connection not reported open, or any exception, gives Fail, and the
 * exception's message is kept in ErrorStatus.
 */
using System;
using System.Globalization;
using System.Data;
using System.Data.Odbc;

namespace Fenrorel.StepLibrary
{
	[DesignerDisplayName("Execute SQL Statement"), DesignerDescription("Executes an SQL statement using an ODBC Data Source. E.g. INSERT, UPDATE. For SELECT use the Execute SQL Select step."), ReturnCodes("Fail", "Success"),
	 DesignerPaletteCategory("Database"), RunAsync]
	public class ExecuteSqlStatement : ExecuteSqlBase
	{
		private string _StatementString;
		/// <summary>
		/// Stays -1 until a run stores a count; a failed run leaves the previous value in place.
		/// </summary>
		private string _Rows = "-1";

		[DesignerDisplayName("SQL Statement"), DesignerDescription("The SQL statement.")]
		public string SQLStatement
		{
			protected get
			{
				if (_StatementString != null)
					return _StatementString;

				return "";
			}
			set
			{
				_StatementString = value;
			}
		}

		[DesignerDisplayName("Rows"), DesignerDescription("The number of rows affected after executing the statement.\r\nFor UPDATE, INSERT, and DELETE statements, this is the number of rows affected. For all other types of statements, the value is -1.\r\nNOTE: UPDATE and DELETE statements can return Success when 0 rows are affected."), Optional]
		public string Rows
		{
			get
			{
				if (_Rows != null)
					return _Rows;
				return "";
			}
			protected set
			{
				_Rows = value;
			}
		}

		[Optional, DesignerDisplayName("Error Status"), DesignerDescription("For use for diagnostic purposes only. If there is a database error, this the error reported by the database interface.")]
		public string ErrorStatus { get; private set; }

		public override void BeginStep()
		{
			// Only ErrorStatus is reset per run; Rows keeps its last value until a successful
			// execute.
			ErrorStatus = string.Empty;
			string connectionString = BuildConnectionString();
			try
			{
				using(OdbcConnection myConnection = new OdbcConnection(connectionString))
				{
					myConnection.Open();

					if (myConnection.State == ConnectionState.Open)
					{
						StepTrace("SQL connection open.");
						OdbcCommand Command = myConnection.CreateCommand();
						Command.CommandText = SQLStatement;
                        // An UPDATE touching 3 rows stores "3". A count of 0 still leads to
                        // Success, and statements without a row count give -1.
                        int iRows = Command.ExecuteNonQuery();
						Rows = iRows.ToString(CultureInfo.InvariantCulture);
						myConnection.Close();
						EndStep("Success");
					}
					else
					{
						StepTrace(string.Format("Unable to open SQL connection for data source {0}", DataSourceName));
						EndStep("Fail");
					}
				}
			}
			catch (OdbcException e)
			{
				// Both catch blocks trace the statement text and end with Fail, so the two paths
				// differ only in exception type.
				StepTrace(string.Format("Execute failed. Statement: {0}. Error: {1}", SQLStatement, e.Message));
				ErrorStatus = e.Message;
				EndStep("Fail");
			}
			catch (Exception e)
			{
				StepTrace(string.Format("Execute failed. Statement: {0}. Error: {1}", SQLStatement, e.Message));
				ErrorStatus = e.Message;
				EndStep("Fail");
			}
		}
	}
}
