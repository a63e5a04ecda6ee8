/*
 * Tests the engine's Db and DbConnection directly against a real ODBC database, then starts the
 * engine with good and bad database connection strings and with call-detail logging, reading the
 * CallDetail rows back afterward. The connection string comes from CTI32_TEST_ODBC, and a test
 * fails at its first use of Odbc when the variable is unset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using CTI32Engine;
using Xunit;

namespace CTI32Tests
{
    /// <summary>
    /// The engine and its handlers over ODBC, against the PostgreSQL that .ci/run starts; its
    /// connection string is in CTI32_TEST_ODBC.
    /// </summary>
    [Collection("Hmp")]
    public class DatabaseTests
    {
        /// <summary>
        /// The variable is read again on every use, so the assertion fails inside whichever test
        /// touches the database first.
        /// </summary>
        static string Odbc
        {
            get
            {
                string odbc = Environment.GetEnvironmentVariable("CTI32_TEST_ODBC");
                Assert.False(string.IsNullOrEmpty(odbc), "CTI32_TEST_ODBC names no database (see the README)");
                return odbc;
            }
        }

        /// <summary>
        /// Each statement opens and closes its own connection, outside the engine; it is used to
        /// prepare the tables.
        /// </summary>
        static void Execute(string sql)
        {
            using (OdbcConnection connection = new OdbcConnection(Odbc))
            {
                connection.Open();
                OdbcCommand command = connection.CreateCommand();
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void DbReadsAndChangesRowsAndCountsItsErrors()
        {
            string logFile = Path.Combine(HmpFixture.NewDirectory(), "db.log");
            // The log goes to a new folder, so the error check at the end reads only this test's
            // lines.
            Log log = new Log(logFile, 0, "CTI32", "admin", "secret", HmpFixture.FreePort(), 0, 0);
            DbConnection connection = new DbConnection(log);
            Assert.Equal(0, connection.Connect(Odbc));
            Db db = new Db(log, connection);
            // Dropping the table first makes every run start empty, so the serial ids are 1 to 4
            // in insert order.
            db.Update("DROP TABLE IF EXISTS dbtest");
            db.Update("CREATE TABLE dbtest (id serial, name varchar(20))");
            db.Update("CREATE OR REPLACE FUNCTION dbtest_add(n varchar) RETURNS void LANGUAGE sql AS $$ INSERT INTO dbtest (name) VALUES (n) $$");

            // Update returns the number of rows affected: one statement inserting two rows gives
            // 2.
            Assert.Equal(2, db.Update("INSERT INTO dbtest (name) VALUES ('one'), ('two')"));
            // The ODBC driver answers UpdateIdentity's SQL Server identity query with the serial.
            Assert.Equal(3, db.UpdateIdentity("INSERT INTO dbtest (name) VALUES ('three')"));
            // The ODBC call escape runs the function, which inserts one row, the fourth.
            Assert.Equal(1, db.Exec("{call dbtest_add(?)}", new[] { new OdbcParameter("n", "four") }));
            Assert.Equal(1, db.Update("UPDATE dbtest SET name = 'second' WHERE id = 2"));
            // GetFirst returns the first row of the result and GetNext walks the remaining rows,
            // returning null after the last one.
            DataRow row = db.GetFirst("SELECT id, name FROM dbtest ORDER BY id");
            Assert.Equal((1, "one"), ((int)row["id"], (string)row["name"]));
            // Row 2 reads "second" because the UPDATE above renamed it.
            Assert.Equal("second", db.GetNext()["name"]);
            Assert.Equal("three", db.GetNext()["name"]);
            Assert.Equal("four", db.GetNext()["name"]);
            Assert.Null(db.GetNext());
            // The next query's table has its own columns only.
            Assert.Equal("one", db.GetFirst("SELECT name FROM dbtest ORDER BY id")[0]);
            Assert.Equal(0, connection.errorCount);

            // A bad statement is logged and counted.
            Assert.Null(db.GetFirst("SELECT nothing FROM nowhere"));
            // After a failing query, numRows is -1 and the connection's error count goes up by
            // one.
            Assert.Equal(-1, db.numRows);
            Assert.Equal(1, connection.errorCount);
            Assert.Contains("Error executing: SELECT nothing FROM nowhere", File.ReadAllText(logFile));
            connection.Disconnect();
        }

        [Fact]
        public void EngineConnectsAtStartAndStopsOnABadConnection()
        {
            using (EngineRun run = new EngineRun(new Dictionary<string, string> { ["DatabaseConnectString"] = Odbc }).Start("Stats thread started"))
            {
                Assert.Contains("Connect rc: 0", run.Log);
                run.Command("stop");
                Assert.Equal(0, run.Exit());
                Assert.Contains("Stats thread stopped", run.Log);
            }
            // The wrong password is made by editing the "Pwd=" key, so this relies on the
            // connection string containing that text.
            string bad = Odbc.Replace("Pwd=", "Pwd=wrong");
            // Start(null) waits for no log line, because the engine is expected to exit instead of
            // running.
            using (EngineRun run = new EngineRun(new Dictionary<string, string> { ["DatabaseConnectString"] = bad }).Start(null))
            {
                // The engine exits with code 1 and never logs that CTI started.
                Assert.Equal(1, run.Exit());
                Assert.Contains("Database Failure", run.Log);
                Assert.DoesNotContain("CTI Started", run.Log);
            }
        }

        [Fact]
        public void CallLeavesOneCallDetailRow()
        {
            Execute("DROP TABLE IF EXISTS CallDetail");
            // The table is rebuilt from the script copied to the build output, so each run starts
            // with no rows.
            Execute(File.ReadAllText(Path.Combine(EngineRun.Bin, "CallDetail.sql")));
            using (EngineRun run = new EngineRun(new Dictionary<string, string> { ["CallDetailConnectionString"] = Odbc }).Start())
            {
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat"));
                run.WaitLog("GetDigits");
                run.Far("DIGITS iptB1T1 77#");
                run.WaitLog("(1): Call 1 ended");
                // The caller hangs up the second call: the line is not set on hook.
                Assert.Equal("OK", run.Far("CALL iptB1T2 5551001 8002 Pat"));
                // Waiting until the module is called means the hangup comes from the far end
                // during the handler's run.
                run.WaitLog("(2): Calling Module");
                run.Far("HANGUP iptB1T2");
                run.WaitLog("(2): Call 2 ended");
            }
            using (OdbcConnection connection = new OdbcConnection(Odbc))
            {
                connection.Open();
                OdbcCommand command = connection.CreateCommand();
                // Ordering by CallNumber makes the first row the answered call 1 and the second
                // the hung-up call 2.
                command.CommandText = "SELECT Port, CallNumber, Ani, Dnis, CallStart, OffHook, OnHook, CallEnd, DialStart, UserData FROM CallDetail ORDER BY CallNumber";
                using (OdbcDataReader row = command.ExecuteReader())
                {
                    Assert.True(row.Read());
                    // UserData holds the digits 77 that the caller entered before the # key.
                    Assert.Equal((1, 1, "5551000", "8001", "77"), (row.GetInt32(0), row.GetInt32(1), row.GetString(2), row.GetString(3), row.GetString(9)));
                    // The start, off-hook, on-hook and end times must come in that order.
                    Assert.True(row.GetDateTime(4) <= row.GetDateTime(5) && row.GetDateTime(5) <= row.GetDateTime(6) && row.GetDateTime(6) <= row.GetDateTime(7));
                    // DialStart is null because the call was inbound and nothing was dialed.
                    Assert.True(row.IsDBNull(8));
                    Assert.True(row.Read());
                    Assert.Equal((2, 2), (row.GetInt32(0), row.GetInt32(1)));
                    Assert.True(row.GetDateTime(6) <= row.GetDateTime(7));
                    // Exactly two rows: one for each call.
                    Assert.False(row.Read());
                }
            }
        }
    }
}
