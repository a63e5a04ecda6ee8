using System;
using System.Data.Odbc;
using System.Data.SqlClient;

namespace CTI32Engine
{
	/// <summary>
	/// The engine's database connection, shared by the handlers' Db objects, which lock on it.
	/// connectionType picks the provider: "ODBC" or "SqlServer".
	/// </summary>
	public class DbConnection
	{
		private Log log;
		public string connectionType = "ODBC";
		public OdbcConnection dbOdbcConnection;
		public SqlConnection dbSqlConnection;
		/// <summary>
		/// Failed statements and connects so far; Db adds its own failures.
		/// </summary>
		public int errorCount;

		public DbConnection(Log l)
		{
			log = l;
		}

		/// <summary>
		/// Opens the connection. Returns 0 when it is open, -1 (the error logged) when it is not.
		/// </summary>
		public int Connect(string connectString)
		{
			try
			{
				if (connectionType == "ODBC")
				{
					dbOdbcConnection = new OdbcConnection(connectString);
					dbOdbcConnection.Open();
				}
				else
				{
					dbSqlConnection = new SqlConnection(connectString);
					dbSqlConnection.Open();
				}
				return 0;
			}
			catch (Exception e)
			{
				log.Write("DbConnection.Connect ({0}): {1}", connectionType, e.Message);
				errorCount++;
				return -1;
			}
		}

		public void Disconnect()
		{
			lock (this)
			{
				if (dbOdbcConnection != null)
					dbOdbcConnection.Close();
				if (dbSqlConnection != null)
					dbSqlConnection.Close();
			}
		}
	}
}
