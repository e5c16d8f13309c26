#region Using Directives

using Privitix.IO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;

using Privitix;
using Privitix.Functional;

using Privitix.Diagnostics;


using OdbcDsnInfo = Privitix.Diagnostics.DatabaseInfo.OdbcDsnInfo;
using OdbcDriverInfo = Privitix.Diagnostics.DatabaseInfo.OdbcDriverInfo;
using MsSqlVersionInfo = Privitix.Diagnostics.DatabaseInfo.MsSqlVersionInfo;
using IISVersionInfo = Privitix.Diagnostics.IISInfo.IISVersionInfo;


#endregion

namespace WelmeRel.ServerInstall
{
    public static class DatabaseSetupStep
    {
        private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The empty string and null are listed so that blank names are rejected too. The
        /// comparison ignores case, so "MySQL" and "SYS" are also refused.
        /// </summary>
        private static string[] m_arrForbiddenMySQLDbNames = { "mysql", "information_schema", "performance_schema", "sys", "test", "", null};

        /// <summary>
        /// Check if database name is an already existing system name that should NOT be used!
        /// </summary>
        /// <param name="strDbName"></param>
        /// <returns></returns>
        public static bool ValidateMySQLDatabaseName (String strDbName)
        {
            foreach (String strNoNo in m_arrForbiddenMySQLDbNames)
            {
                // String.Compare treats two nulls as equal and null against any text as unequal,
                // so only a null input matches the null entry.
                if (String.Compare(strNoNo, strDbName, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the connection string with the password masked, for logging.
        /// </summary>
        private static string GetLoggableConnectionString(OdbcConnectionStringBuilder objBuilder)
        {
            // A copy is masked, so that the builder used for the real connection keeps its
            // password.
            OdbcConnectionStringBuilder objLogBuilder = new OdbcConnectionStringBuilder(objBuilder.ConnectionString);
            if (objLogBuilder.ContainsKey("Password"))
                objLogBuilder["Password"] = "***";
            return objLogBuilder.ConnectionString;
        }

        /// <summary>
        /// Quotes a name as an MS SQL identifier.
        /// </summary>
        private static string QuoteMSSQLIdentifier(String strName)
        {
            // Closing brackets are doubled, so that a name cannot end the identifier early. Null
            // becomes [].
            return "[" + (strName ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Escapes a value for use inside an MS SQL string literal.
        /// </summary>
        private static string EscapeMSSQLLiteral(String strValue)
        {
            // A null value becomes an empty literal.
            return (strValue ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Get list of Database names available on specified MySQL server (using parameters provided)
        /// </summary>
        /// <param name="strUser"></param>
        /// <param name="strPassword"></param>
        /// <param name="strHostname"></param>
        /// <param name="iPort"></param>
        /// <param name="strDriver"></param>
        /// <param name="iAuthentication"></param>
        /// <returns>List of alphabetically sorted database names on specified server.
        /// Possibly empty list if nothing found.
        /// Null if Exception occured, i.e. if trouble connecting to the server.</returns>
        public static IList<String> GetMySQLDatabases(String strUser, String strPassword, String strHostname, int iPort, String strDriver, int iAuthentication)
        {
            m_logger.Trace("Enter strUser = {0}, strPassword = {1}, strHostname = {2}, iPort = {3}, strDriver = {4}, iAuthentication = {5}",
                strUser, "***", strHostname, iPort, strDriver, iAuthentication);

            OdbcConnectionStringBuilder objOdbcConnectionStringBuilder = new OdbcConnectionStringBuilder();
            objOdbcConnectionStringBuilder.Add("Driver", strDriver);
            objOdbcConnectionStringBuilder.Add("Server", strHostname);
            // A port of zero or less falls back to 3306.
            objOdbcConnectionStringBuilder.Add("Port", (iPort>0)? iPort.ToString() : "3306");
            objOdbcConnectionStringBuilder.Add("User", strUser);
            objOdbcConnectionStringBuilder.Add("Password", strPassword);

            m_logger.Trace("ConnectionString = {0}", GetLoggableConnectionString(objOdbcConnectionStringBuilder));

            List<String> listDatabaseNames = new List<string>();
            try
            {
                using(OdbcConnection myConn =
                    new OdbcConnection(objOdbcConnectionStringBuilder.ConnectionString))
                {
                    // The timeout must be set before Open for it to apply to the connect attempt.
                    myConn.ConnectionTimeout = 3; // Set timeout to 3 secs. Can otherwise be as high as defaults to 15 secs.
                    myConn.Open();
                    m_logger.Trace("Connection opened");
                    using (OdbcCommand myCmd = myConn.CreateCommand())
                    {
                        myCmd.CommandText = "SHOW DATABASES";
                        m_logger.Trace("Executing QUERY = {0}", myCmd.CommandText);

                        OdbcDataReader myReader = myCmd.ExecuteReader();
                        m_logger.Trace("Found database:");
                        while (myReader.Read())
                        {
                            m_logger.Trace(myReader[0].ToString());

                            string strDatabaseName = myReader[0].ToString();
                            if (ValidateMySQLDatabaseName(strDatabaseName))
                            {
                                listDatabaseNames.Add(strDatabaseName);
                            }
                        }
                    }
                    m_logger.Trace("Closing Connection");
                }
            }
            catch (Exception ex)
            {
                m_logger.InfoException("Connecting to MySQL server failed", ex);
                // Null is kept distinct from an empty list, so that callers can tell "server
                // unreachable" from "no user databases".
                return null; // Return null because Exception indicates failed connection
            }

            // Sorting uses the current culture's string order.
            listDatabaseNames.Sort();
            m_logger.Trace("Exit. Found {0} Databases", listDatabaseNames.Count);

            return listDatabaseNames;
        }

        /// <summary>
        /// This list works like the MySQL list: it is case-insensitive, and blank or null names are
        /// refused.
        /// </summary>
        private static string[] m_arrForbiddenMSSQLDbNames = 
        {
            "master", "model", "msdb", "Northwind", "pubs", "tempdb",                          
            "", null
        };

        /// <summary>
        /// Check if database name is an already existing system name that should NOT be used!
        /// </summary>
        /// <param name="strDbName"></param>
        /// <returns></returns>
        public static bool ValidateMSSQLDatabaseName(String strDbName)
        {
            foreach (String strNoNo in m_arrForbiddenMSSQLDbNames)
            {
                if (String.Compare(strNoNo, strDbName, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Get list of Database names available on specified MS SQL server (using parameters provided)
        /// </summary>
        /// <param name="strUser"></param>
        /// <param name="strPassword"></param>
        /// <param name="strHostname"></param>
        /// <param name="iPort"></param>
        /// <param name="strDriver"></param>
        /// <param name="iAuthentication"></param>
        /// <returns>List of alphabetically sorted database names on specified server.
        /// Possibly empty list if nothing found.
        /// Null if Exception occured, i.e. if trouble connecting to the server.</returns>
        public static IList<String> GetMSSQLDatabases(String strUser, String strPassword, String strHostname, int iPort, String strDriver, int iAuthentication)
        {
            m_logger.Trace("Enter strUser = {0}, strPassword = {1}, strHostname = {2}, iPort = {3}, strDriver = {4}, iAuthentication = {5}",
                strUser, "***", strHostname, iPort, strDriver, iAuthentication);

            List<String> listDatabaseNames = new List<string>();
            try
            {
                using (IDbConnection myConn =
                    DatabaseDiagnostics.CreateDBConnection(null, 
                                   strUser, strPassword, strHostname, 
                                    iPort,
                                    strDriver, iAuthentication))
                {
                    myConn.Open();
                    m_logger.Trace("Connection opened");

                    using (IDbCommand myCmd = myConn.CreateCommand())
                    {
                        // System databases appear in this result and are removed by the name
                        // filter below.
                        myCmd.CommandText = "SELECT [name] FROM master.dbo.sysdatabases";
                        m_logger.Trace("Executing QUERY = {0}", myCmd.CommandText);

                        IDataReader myReader = myCmd.ExecuteReader();
                        m_logger.Trace("Found database:");
                        while (myReader.Read())
                        {
                            m_logger.Trace(myReader[0].ToString());

                            string strDatabaseName = myReader[0].ToString();
                            if (ValidateMSSQLDatabaseName(strDatabaseName))
                            {
                                listDatabaseNames.Add(strDatabaseName);
                            }                            
                        }
                    }
                    m_logger.Trace("Closing Connection");
                }
            }
            catch (Exception ex)
            {
                m_logger.InfoException("Could not connect to sql server", ex);
                // As with MySQL, null signals a connection or query failure, not an empty server.
                return null;
            }
            listDatabaseNames.Sort();

            m_logger.Trace("Exit. Found {0} Databases", listDatabaseNames.Count);

            return listDatabaseNames;
        }


        /// <summary>
        /// Creates new database with name and [authentication] settings specified
        /// </summary>
        /// <param name="strDatabaseName"></param>
        /// <param name="strUser"></param>
        /// <param name="strPassword"></param>
        /// <param name="strHostname"></param>
        /// <param name="iPort"></param>
        /// <param name="strDriver"></param>
        /// <param name="iAuthentication"></param>
        /// <returns>True if server was reachable and database was created, else false.</returns>
        public static bool CreateMSSQLDatabase(String strDatabaseName, String strUser, String strPassword, String strHostname, int iPort, String strDriver, int iAuthentication)
        {
            m_logger.Trace("Enter strDatabaseName = {0}, strUser = {1}, strPassword = {2}, strHostname = {3}, iPort = {4}, strDriver = {5}, iAuthentication = {6}",
                strDatabaseName, strUser, "***", strHostname, iPort, strDriver, iAuthentication);

            try
            {
                using (IDbConnection myConn =
                    DatabaseDiagnostics.CreateDBConnection(null, 
                                   strUser, strPassword, strHostname, 
                                   iPort,
                                   strDriver, iAuthentication))
                {
                    // A failure to open the connection returns false. Any failure after the
                    // connection is open is rethrown by the outer catch instead.
                    try 
                    {
                        m_logger.Trace("Try open SQL Server Connection...");
                        myConn.Open();
                        m_logger.Trace("Connection opened");
                    }
                    catch (Exception ex) 
                    {
                        m_logger.ErrorException("Failed to open MSSQL connection", ex);
                        return false;
                    }
                    
                    using (IDbCommand myCmd = myConn.CreateCommand())
                    {
                        // DB_ID takes a string literal, so quotes are doubled there, while CREATE
                        // DATABASE takes an identifier, so it is bracket-quoted. For the name
                        // a]b'c this gives DB_ID('a]b''c') and [a]]b'c]. The IF guard means an
                        // existing database is not an error, and the method still reports success.
                        myCmd.CommandText = String.Format("IF DB_ID('{0}') IS NULL CREATE DATABASE {1}", EscapeMSSQLLiteral(strDatabaseName), QuoteMSSQLIdentifier(strDatabaseName));
                        m_logger.Trace("Try execute QUERY = {0}", myCmd.CommandText);
                        int i = myCmd.ExecuteNonQuery();
                        m_logger.Trace("QUERY executed OK");
                    }

                    // The grant steps run only when iAuthentication is 1. Any other value creates
                    // the database and grants no account access.
                    if(iAuthentication == 1)
                    {
                        // Only if used DB authentication

                        // Grant login ASPNET(on machine) access to SQL Server 2005 DB if needed
                        String strDBUserNameToGrantIntegratedSecurityAccessTo = "NT AUTHORITY\\NETWORK SERVICE";

                        IISVersionInfo? iisVersionInfo = Privitix.Diagnostics.IISInfo.GetIISVersion();
                        if (iisVersionInfo != null)
                        {
                            m_logger.Info("IIS Version = {0}.{1}", iisVersionInfo.Value.Major, iisVersionInfo.Value.Minor);
                            // Only IIS 5.x with a minor version of at least 1 switches to the
                            // local ASPNET account, for example 5.1. Version 5.0, 6.0 and later,
                            // and an unknown version (null) all keep NETWORK SERVICE.
                            if (iisVersionInfo.Value.Major == 5 && !(iisVersionInfo.Value.Minor < 1))
                            {
                                // IIS Version 5.1 and later 5.x use ASPNET account for access

                                strDBUserNameToGrantIntegratedSecurityAccessTo = Environment.MachineName + "\\ASPNET";
                            }
                        }

                        m_logger.Info("Granting user '{0}' access to DB (should be same as IIS)", strDBUserNameToGrantIntegratedSecurityAccessTo);
                        if (!GrantMSSQLDatabaseIntegratedSecurityAccess(myConn, strDatabaseName, strDBUserNameToGrantIntegratedSecurityAccessTo))
                            return false;

                    }                    
                }

                 return true;
            }
            catch (System.Exception ex)
            {
                m_logger.ErrorException("Error creating MSSQL database:", ex);
                throw;
            }          
        }


        public static bool GrantMSSQLDatabaseIntegratedSecurityAccess(IDbConnection conn, String strDatabaseName, String strDBUserName)
        {
            // Each of the four steps has its own try block, so a failing step is logged and the
            // next one still runs. The method returns true even when every step failed, and the
            // errors show only in the log.
            try
            {
                using (IDbCommand myCmd = conn.CreateCommand())
                {
                    // The USE prefix runs the statement inside the target database on the shared
                    // connection. That database stays selected on the connection after this call.
                    myCmd.CommandText = String.Format("USE {0} EXEC sp_grantlogin '{1}';", QuoteMSSQLIdentifier(strDatabaseName), EscapeMSSQLLiteral(strDBUserName));
                    m_logger.Info("Executing SQL = {0}", myCmd.CommandText);
                    myCmd.ExecuteNonQuery();
                    m_logger.Trace("QUERY executed OK");
                }
            }
            catch (Exception ex)
            {
                // Ignore error
                m_logger.ErrorException(ex.GetType().FullName, ex);
                m_logger.Error("Error while granting login privileges (sp_grantlogin) to '{0}'. {1}", strDBUserName, ex.Message);
            }

            try
            {
                using (IDbCommand myCmd = conn.CreateCommand())
                {
                    myCmd.CommandText = String.Format("USE {0} EXEC sp_grantdbaccess '{1}';", QuoteMSSQLIdentifier(strDatabaseName), EscapeMSSQLLiteral(strDBUserName));
                    m_logger.Info("Executing SQL = {0}", myCmd.CommandText);
                    myCmd.ExecuteNonQuery();
                    m_logger.Trace("QUERY executed OK");
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException(ex.GetType().FullName, ex);
                m_logger.Error("Error while granting database access privileges (sp_grantdbaccess) to '{0}'. {1}", strDBUserName, ex.Message);
            }

            try
            {
                using (IDbCommand myCmd = conn.CreateCommand())
                {
                    myCmd.CommandText = String.Format("USE {0} EXEC sp_addrolemember db_owner,'{1}';", QuoteMSSQLIdentifier(strDatabaseName), EscapeMSSQLLiteral(strDBUserName));
                    m_logger.Info("Executing SQL = {0}", myCmd.CommandText);
                    myCmd.ExecuteNonQuery();
                    m_logger.Trace("QUERY executed OK");
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException(ex.GetType().FullName, ex);
                m_logger.Error("Error while adding user to dbo (sp_addrolemember) '{0}'. {1}", strDBUserName, ex.Message);
            }

            try
            {
                using (IDbCommand myCmd = conn.CreateCommand())
                {
                    // There is no USE here, so ALTER USER depends on the database selected by the
                    // earlier batches on this connection. If all three of those batches failed
                    // before their USE ran, it acts on whatever database the connection was
                    // already in.
                    myCmd.CommandText = String.Format("ALTER USER {0} WITH DEFAULT_SCHEMA=[dbo];", QuoteMSSQLIdentifier(strDBUserName));
                    m_logger.Info("Add user to dbo schema");
                    myCmd.ExecuteNonQuery();
                    m_logger.Trace("QUERY executed OK");
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException(ex.GetType().FullName, ex);
                m_logger.Error("Error while adding setting default schema (DEFAULT_SCHEMA=[dbo]) '{0}'. {1}", strDBUserName, ex.Message);
            }

            m_logger.Info("Role setup for integrated SQL Server security OK");

            return true;
        }

        /// <summary>
        /// Creates new database with name and [authentication] settings specified
        /// </summary>
        /// <param name="strDatabaseName"></param>
        /// <param name="strUser"></param>
        /// <param name="strPassword"></param>
        /// <param name="strHostname"></param>
        /// <param name="iPort"></param>
        /// <param name="strDriver"></param>
        /// <param name="iAuthentication"></param>
        /// <returns>True if server was reachable and database was created, else false. Will throw exceptions instead of returning false if encounters error.</returns>
        public static bool CreateMySQLDatabase(String strDatabaseName, String strUser, String strPassword, String strHostname, int iPort, String strDriver, int iAuthentication)
        {
            m_logger.Trace("Enter strDatabaseName = {0}, strUser = {1}, strPassword = {2}, strHostname = {3}, iPort = {4}, strDriver = {5}, iAuthentication = {6}",
                strDatabaseName, strUser, "***", strHostname, iPort, strDriver, iAuthentication);

            try
            {
                OdbcConnectionStringBuilder objOdbcConnectionStringBuilder = new OdbcConnectionStringBuilder();
                objOdbcConnectionStringBuilder.Add("Driver", strDriver);
                objOdbcConnectionStringBuilder.Add("Server", strHostname);
                objOdbcConnectionStringBuilder.Add("Port", (iPort > 0) ? iPort.ToString() : "3306");
                objOdbcConnectionStringBuilder.Add("User", strUser);
                objOdbcConnectionStringBuilder.Add("Password", strPassword);

                m_logger.Trace("ConnectionString = {0}", GetLoggableConnectionString(objOdbcConnectionStringBuilder));

                using (OdbcConnection myConn =
                    new OdbcConnection(objOdbcConnectionStringBuilder.ConnectionString))
                {
                    m_logger.Trace("Try open ODBC Connection...");
                    myConn.ConnectionTimeout = 3; // Set timeout to 3 secs. Can otherwise be as high as defaults to 15 secs.
                    myConn.Open();
                    m_logger.Trace("Connection opened");
                    using (OdbcCommand myCmd = myConn.CreateCommand())
                    {
                        // The name is trimmed and backticks are doubled, so ` my`db ` becomes
                        // `my``db`. IF NOT EXISTS means an existing database is kept and still
                        // counts as success. A null name throws here, and the catch below logs and
                        // rethrows it.
                        myCmd.CommandText = String.Format("CREATE DATABASE IF NOT EXISTS `{0}`", strDatabaseName.Trim().Replace("`", "``"));
                        m_logger.Trace("Try execute QUERY = {0}", myCmd.CommandText);
                        myCmd.ExecuteNonQuery();
                        m_logger.Trace("QUERY executed OK");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Error creating MySQL database:", ex);
                throw;
            }
        }

        public static bool CreateDatabase(String strDatabaseName, String strUser, String strPassword, String strHostname, int iPort, String strDriver, int iAuthentication)
        {
            // The driver name is compared case-sensitively, so "mysql ODBC" falls through to the
            // error branch. A null driver throws. Names like "SQL Server Native Client 11.0" match
            // the "SQL" branch.
            if (strDriver.StartsWith("MySQL"))
            {
                return CreateMySQLDatabase(strDatabaseName, strUser, strPassword, strHostname, iPort, strDriver, iAuthentication);
            }
            else if (strDriver.StartsWith("SQL"))
            {
                return CreateMSSQLDatabase(strDatabaseName, strUser, strPassword, strHostname, iPort, strDriver, iAuthentication);
            }
            else
            {
                m_logger.Error("Can't create database. Unknown database type (driver) '{0}'", strDriver);
                return false;
            }
        }

        /// <summary>
        /// Lists all System DSNs
        /// </summary>
        /// <returns>Possibly empty List of DSNs</returns>
        public static IList<OdbcDsnInfo> GetSystemDSNs(bool bUseWow64)
        {
            // Passing true lists the DSNs seen through the WOW64 view.
            return DatabaseInfo.GetOdbcDsnInfo(bUseWow64);
        }

        /// <summary>
        /// Lists all System DSNs
        /// </summary>
        /// <returns>Possibly empty List of DSNs</returns>
        public static IList<OdbcDsnInfo> GetSystemDSNs()
        {
            return GetSystemDSNs(false);
        }

        /// <summary>
        /// Lists all ODBC drivers compatible with our server
        /// </summary>
        /// <returns>Possibly empty List of May be empty List of Driver Info</returns>
        public static IList<OdbcDriverInfo> GetCompatibleOdbcDrivers(bool bUseWow64)
        {
            // The list is materialised, so callers get a list they can count and index, not a lazy
            // view.
            return new List<OdbcDriverInfo>(
                View.Filter(DatabaseInfo.GetOdbcDrivers(bUseWow64), delegate(OdbcDriverInfo driverInfo)
                {
                    if (driverInfo.Name.StartsWith("MySQL", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Check versions 5.1-5.3.4

                        try
                        {
                            // Only major.minor is compared. For example, 5.0 is discarded, while
                            // 5.1, 5.3 and 8.0 pass.
                            Version minMySqlVersion = new Version(5,1);
                            Version installedMySqlVersion = new Version(driverInfo.MajorVersion, driverInfo.MinorVersion);

                            // This check runs before the minimum-version check. It discards 5.3
                            // drivers whose trailing version part starts with "6.", and keeps
                            // other 5.3 builds.
                            if (driverInfo.MajorVersion == 5 && driverInfo.MinorVersion == 3 && driverInfo.TrailingVersion.StartsWith("6."))
                            {
                                m_logger.Error("Discarding MySQL ODBC driver specific version *5.3.6* since it's broken! => 5.3.4 works");
                                return false;
                            }
                            if (installedMySqlVersion >= minMySqlVersion)
                            {
                                // OK Version is good
                            }
                            else
                            {
                                m_logger.Info("Discarding MySQL ODBC driver with too old version number: {0}", installedMySqlVersion);
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            m_logger.WarnException("Malformed Version property for MySQL ODBC driver. Discarding", ex);
                            return false;
                        }

                        try
                        {
                            // Checks if it's ANSI driver, return false if it is.
                            if (driverInfo.DriverPath.EndsWith("a.dll", StringComparison.InvariantCultureIgnoreCase))
                            {
                                m_logger.Info("Discarding ANSI version of MySQL ODBC driver. Only UNICODE version can be used. {0}", driverInfo.DriverPath);
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            m_logger.WarnException("Malformed driver path property for MySQL ODBC driver. Discarding", ex);
                            return false;
                        }

                        
                        return true;
                    }
                    else if (driverInfo.Name.StartsWith("SQL Server", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Use all SQL Server drivers
                        return true;
                    }

                    // Drivers whose names start with neither "MySQL" nor "SQL Server" are never
                    // offered.
                    return false;
                })
                );
        }

        /// <summary>
        /// Lists all ODBC drivers compatible with our server
        /// </summary>
        /// <returns>Possibly empty List of May be empty List of Driver Info</returns>
        public static IList<OdbcDriverInfo> GetCompatibleOdbcDrivers()
        {
            return GetCompatibleOdbcDrivers(false);
        }

        /// <summary>
        /// Finds an installed MySql ODBC Driver
        /// </summary>
        /// <returns>if no installed driver is found return value is empty otherwise OdbcDrviverInfo is returned which are as close as possible to the driver we are aiming at. (or nothing if none found)</returns>
        public static OdbcDriverInfo? GetMySQLOdbcDriver(bool bUseWow64)
        {
            OdbcDriverInfo? driverInfo;

            driverInfo = null;
            // The starting value is below any real driver version, so the first MySQL driver
            // always replaces it.
            Version latestVersion = new Version(0,0,0);

            foreach (OdbcDriverInfo driver in GetCompatibleOdbcDrivers(bUseWow64))
            {
                if (driver.Name.StartsWith("MySQL", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!driverInfo.HasValue)
                    {
                        // fallback (return the latest we find)
                        driverInfo = driver;
                    }

                        Version driverVersion = new Version(driver.MajorVersion, driver.MinorVersion);

                        // Because the test is >=, the last listed driver among those with an equal
                        // major.minor wins. For example, with 5.1 then 5.3 then 5.3, the second
                        // 5.3 is returned.
                        if(driverVersion >= latestVersion)
                        {

                            driverInfo = driver;
                            latestVersion = driverVersion;
                        }
                }
            }

            return driverInfo;
        }

        /// <summary>
        /// Finds an installed MySql ODBC Driver
        /// </summary>
        /// <returns>if no installed driver is found return value is empty otherwise OdbcDrviverInfo is returned which are as close as possible to the driver we are aiming at. (or nothing if none found)</returns>
        public static OdbcDriverInfo? GetMySQLOdbcDriver()
        {
            return GetMySQLOdbcDriver(false);
        }
        /// <summary>
        /// Lists installed MS SQL ODBC drivers sorted by name (highest last).
        /// </summary>
        /// <returns>May return an empty list if no driver installed</returns>
        public static IList<OdbcDriverInfo> GetMSSQLOdbcDrivers(bool bUseWow64)
        {
            List<OdbcDriverInfo> listSqlODBCDrivers =
                new List<OdbcDriverInfo>(
                    View.Filter(GetCompatibleOdbcDrivers(bUseWow64), delegate(OdbcDriverInfo driver)
                    {
                        return driver.Name.StartsWith("SQL Server", StringComparison.InvariantCultureIgnoreCase);
                    }
                    ));

            listSqlODBCDrivers.Sort(delegate(OdbcDriverInfo a, OdbcDriverInfo b)
            {
                // The sort is a culture-sensitive name comparison, so "SQL Server" sorts before
                // "SQL Server Native Client 10.0", which sorts before "SQL Server Native Client
                // 11.0".
                return a.Name.CompareTo(b.Name);
            });

            return listSqlODBCDrivers;
        }

        /// <summary>
        /// Lists installed MS SQL ODBC drivers sorted by name (highest last).
        /// </summary>
        /// <returns>May return an empty list if no driver installed</returns>
        public static IList<OdbcDriverInfo> GetMSSQLOdbcDrivers()
        {
            return GetMSSQLOdbcDrivers(false);
        }

        /// <summary>
        /// Finds an installed MSSQL ODBC Driver
        /// </summary>
        /// <returns>if no installed driver is found return value is empty otherwise OdbcDrviverInfo is returned which are as close as possible to the driver we are aiming at. (or nothing if none found)</returns>
        public static OdbcDriverInfo? GetMSSQLOdbcDriver(bool bUseWow64)
        {
            IList<OdbcDriverInfo> listDrivers = GetMSSQLOdbcDrivers(bUseWow64);

            // First try to match native driver
            foreach (OdbcDriverInfo driverInfo in listDrivers) 
            {
                // If it's native driver use it
                if (driverInfo.Name.StartsWith("SQL Server Native Client", StringComparison.InvariantCultureIgnoreCase))
                {
                    return driverInfo;
                }
            }

            // With no Native Client, this returns the alphabetically first SQL Server driver, for
            // example plain "SQL Server".
            if (listDrivers.Count > 0)
                return listDrivers[0]; // Return first macting driver

            return null;
        }

        /// <summary>
        /// Finds an installed MSSQL ODBC Driver
        /// </summary>
        /// <returns>if no installed driver is found return value is empty otherwise OdbcDrviverInfo is returned which are as close as possible to the driver we are aiming at. (or nothing if none found)</returns>
        public static OdbcDriverInfo? GetMSSQLOdbcDriver()
        {
            return GetMSSQLOdbcDriver(false);
        }
        
        /// <summary>
        /// Lists (system) DSNs referring to one of MySQL drivers.
        /// </summary>
        /// <returns>Possibly empty list</returns>
        public static List<OdbcDsnInfo> GetMySQLDSNs(bool bUseWow64)
        {
            return new List<OdbcDsnInfo>(
                        View.Filter(GetSystemDSNs(bUseWow64), delegate(OdbcDsnInfo dsnInfo)
                        {
                            return dsnInfo.DriverName.StartsWith("MySQL", StringComparison.InvariantCultureIgnoreCase);
                        })
                    );
        }

        /// <summary>
        /// Lists (system) DSNs referring to one of MySQL drivers.
        /// </summary>
        /// <returns>Possibly empty list</returns>
        public static List<OdbcDsnInfo> GetMySQLDSNs()
        {
            return GetMySQLDSNs(false);
        }

        /// <summary>
        /// Lists (system) DSNs referring to one of MS SQL drivers.
        /// </summary>
        /// <returns>Possibly empty list</returns>
        public static IList<OdbcDsnInfo> GetMSSQLDSNs(bool bUseWow64)
        {
            return new List<OdbcDsnInfo>(
                        View.Filter(GetSystemDSNs(bUseWow64), delegate(OdbcDsnInfo dsnInfo)
                        {
                            return dsnInfo.DriverName.StartsWith("SQL Server", StringComparison.InvariantCultureIgnoreCase);
                        })
                    );
        }

        /// <summary>
        /// Lists (system) DSNs referring to one of MS SQL drivers.
        /// </summary>
        /// <returns>Possibly empty list</returns>
        public static IList<OdbcDsnInfo> GetMSSQLDSNs()
        {
            return GetMSSQLDSNs(false);
        }


        /// <summary>
        /// The scan runs through Sys.RunAsync, and its result arrives through onCompleted. If the
        /// instance query throws, GetMSSqlVersions is tried instead. An exception from that
        /// fallback is not caught here.
        /// </summary>
        public static System.ComponentModel.BackgroundWorker ScanMSSQLServers(
            Sys.CompletedEventHandler<IList<MsSqlVersionInfo>> onCompleted,
            Sys.ProgressChangedEventHandler onProgress)
        {
            return Sys.RunAsync<IList<MsSqlVersionInfo>>(delegate()
            {
                IList<MsSqlVersionInfo> listMSSqlInstances = null;
                try
                {
                    listMSSqlInstances =  DatabaseInfo.GetMSSqlInstances();
                }
                catch (Exception ex)
                {
                    m_logger.WarnException("Error getting MS SQL instances, trying fallback method", ex);

                    listMSSqlInstances = DatabaseInfo.GetMSSqlVersions();
                }

                return listMSSqlInstances;

            }, onCompleted, onProgress);
        }

    }

}
