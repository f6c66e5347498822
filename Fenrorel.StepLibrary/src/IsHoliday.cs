/*
 * Checks whether today's local date appears in a holidays table by running an ODBC query built
 * from the configured table and column names. It ends with Yes when a value comes back, No when no
 * row matches, and Fail on any exception. The connection is closed in finally before the result is
 * reported.
 */
using System;
using System.Data.SqlClient;
using System.Data.Odbc;

namespace Fenrorel.StepLibrary
{
	[DesignerPaletteCategory("Database"), DesignerDisplayName("Is Holiday"), DesignerDescription("Check if current date is holiday by looking at database with holidays data"),
	 RunAsync, ReturnCodes("Fail", "Yes", "No")]
	public class IsHoliday : ExecuteSqlBase
	{
		private string tableName;
		private string nameColumn;
		private string dateColumn;

		[DesignerDisplayName("Table"), DesignerDescription("Database table with holidays data.")]
		public string tablename
		{
			protected get
			{
				return tableName;
			}
			set
			{
				tableName = value;
			}
		}

		[DesignerDisplayName("Name column"), DesignerDescription("Database column with holidays names.")]
		public string NameColumn
		{
			protected get
			{
				return nameColumn;
			}
			set
			{
				nameColumn = value;
			}
		}

		[DesignerDisplayName("Date column"), DesignerDescription("Database column with holidays dates. Must have Date type.")]
		public string DateColumn
		{
			protected get
			{
				return dateColumn;
			}
			set
			{
				dateColumn = value;
			}
		}

		public override void BeginStep()
		{
			string connectionString = BuildConnectionString();
			OdbcConnection connection = new OdbcConnection(connectionString);
			string result;
			try
			{
				// The local date is written in year-month-day form and compared as a quoted
				// literal against the date column.
				string today = DateTime.Now.ToString("yyyy-MM-dd");
				// The table and column names are inserted into the SQL text as given.
				string query = string.Format("Select {0} from {1} where {2}='{3}'", nameColumn, tableName, dateColumn, today);
				OdbcCommand command = new OdbcCommand(query, connection);
				connection.Open();
				
				// ExecuteScalar returns the first column of the first row, or null when no rows
				// match. A database NULL comes back as DBNull, which this cast rejects, so that
				// case ends in Fail.
				string holidayName = (string) command.ExecuteScalar();
				if (holidayName == null)
				{
					result = "No";
				}
				else
				{
					result = "Yes";
				}
			}
			catch (Exception e)
			{
				StepTrace(string.Format("Execute failed. Error: {0}", e.Message));
				result = "Fail";
			}
			finally
			{
				// Runs on success and failure alike, so EndStep is reached with the connection
				// already closed.
				connection.Close();
			}
			EndStep(result);
		}
	}
}
