/*
 * Runs a fixed series of SQL statements against either a MySQL server over ODBC or a SQL Server
 * database, and reports whether each step succeeded. CreateDBConnection builds an unopened
 * connection whose type depends on the authentication mode. The public TestDatabaseFunctions
 * overloads choose a test routine from the driver name's prefix and pass it the connection. Each
 * routine opens the connection and works through a scratch table named test: create, insert,
 * alter, update, select, delete and drop. It records one DatabaseTestResult per step in execution
 * order and disposes the connection when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Diagnostics;

using NLog;

namespace Privitix.Diagnostics
{
    public static class DatabaseDiagnostics
    {
        /// <summary>
        /// Outcome of one test step. Because this is a struct, adding it to a list stores a copy,
        /// so every field must be set before the Add call; later changes to the local variable do
        /// not reach the list.
        /// </summary>
        public struct DatabaseTestResult
        {
            public string TestName;
            public bool Success;
            public string Message;

            /// <summary>
            /// Each step starts as failed with an empty message, so a step counts as passed only
            /// when its code sets Success explicitly.
            /// </summary>
            public DatabaseTestResult(string strTestName)
            {
                this.TestName = strTestName;
                this.Success = false;
                this.Message = string.Empty;
            }
        }

        /// <summary>
        /// Shared class logger. Connection creation logs at Trace and Info level, and the password
        /// is masked before the connection string reaches it.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the provider's affected row count. The catch rethrows the original exception
        /// unchanged, so callers still see the DbException with its stack trace; -1 comes back only
        /// if the provider itself returns it.
        /// </summary>
        static int m_ExecuteNonQuery(IDbCommand sqlCommand)
        {
            int iRes = -1;
            try
            {
                iRes = sqlCommand.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
            return iRes;
        }

        /// <summary>
        /// Builds a connection but does not open it. iAuthentication selects both the connection
        /// string builder and the connection class: the two SQL Server modes produce a
        /// SqlConnection, the ODBC mode an OdbcConnection, and any other value logs an error and
        /// returns null. iPort and strDriver are used only in the ODBC mode.
        /// </summary>
        public static IDbConnection CreateDBConnection(string strDatabaseName, string strUser, string strPassword, string strHostname, int iPort, string strDriver, int iAuthentication)
        {
            m_nlog.Trace("Creating DB connection");
            DbConnectionStringBuilder connStringBuilder = null;

            if (iAuthentication == (int)eMSSQLServerAuth.eWindowsAuth)
            {
                m_nlog.Info("DB connection with SQL Server, Windows Authentication");
                // Trusted_Connection is a recognized synonym for integrated security, so this mode
                // adds no user or password.
                connStringBuilder = new SqlConnectionStringBuilder();
                connStringBuilder.Add("Trusted_Connection", "Yes");
            }
            else if (iAuthentication == (int)eMSSQLServerAuth.eSQLServerAuth)
            {
                m_nlog.Info("DB connection with SQL Server, SQL Server Authentication");

                connStringBuilder = new SqlConnectionStringBuilder();
                // SqlConnectionStringBuilder maps Uid and Pwd to its canonical User ID and
                // Password keys, which is why the masking below checks both spellings.
                connStringBuilder.Add("Uid", strUser);
                connStringBuilder.Add("Pwd", strPassword);
            }
            else if (iAuthentication == (int)eMySQLAuth.eODBC)
            {
                m_nlog.Info("DB connection with MySQL ODBC authentication");

                connStringBuilder = new OdbcConnectionStringBuilder();
                // A port of zero or less is left out. For example, iPort = 0 gives only Uid, Pwd
                // and Driver here, before Database and Server are added below.
                if (iPort > 0)
                {
                    connStringBuilder.Add("Port", iPort.ToString());
                }
                connStringBuilder.Add("Uid", strUser);
                connStringBuilder.Add("Pwd", strPassword);
                connStringBuilder.Add("Driver", strDriver);
            }
            else
            {
                m_nlog.Error("Unsupported authentication type");
                return null;
            }

            // A null or empty name omits the Database key entirely rather than adding an empty
            // value.
            if (!String.IsNullOrEmpty(strDatabaseName))
            {
                connStringBuilder.Add("Database", strDatabaseName);
            }
            connStringBuilder.Add("Server", strHostname);

            // A separate generic builder receives a copy of the string. The password can then be
            // replaced with asterisks for logging without changing connStringBuilder, whose string
            // is still used to create the connection below.
            DbConnectionStringBuilder logBuilder = new DbConnectionStringBuilder();
            logBuilder.ConnectionString = connStringBuilder.ConnectionString;
            if (logBuilder.ContainsKey("Pwd"))
            {
                logBuilder["Pwd"] = "*****";
            }
            if (logBuilder.ContainsKey("Password"))
            {
                logBuilder["Password"] = "*****";
            }
            m_nlog.Trace("Database connection with ConnectionString = '{0}' created", logBuilder.ConnectionString);

            IDbConnection conn = null;
            // The unsupported case has already returned above, so one of these branches always
            // assigns conn.
            if (iAuthentication == (int)eMSSQLServerAuth.eWindowsAuth || iAuthentication == (int)eMSSQLServerAuth.eSQLServerAuth)
            {
                conn = new SqlConnection(connStringBuilder.ConnectionString);
            }
            else if (iAuthentication == (int)eMySQLAuth.eODBC)
            {
                // Only the ODBC connection gets a 3 second timeout, which limits how long OPEN
                // waits on an unreachable host; the SqlConnection keeps its default.
                conn = new OdbcConnection(connStringBuilder.ConnectionString);
                (conn as OdbcConnection).ConnectionTimeout = 3;   // seconds
            }

            return conn;
        }

        /// <summary>
        /// Creates the connection and runs the matching test routine. The driver prefix selects the
        /// routine, not iAuthentication, so the two must agree: the MySQL routine casts the
        /// connection to OdbcConnection. Prefixes are compared case-sensitively, and a driver that
        /// starts with neither returns null without creating a connection.
        /// </summary>
        public static IList<DatabaseTestResult> TestDatabaseFunctions(string strDatabaseName, string strUser, string strPassword, string strHostname, int iPort, string strDriver, int iAuthentication)
        {
            if (strDriver.StartsWith("MySQL"))
            {
                return DatabaseDiagnostics.m_TestDatabaseFunctionsMySQL(DatabaseDiagnostics.CreateDBConnection(strDatabaseName, strUser,
                                                                                                       strPassword, strHostname, 
                                                                                                       iPort, strDriver, iAuthentication));
            }
            else if (strDriver.StartsWith("SQL"))
            {
                return DatabaseDiagnostics.m_TestDatabaseFunctionsMSSQL(DatabaseDiagnostics.CreateDBConnection(strDatabaseName, strUser,
                                                                                                       strPassword, strHostname,
                                                                                                       iPort, strDriver, iAuthentication));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Runs a test routine on a connection supplied by the caller. The routine opens the
        /// connection itself and disposes it in a using block, so the caller gives up the
        /// connection and must not reuse it. For an unknown driver prefix, null is returned and
        /// conn is left untouched.
        /// </summary>
        public static IList<DatabaseTestResult> TestDatabaseFunctions(IDbConnection conn, string strDriver)
        {
            if (strDriver.StartsWith("MySQL"))
            {
                return m_TestDatabaseFunctionsMySQL(conn);
            }
            else if (strDriver.StartsWith("SQL"))
            {
                return m_TestDatabaseFunctionsMSSQL(conn);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// MySQL test run over ODBC. If opening fails, the list holds a single OPEN result.
        /// Otherwise it holds eight results in the order CREATE, INSERT, LOCK, ALTER, UPDATE,
        /// SELECT, DELETE, DROP, and a successful OPEN is not listed. Each later step runs even if
        /// an earlier one failed. Only OdbcException becomes a result; any other exception leaves
        /// the method, and the using block still disposes the connection.
        /// </summary>
        private static IList<DatabaseTestResult> m_TestDatabaseFunctionsMySQL(IDbConnection conn)
        {
            IList<DatabaseTestResult> lstResults = new List<DatabaseTestResult>();

            // The cast requires an OdbcConnection, as CreateDBConnection produces in the ODBC
            // mode; commands are created from this typed reference so that they are OdbcCommands.
            OdbcConnection myOdbcConn = (OdbcConnection)conn;

            using (conn)
            {
                DatabaseTestResult testResult = new DatabaseTestResult("OPEN");
                try
                {
                    conn.Open();
                    testResult.Success = true;
                }
                catch (OdbcException ex)
                {
                    // A failed open ends the run here: no table statements are attempted, and the
                    // list holds only this entry.
                    testResult.Success = false;
                    testResult.Message = ex.Message;
                    lstResults.Add(testResult);
                    return lstResults;
                }

                using (OdbcCommand sqlCommand = myOdbcConn.CreateCommand())
                {
                    // The table starts with exactly two columns, id and varchar15. The INSERT
                    // below depends on this shape, because it gives one value per column without
                    // naming the columns.
                    sqlCommand.CommandText = @"CREATE TABLE `test` ( `id` int(11) NOT NULL auto_increment, `varchar15` varchar(15) NOT NULL, PRIMARY KEY  (`id`)) ENGINE=InnoDB;";
                    DatabaseTestResult testResultCreate = new DatabaseTestResult("CREATE");
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                        testResultCreate.Success = true;
                    }
                    catch (OdbcException ex)
                    {
                        testResultCreate.Success = false;
                        testResultCreate.Message = ex.Message;
                    }
                    lstResults.Add(testResultCreate);
                }

                using (OdbcCommand sqlCommand = myOdbcConn.CreateCommand())
                {
                    // This runs before ALTER adds varchar255; if it ran afterwards, this two-value
                    // VALUES list would not match the three-column table. Success only means the
                    // statement ran; the row count is not checked.
                    sqlCommand.CommandText = @"INSERT INTO test VALUES (1, 'testValue')";
                    DatabaseTestResult testResultInsert = new DatabaseTestResult("INSERT");
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                        testResultInsert.Success = true;
                    }
                    catch (OdbcException ex)
                    {
                        testResultInsert.Success = false;
                        testResultInsert.Message = ex.Message;
                    }
                    lstResults.Add(testResultInsert);
                }

                using (OdbcCommand sqlCommand = myOdbcConn.CreateCommand())
                {
                    // LOCK and UNLOCK share one command by swapping its text. If LOCK throws,
                    // UNLOCK is not attempted, and a failure in either one is reported under the
                    // single LOCK result.
                    sqlCommand.CommandText = @"LOCK TABLES test WRITE";
                    DatabaseTestResult testResultLock = new DatabaseTestResult("LOCK");
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                        sqlCommand.CommandText = @"UNLOCK TABLES";
                        sqlCommand.ExecuteNonQuery();
                        testResultLock.Success = true;
                    }
                    catch (OdbcException ex)
                    {
                        testResultLock.Success = false;
                        testResultLock.Message = ex.Message;
                    }
                    lstResults.Add(testResultLock);
                }

                using (OdbcCommand sqlCommand = myOdbcConn.CreateCommand())
                {
                    // Adds the varchar255 column that the UPDATE and SELECT steps below refer to.
                    sqlCommand.CommandText = @"ALTER TABLE test ADD varchar255 VARCHAR(255)";
                    DatabaseTestResult testResultAlter = new DatabaseTestResult("ALTER");
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                        testResultAlter.Success = true;
                    }
                    catch (OdbcException ex)
                    {
                        testResultAlter.Success = false;
                        testResultAlter.Message = ex.Message;
                    }
                    lstResults.Add(testResultAlter);
                }

                using (OdbcCommand sqlCommand = myOdbcConn.CreateCommand())
                {
                    sqlCommand.CommandText = @"UPDATE test SET varchar255 = 'testvalue2'";
                    DatabaseTestResult testResultUpdate = new DatabaseTestResult("UPDATE");
                    try
                    {
                        // Success requires at least one affected row, so this step depends on
                        // INSERT having stored a row. With an empty table the update affects 0
                        // rows and is reported as failed with an empty Message.
                        if (m_ExecuteNonQuery(sqlCommand) > 0)
                            testResultUpdate.Success = true;
                        else testResultUpdate.Success = false;
                    }
                    catch (OdbcException ex)
                    {
                        testResultUpdate.Success = false;
                        testResultUpdate.Message = ex.Message;
                    }
                    lstResults.Add(testResultUpdate);
                }

                using (OdbcCommand sqlCommand = myOdbcConn.CreateCommand())
                {
                    sqlCommand.CommandText = @"SELECT id, varchar15, varchar255 FROM test";
                    DatabaseTestResult testResultSelect = new DatabaseTestResult("SELECT");
                    try
                    {
                        // Only the execution of the query is tested; the returned reader is never
                        // read, so no row contents are checked.
                        sqlCommand.ExecuteReader();
                        testResultSelect.Success = true;
                    }
                    catch (OdbcException ex)
                    {
                        testResultSelect.Success = false;
                        testResultSelect.Message = ex.Message;
                    }
                    lstResults.Add(testResultSelect);
                }

                using (OdbcCommand sqlCommand = myOdbcConn.CreateCommand())
                {
                    sqlCommand.CommandText = @"DELETE FROM test";
                    DatabaseTestResult testResultDelete = new DatabaseTestResult("DELETE");

                    try
                    {
                        // As with UPDATE, success needs affected rows. After a successful INSERT
                        // this deletes the single row, and 1 > 0 is reported as passed.
                        if (m_ExecuteNonQuery(sqlCommand) > 0)
                            testResultDelete.Success = true;
                        else testResultDelete.Success = false;
                    }
                    catch (OdbcException ex)
                    {
                        testResultDelete.Success = false;
                        testResultDelete.Message = ex.Message;
                    }
                    lstResults.Add(testResultDelete);
                }

                using (OdbcCommand sqlCommand = myOdbcConn.CreateCommand())
                {
                    // This runs whatever the earlier results were, so it removes any table named
                    // test in the database, including one that already existed and made CREATE
                    // fail.
                    sqlCommand.CommandText = @"DROP TABLE test";
                    DatabaseTestResult testResultDrop = new DatabaseTestResult("DROP");
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                        testResultDrop.Success = true;
                    }
                    catch (OdbcException ex)
                    {
                        testResultDrop.Success = false;
                        testResultDrop.Message = ex.Message;
                    }
                    lstResults.Add(testResultDrop);
                }
            }

            return lstResults;
        }

        /// <summary>
        /// SQL Server test run through the generic IDbCommand interface. It catches DbException,
        /// the common base of SqlException and OdbcException. A failed open returns one OPEN
        /// result; otherwise the list holds seven results: CREATE, INSERT, ALTER, UPDATE, SELECT,
        /// DELETE, DROP. There is no LOCK step, and a successful OPEN is not listed.
        /// </summary>
        private static IList<DatabaseTestResult> m_TestDatabaseFunctionsMSSQL(IDbConnection conn)
        {
            IList<DatabaseTestResult> lstResults = new List<DatabaseTestResult>();


            using (conn)
            {
                DatabaseTestResult testResult = new DatabaseTestResult("OPEN");
                try
                {
                    conn.Open();
                    testResult.Success = true;
                }
                catch (DbException ex)
                {
                    testResult.Success = false;
                    testResult.Message = ex.Message;
                    lstResults.Add(testResult);
                    return lstResults;
                }

                using (IDbCommand sqlCommand = conn.CreateCommand())
                {
                    // id is an IDENTITY column, so SQL Server generates its values and INSERT
                    // statements cannot supply them without extra settings.
                    sqlCommand.CommandText = @"CREATE TABLE [test] ([id] INTEGER NOT NULL IDENTITY, [varchar15] VARCHAR(15) NOT NULL, PRIMARY KEY ([id]));";
                    DatabaseTestResult testResultCreate = new DatabaseTestResult("CREATE");
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                        testResultCreate.Success = true;
                    }
                    catch (DbException ex)
                    {
                        testResultCreate.Success = false;
                        testResultCreate.Message = ex.Message;
                    }
                    lstResults.Add(testResultCreate);
                }

                using (IDbCommand sqlCommand = conn.CreateCommand())
                {
                    // Because id is generated, a VALUES list without column names covers only the
                    // remaining column, so the single value fills varchar15. As in the MySQL run,
                    // this must come before ALTER adds a third column.
                    sqlCommand.CommandText = @"INSERT INTO test VALUES ('testValue')";
                    DatabaseTestResult testResultInsert = new DatabaseTestResult("INSERT");
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                        testResultInsert.Success = true;
                    }
                    catch (DbException ex)
                    {
                        testResultInsert.Success = false;
                        testResultInsert.Message = ex.Message;
                    }
                    lstResults.Add(testResultInsert);
                }

                using (IDbCommand sqlCommand = conn.CreateCommand())
                {
                    sqlCommand.CommandText = @"ALTER TABLE test ADD varchar255 VARCHAR(255)";
                    DatabaseTestResult testResultAlter = new DatabaseTestResult("ALTER");
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                        testResultAlter.Success = true;
                    }
                    catch (DbException ex)
                    {
                        testResultAlter.Success = false;
                        testResultAlter.Message = ex.Message;
                    }
                    lstResults.Add(testResultAlter);
                }

                using (IDbCommand sqlCommand = conn.CreateCommand())
                {
                    sqlCommand.CommandText = @"UPDATE test SET varchar255 = 'testvalue2'";
                    DatabaseTestResult testResultUpdate = new DatabaseTestResult("UPDATE");
                    try
                    {
                        // Passes only if at least one row changed, which depends on the INSERT
                        // step having stored a row.
                        if (m_ExecuteNonQuery(sqlCommand) > 0)
                            testResultUpdate.Success = true;
                        else testResultUpdate.Success = false;
                    }
                    catch (DbException ex)
                    {
                        testResultUpdate.Success = false;
                        testResultUpdate.Message = ex.Message;
                    }
                    lstResults.Add(testResultUpdate);
                }

                using (IDbCommand sqlCommand = conn.CreateCommand())
                {
                    sqlCommand.CommandText = @"SELECT id, varchar15, varchar255 FROM test";
                    DatabaseTestResult testResultSelect = new DatabaseTestResult("SELECT");
                    try
                    {
                        // The query runs through ExecuteNonQuery, so no rows reach the code;
                        // success only means the statement executed without error.
                        sqlCommand.ExecuteNonQuery();
                        testResultSelect.Success = true;
                    }
                    catch (DbException ex)
                    {
                        testResultSelect.Success = false;
                        testResultSelect.Message = ex.Message;
                    }
                    lstResults.Add(testResultSelect);
                }

                using (IDbCommand sqlCommand = conn.CreateCommand())
                {
                    sqlCommand.CommandText = @"DELETE FROM test";
                    DatabaseTestResult testResultDelete = new DatabaseTestResult("DELETE");
                    try
                    {
                        // After a successful INSERT, one row is deleted and the step passes; an
                        // empty table gives 0 affected rows and a failed result with no message.
                        if (m_ExecuteNonQuery(sqlCommand) > 0)
                            testResultDelete.Success = true;
                        else testResultDelete.Success = false;
                    }
                    catch (DbException ex)
                    {
                        testResultDelete.Success = false;
                        testResultDelete.Message = ex.Message;
                    }
                    lstResults.Add(testResultDelete);
                }

                using (IDbCommand sqlCommand = conn.CreateCommand())
                {
                    // Removes the scratch table whatever the earlier steps reported, so a later
                    // run can create it again.
                    sqlCommand.CommandText = @"DROP TABLE test";
                    DatabaseTestResult testResultDrop = new DatabaseTestResult("DROP");
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                        testResultDrop.Success = true;
                    }
                    catch (DbException ex)
                    {
                        testResultDrop.Success = false;
                        testResultDrop.Message = ex.Message;
                    }
                    lstResults.Add(testResultDrop);
                }
            }

            return lstResults;
        }


        /// <summary>
        /// Lazy iterator: nothing runs until the caller enumerates it, and each command executes
        /// when its result is requested. Each pair holds a test name as Key and SQL text as Value,
        /// and duplicate names are allowed. The connection must already be open and is neither
        /// opened nor disposed here. Because success needs at least one affected row, any statement
        /// that changes no rows is reported as failed with an empty Message.
        /// </summary>
        private static IEnumerable<DatabaseTestResult> m_TestDatabaseFunctionsGeneric(IDbConnection conn, IEnumerable<KeyValuePair<string, string>> commands)
        {
            foreach (KeyValuePair<string, string> testCommand in commands)
            {
                using (IDbCommand sqlCommand = conn.CreateCommand())
                {
                    sqlCommand.CommandText = testCommand.Value;
                    DatabaseTestResult testResult = new DatabaseTestResult(testCommand.Key);
                    try
                    {
                        if (m_ExecuteNonQuery(sqlCommand) > 0)
                            testResult.Success = true;
                        else testResult.Success = false;
                    }
                    catch (DbException ex)
                    {
                        testResult.Success = false;
                        testResult.Message = ex.Message;
                    }

                    // The yield sits inside the using block, so each command is disposed only when
                    // the caller moves to the next item or stops enumerating.
                    yield return testResult;
                }
            }
        }
    }
} 
