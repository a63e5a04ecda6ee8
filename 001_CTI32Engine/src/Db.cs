namespace CTI32Engine
{
    using System;
    using System.Data;
    using System.Data.Odbc;
    using System.Data.SqlClient;

    public class Db
    {
        // Variables
        private Log log;
        private DbConnection dbConnection;
        public int port;

        private SqlDataAdapter      dbSqlDataAdapter;
        private OdbcDataAdapter     dbOdbcDataAdapter;
        public DataTable            dbDataTable;
        private SqlCommand          dbSqlCommand;
        private OdbcCommand         dbOdbcCommand;
        private DataSet             dbDataSet;
        private DataRow             dbDataRow;
        private bool                initialized;
        public int                  rowCount;
        public int                  numRows;

        // Constructor
        public
        Db(Log l, DbConnection dbc)
        {
            log = l;
            dbConnection = dbc;
        }

        // Returns a pointer to a row of a DbTable
        public DataRow
        GetFirst(string sqlStmt)
        {
            // Clears the -1 left by an earlier failed call, so the check after the lock reflects
            // only this call.
            numRows = 0;

            // id interlocks access
            // id conn.connectionType Connection type is either "ODBC" or "MSSQL".
            // id conn.dbSqlConnection SqlConnection Object
            // id conn.dbOdbcConnection OdbcConnection Object

            lock(dbConnection)
            {
                try
                {
                    // Initialize objects if necessary
                    if(!initialized)
                    {
                        // The adapter type is chosen once, from connectionType at first use. It
                        // and the DataSet are then reused for every later GetFirst on this
                        // instance.
                        if(dbConnection.connectionType == "ODBC")
                            dbOdbcDataAdapter = new OdbcDataAdapter();
                        else
                            dbSqlDataAdapter = new SqlDataAdapter();
                        dbDataSet = new DataSet();
                        initialized = true;
                    }
                    else
                    {
                        // Resetting the reused DataSet drops the previous result's rows and
                        // columns, so Fill builds the table from this query alone.
                        dbDataSet.Reset();
                    }

                    // id ds.tableName is normally "DbTable"
                    const String tableName = "DbTable";
                    if (dbConnection.connectionType == "ODBC")
                    {
                        dbOdbcCommand = dbConnection.dbOdbcConnection.CreateCommand();
                        dbOdbcCommand.CommandText = sqlStmt;
                        dbOdbcDataAdapter.SelectCommand = dbOdbcCommand;
                        dbOdbcDataAdapter.Fill(dbDataSet, tableName);
                        dbOdbcCommand.Dispose();
                    }
                    else
                    {
                        dbSqlCommand = dbConnection.dbSqlConnection.CreateCommand();
                        dbSqlCommand.CommandText = sqlStmt;
                        dbSqlDataAdapter.SelectCommand = dbSqlCommand;
                        dbSqlDataAdapter.Fill(dbDataSet, tableName);
                    }
                    dbDataTable = dbDataSet.Tables[tableName];
                }
                catch(Exception e)
                {
                    // On failure numRows becomes -1 and the shared connection's errorCount goes
                    // up, so callers can tell an error apart from an empty result.
                    log.Write("({0}): Error executing: {1}", port,sqlStmt );
                    log.Write("({0}): db.GetFirst: {1}", port,e.ToString());
                    numRows = -1;
                    dbConnection.errorCount++;
                }
            }
            // The result is read outside the lock. dbDataTable belongs to this instance, so only
            // calls on the same Db object can change it.
            if(numRows == -1) return null;
            rowCount = 0;
            // rowCount is the index of the next row to hand out. After the first row is returned
            // it is 1.
            numRows = dbDataTable.Rows.Count;
            // Both an empty result and an error return null. numRows tells them apart: 0 for
            // empty, -1 for error.
            if(numRows == 0)return null;
            dbDataRow = dbDataTable.Rows[rowCount++];
            return dbDataRow;
        }


        // Returns a pointer to next row of DbTable
        public DataRow
        GetNext()
        {
            // Returns null past the last row. After a failed GetFirst, numRows is -1 and rowCount
            // is at least 0, so this also returns null.
            if(rowCount >= numRows) return null;
            dbDataRow = dbDataTable.Rows[rowCount++];
            return dbDataRow;
        }

        // Executes an update or insert and return the # of affected rows
        public int
        Update(string sqlStmt)
        {
            // This local hides the numRows field, so Update never changes the row cursor used by
            // GetFirst/GetNext.
            int numRows;

            // id interlocks access
            lock(dbConnection)
            {
                try
                {
                    if(dbConnection.connectionType == "ODBC")
                    {
                        dbOdbcCommand = dbConnection.dbOdbcConnection.CreateCommand();
                        dbOdbcCommand.CommandText = sqlStmt;
                        numRows = dbOdbcCommand.ExecuteNonQuery();
                        dbOdbcCommand.Dispose();
                    }
                    else
                    {
                        dbSqlCommand = dbConnection.dbSqlConnection.CreateCommand();
                        dbSqlCommand.CommandText = sqlStmt;
                        numRows = dbSqlCommand.ExecuteNonQuery();
                    }
                }
                catch(Exception e)
                {
                    log.Write("({0}): Error executing: {1}", port,sqlStmt );
                    log.Write("({0}): db.update: {1}", port,e.ToString());
                    numRows = -1;
                    dbConnection.errorCount++;
                }
            }
            // Returns the affected row count from ExecuteNonQuery, or -1 if the statement threw.
            return numRows;
        }

        // Executes an update or insert and if successful returns the
        // last database generated identity. Works with MSSQL only.
        public int
        UpdateIdentity(string sqlStmt)
        {
            // Like Update, this local shadows the numRows field. It first holds the row count and
            // is then replaced by the identity value.
            int numRows;
            Object val;
            String identityStmt;
            // A statement that ran can also report -1 (no row count), so failure is kept apart.
            bool failed = false;

            // id interlocks access
            lock(dbConnection)
            {

                try
                {
                    // Execute sqlStmt
                    if(dbConnection.connectionType == "ODBC")
                    {
                        dbOdbcCommand = dbConnection.dbOdbcConnection.CreateCommand();
                        dbOdbcCommand.CommandText = sqlStmt;
                        numRows = dbOdbcCommand.ExecuteNonQuery();
                        dbOdbcCommand.Dispose();
                    }
                    else
                    {
                        dbSqlCommand = dbConnection.dbSqlConnection.CreateCommand();
                        dbSqlCommand.CommandText = sqlStmt;
                        numRows = dbSqlCommand.ExecuteNonQuery();
                    }
                }
                catch(Exception e)
                {
                    log.Write("({0}): Error executing: {1}", port,sqlStmt );
                    log.Write("({0}): db.updateIdentity: {1}", port,e.ToString());
                    numRows = -1;
                    failed = true;
                    dbConnection.errorCount++;
                }

                // If successful, execute select to retrieve IDENTITY 
                if(!failed)
                {
                    identityStmt = "SELECT @@IDENTITY";
                    try
                    {
                        if(dbConnection.connectionType == "ODBC")
                        {
                            dbOdbcCommand = dbConnection.dbOdbcConnection.CreateCommand();
                            dbOdbcCommand.CommandText = identityStmt;
                            val = dbOdbcCommand.ExecuteScalar();
                            dbOdbcCommand.Dispose();
                        }
                        else
                        {
                            dbSqlCommand = dbConnection.dbSqlConnection.CreateCommand();
                            dbSqlCommand.CommandText = identityStmt;
                            log.Write("About to execute: {0}",identityStmt);
                            val = dbSqlCommand.ExecuteScalar();
                        }
                        // On success the return value is the identity, not a row count.
                        numRows = Convert.ToInt32(val);
                    }
                    catch(Exception e)
                    {
                        // A failure here returns -1 but does not increment errorCount, unlike a
                        // failure of the statement itself.
                        log.Write("({0}): Error executing: {1}", port,identityStmt );
                        log.Write("({0}): db.updateIdentity: {1}", port,e.ToString());
                        numRows = -1;
                    }
                }
            }
            return numRows;
        }

        // Returns a pointer to a row of a DbTable
        public DataRow
        GetFirst(string sProc,Object parms)
        {
            // Same rules as GetFirst(string): clears any earlier -1 and reuses the adapter and
            // DataSet.
            numRows = 0;

            // id interlocks access to dbConnection.dbSqlConnection
            // id connectionType is either "ODBC" or "MSSQL"
            // id dbConnection.dbSqlConnection - SqlConnection Object
            // id dbConnection.dbOdbcConnection - OdbcConnection Object

            // id sProc - Stored Procedure
            // id parms - Array of SqlParameter's or OdbcParameter's for Stored Procedure
            lock(dbConnection)
            {
                try
                {
                    // Initialize objects if necessary
                    if(!initialized)
                    {
                        if(dbConnection.connectionType == "ODBC")
                            dbOdbcDataAdapter = new OdbcDataAdapter();
                        else
                            dbSqlDataAdapter = new SqlDataAdapter();
                        dbDataSet = new DataSet();
                        initialized = true;
                    }
                    else
                    {
                        dbDataSet.Reset();
                    }

                    // id ds.tableName is normally "DbTable"
                    const String tableName = "DbTable";
                    if(dbConnection.connectionType == "ODBC")
                    {
                        dbOdbcCommand = dbConnection.dbOdbcConnection.CreateCommand();
                        dbOdbcCommand.CommandText = sProc;
                        dbOdbcCommand.CommandType = CommandType.StoredProcedure;
                        // id arg parms - contains an array of OdbcParameters
                        if( parms != null)
                        {
                            // parms must be an OdbcParameter[] here and a SqlParameter[] in the
                            // other branch. Any other type throws on the cast and is reported as a
                            // failed call.
                            OdbcParameter [] odbcParms = (OdbcParameter [])parms;
                            dbOdbcCommand.Parameters.AddRange(odbcParms);
                        }
                        dbOdbcDataAdapter.SelectCommand = dbOdbcCommand;
                        dbOdbcDataAdapter.Fill(dbDataSet, tableName);
                        dbOdbcCommand.Dispose();
                    }
                    else
                    {
                        dbSqlCommand = dbConnection.dbSqlConnection.CreateCommand();
                        dbSqlCommand.CommandText = sProc;
                        dbSqlCommand.CommandType = CommandType.StoredProcedure;
                        // id arg parms - contains an array of SqlParameters
                        if( parms != null)
                        {
                            SqlParameter [] sqlParms = (SqlParameter [])parms;
                            dbSqlCommand.Parameters.AddRange(sqlParms);
                        }
                        dbSqlDataAdapter.SelectCommand = dbSqlCommand;
                        dbSqlDataAdapter.Fill(dbDataSet, tableName);
                    }

                    dbDataTable = dbDataSet.Tables[tableName];
                }
                catch(Exception e)
                {
                    log.Write("({0}): Error executing: {1}", port,sProc );
                    log.Write("({0}): db.GetFirst: {1}", port,e.ToString());
                    numRows = -1;
                    dbConnection.errorCount++;
                }
            }

            // null means either failure (numRows -1) or no rows (numRows 0).
            if(numRows == -1) return null;  
            rowCount = 0;
            numRows = dbDataTable.Rows.Count;
            if(numRows == 0)return null;
            dbDataRow = dbDataTable.Rows[rowCount++];
            return dbDataRow;
        }

        // Executes a Stored Procedure that doesn't return any results and return the # of affected rows
        public int
        Exec(string sProc,Object parms)
        {
            // This local shadows the numRows field, leaving the GetFirst/GetNext cursor unchanged.
            int     numRows;

            // id arg sProc is for the stored procedure
            // id interlocks access to dbSqlConnection
            lock(dbConnection)
            {
                try
                {
                    if(dbConnection.connectionType == "ODBC")
                    {
                        dbOdbcCommand = dbConnection.dbOdbcConnection.CreateCommand();
                        dbOdbcCommand.CommandText = sProc;
                        dbOdbcCommand.CommandType = CommandType.StoredProcedure;
                        // id arg parms - contains an array of OdbcParameters
                        if( parms != null)
                        {
                            OdbcParameter [] odbcParms = (OdbcParameter [])parms;
                            dbOdbcCommand.Parameters.AddRange(odbcParms);
                        }
                        numRows = dbOdbcCommand.ExecuteNonQuery();
                        dbOdbcCommand.Dispose();
                    }
                    else
                    {
                        dbSqlCommand = dbConnection.dbSqlConnection.CreateCommand();
                        dbSqlCommand.CommandText = sProc;
                        dbSqlCommand.CommandType = CommandType.StoredProcedure;
                        // id arg parms - contains an array of SqlParameters
                        if( parms != null)
                        {
                            SqlParameter [] sqlParms = (SqlParameter [])parms;
                            dbSqlCommand.Parameters.AddRange(sqlParms);
                        }
                        // id rt numRows is set to -1 on a CommandType.StoredProcedure.
                        // id - we reset to 0 for completion status to "Success".
                        numRows = dbSqlCommand.ExecuteNonQuery();
                    }
                    // ExecuteNonQuery returns -1 when no row count is reported, for example with
                    // SET NOCOUNT ON. Mapping it to 0 leaves -1 to mean only an exception.
                    if (numRows == -1) numRows = 0;
                }
                catch(Exception e)
                {
                    log.Write("({0}): Error executing sProc: {1}", port,sProc );
                    log.Write("({0}): db.Exec: {1}", port,e.ToString());
                    numRows = -1;
                    dbConnection.errorCount++;
                }
            }
            return numRows;
        }
    } // class Db
}
