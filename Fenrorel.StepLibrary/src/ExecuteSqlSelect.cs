/*
 * Runs a SELECT through ODBC and turns up to RowLimit rows into an XML string, with one Row
 * element per record and one child per column. The XML is exposed as Result and the number of rows
 * read as Rows. BeginStep builds the connection string from the base class, validates RowLimit,
 * reads the rows and ends with Success. A connection not reported open, or any exception, ends it
 * with Fail, and an exception also fills ErrorStatus.
 */
using System;
using System.Globalization;
using System.Data;
using System.Data.Odbc;
using System.Xml.Linq;

namespace Fenrorel.StepLibrary
{
	[DesignerDisplayName("Execute SQL Select"), DesignerDescription("Executes an SQL select statement using an ODBC Data Source."), ReturnCodes("Fail", "Success"),
	 DesignerPaletteCategory("Database"), RunAsync]
	public class ExecuteSqlSelect : ExecuteSqlBase
	{
		/// <summary>
		/// Used when RowLimit is unset, does not parse or is below 1.
		/// </summary>
		private const int DefaultRowLimit = 25;

		private string _StatementString;
		/// <summary>
		/// Kept as text because the designer sets it as a string; it is parsed only in BeginStep.
		/// </summary>
		private string _RowLimit = DefaultRowLimit.ToString(CultureInfo.InvariantCulture);
		private string _Rows = "";
		private string _Result = "";

		[DesignerDisplayName("SELECT Statement"), DesignerDescription("The SQL SELECT statement.")]
		public string SelectStatement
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

		[Optional]
		[DesignerDisplayName("Row Limit"), DesignerDescription("The maximum number of rows to return. Default value is 25.")]
		public string RowLimit
		{
			protected get
			{
				return _RowLimit;
			}
			set
			{
				// Null or empty restores the default. Other text is stored unchecked and is
				// validated when the step runs.
				if (string.IsNullOrEmpty(value))
				{
					_RowLimit = DefaultRowLimit.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					_RowLimit = value;
				}
			}
		}

		[Optional, DesignerDisplayName("Rows"), DesignerDescription("The number of rows returned after executing the statement.\r\n")]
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

		[DesignerDisplayName("Result"), DesignerDescription("The result returned from the statement.")]
		public string Result
		{
			get
			{
				if (_Result != null)
					return _Result;

				return "";
			}
			protected set
			{
				_Result = value;
			}
		}

		[Optional, DesignerDisplayName("Error Status"), DesignerDescription("For use for diagnostic purposes only. If there is a database error, this the error reported by the database interface.")]
		public string ErrorStatus { get; private set; }

		public override void BeginStep()
		{
			// Cleared on each run so that a message from an earlier failure does not remain after
			// a successful run.
			ErrorStatus = string.Empty;
			string connectionString = BuildConnectionString();
			try
			{
				using(OdbcConnection myConnection = new OdbcConnection(connectionString))
				{
					myConnection.Open();
					// Open throws on failure, which the catches handle, so this state check is a
					// second guard.
					if (myConnection.State == ConnectionState.Open)
					{
						StepTrace("SQL connection open.");

						// Validate RowLimit
						int rowLimit;
						// For example, "10" gives 10, while "0", "-5" or "abc" all fall back to
						// 25.
						if (int.TryParse(RowLimit, System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out rowLimit))
						{
							if (rowLimit < 1)
							{
								StepTrace(string.Format("Bad Row Limit. Default to {0}",DefaultRowLimit));
								rowLimit = DefaultRowLimit;
							}
						}
						else
						{
							StepTrace(string.Format("Bad Row Limit. Default to {0}",DefaultRowLimit));
							rowLimit = DefaultRowLimit;
						}

						var Command = new OdbcCommand(SelectStatement, myConnection);
						// Using ExecuteReader is more expensive than ExecuteNonQuery, but it's the only way to get a return value.
						OdbcDataReader Reader = Command.ExecuteReader();

						// Result shape:
						// <QueryResult><Row><column>value</column>...</Row>...</QueryResult>.
						XDocument doc = new XDocument();
						var resultset = new XElement("QueryResult");
						doc.Add(resultset);
						int iCount = 0;
						while (Reader.Read())
						{
							var row = new XElement("Row");
							resultset.Add(row);
							for (int iLoop = 0; iLoop < Reader.FieldCount; iLoop++)
							{
								// GetName gives the column name or alias, so an unaliased COUNT(*)
								// becomes COUNT_*_ before the remaining characters are encoded.
								string ColumnName = Reader.GetName(iLoop);
								// Replace questionable characters on output.
								ColumnName = ColumnName.Replace("(", "_");
								ColumnName = ColumnName.Replace(")", "_");
								// Any other character an XML name can't hold is written as _xHHHH_.
								var column = new XElement(System.Xml.XmlConvert.EncodeLocalName(ColumnName));
								// Values are converted with ToString, so a database NULL becomes
								// an empty element.
								column.Value = Reader[iLoop].ToString();
								row.Add(column);
							}
							iCount++;
							// Stop once RowLimit rows are read, so at most RowLimit rows are returned.
							if (iCount >= rowLimit)
							{
								break;
							}
						}
						// The count is the rows actually read. With a limit of 25, a query
						// returning 3 rows gives "3", one returning 100 gives "25", and none gives
						// "0".
						Rows = iCount.ToString();
						// With no rows, Result is an empty QueryResult element. XDocument.ToString
						// writes indented XML without a declaration.
						Result = doc.ToString();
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
			catch (OdbcException ee)
			{
				// OdbcException and other exceptions are handled the same way: the statement is
				// traced, the message is recorded and the step ends with Fail.
				StepTrace(string.Format("Execute failed. Statement: {0}. Error: {1}", SelectStatement, ee.Message));
				ErrorStatus = ee.Message;
				EndStep("Fail");
			}
			catch (Exception ee)
			{
				StepTrace(string.Format("Execute failed. Statement: {0}. Error: {1}", SelectStatement, ee.Message));
				ErrorStatus = ee.Message;
				EndStep("Fail");
			}
		}
	}
}
