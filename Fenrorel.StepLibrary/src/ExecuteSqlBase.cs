/*
 * Holds the ODBC data source name, user and password shared by the database steps, and turns them
 * into an ODBC connection string. Each getter maps an unset value to an empty string, so
 * BuildConnectionString can test lengths without null checks.
 */
namespace Fenrorel.StepLibrary
{
	// base class for the ODBC steps to provide ability to descend common properties.
	[Internal]
	public abstract class ExecuteSqlBase : StepBase
	{
		private string _DataSourceName;
		private string _DataSourceUser;
		private string _DataSourcePassword;

		[DesignerDisplayName("Data Source Name"), DesignerDescription("The name of a system DSN configured on the machine where scripter server is hosted.")]
		public string DataSourceName
		{
			protected get
			{
				if (_DataSourceName != null)
					return _DataSourceName;

				return "";
			}
			set
			{
				_DataSourceName = value;
			}
		}

		[DesignerDisplayName("Data Source User"), DesignerDescription("The user name  for the DSN"), Optional]
		public string DataSourceUser
		{
			protected get
			{
				if (_DataSourceUser != null)
					return _DataSourceUser;

				return "";
			}
			set
			{
				_DataSourceUser = value;
			}
		}

		[DesignerDisplayName("Data Source Password"), DesignerDescription("The password for the DSN"), Optional]
		public string DataSourcePassword
		{
			protected get
			{
				if (_DataSourcePassword != null)
					return _DataSourcePassword;

				return "";
			}
			set
			{
				_DataSourcePassword = value;
			}
		}

		// Build a connection string out of the user/pass/DSN set.
		public string BuildConnectionString()
		{
			// The DSN is always present and inserted as given, even when empty.
			string connectionString = string.Format("DSN={0}", DataSourceName);

			if (DataSourceUser.Length > 0)
			{
				connectionString += string.Format(";UID={0}", DataSourceUser);
				// A password is added only together with a user. DSN "S" with user "u" and
				// password "p" gives "DSN=S;UID=u;PWD=p", but a password with no user gives just
				// "DSN=S".
				if (DataSourcePassword.Length > 0)
					connectionString += string.Format(";PWD={0}", DataSourcePassword);
			}
			return connectionString;
		}
	}
}
