/*
 * Reads, creates, deletes and mirrors ODBC driver and DSN entries under HKEY_LOCAL_MACHINE, and
 * detects installed SQL Server, MDAC and MySQL installations, logging each step through NLog. Each
 * registry method takes a flag that picks the registry view: false opens the 32-bit view and true
 * opens the 64-bit view, and the overloads without the flag pass false. DSN reading feeds
 * mirroring: MirrorDSNToWow64 reads DSNs from the 32-bit view and writes the matching one into
 * both views through the create path. Most methods catch exceptions, log them and return an empty
 * list, false or null; GetMSSqlInstances logs and rethrows, and GetMSSqlVersions catches only per
 * row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using Microsoft.Win32;
using NLog;

namespace Privitix.Diagnostics
{
    /// <summary>
    /// Collects detailed database information
    /// </summary>
    public static class DatabaseInfo
    {
        /// <summary>
        /// Two loggers are requested for this class; both get the same class-based logger name, so
        /// messages look alike whichever one a method uses.
        /// </summary>
        private static Logger m_logger = LogManager.GetCurrentClassLogger();
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /////////////////////////////////////////////
        // ODBC Drivers
        public struct OdbcDriverInfo
        {
            /// <summary>
            /// Value name as listed under ODBCINST.INI\ODBC Drivers; it also names the driver's own
            /// subkey.
            /// </summary>
            public string Name;
            /// <summary>
            /// -1 when the version string has fewer than two parts; 0 when a part is present but
            /// not numeric, because TryParse writes 0 on failure.
            /// </summary>
            public int MajorVersion;
            public int MinorVersion;
            /// <summary>
            /// Version parts after the first two, joined with "."; empty when there are none.
            /// </summary>
            public string TrailingVersion;
            /// <summary>
            /// True only when the driver's value under "ODBC Drivers" is exactly the string
            /// "Installed".
            /// </summary>
            public bool IsInstalled;
            /// <summary>
            /// Path from the driver's "Driver" value with environment variables expanded; it may be
            /// null.
            /// </summary>
            public string DriverPath;
            public string SetupPath;
            /// <summary>
            /// Parsed from "CPTimeout"; -1 when the value is absent and 0 when it is not numeric.
            /// </summary>
            public int Timeout;
        }

        #region GetOdbcDrivers(bool bUseWow64)
        /// <summary>
        /// Lists ODBC drivers from ODBCINST.INI in the chosen view: each name under "ODBC Drivers"
        /// is looked up in its own subkey, and only drivers that end up with a version string are
        /// returned. A failure on one driver is logged and that driver is skipped, while a failure
        /// opening the base key yields whatever was gathered, normally an empty list.
        /// </summary>
        public static IList<OdbcDriverInfo> GetOdbcDrivers(bool bUseWow64)
        {
            m_nlog.Trace("Extracting ODBC drivers");
            var drivers = new List<OdbcDriverInfo>();
            try
            {
                // true selects Registry64 and false selects Registry32; the parameterless overload
                // passes false.
                using (RegistryKey hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                                                (bUseWow64) ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    using (RegistryKey hkey = hk.OpenSubKey("SOFTWARE\\ODBC\\ODBCINST.INI\\" + "ODBC Drivers"))
                    {
                        if (hkey != null)
                        {
                            // Each value name here is a driver name; its data only says whether it
                            // is installed.
                            foreach (string name in hkey.GetValueNames())
                            {
                                try
                                {
                                    m_nlog.Trace("Inspecting ODBC driver: {0}", name);
                                    // The "" default covers a value that disappears between
                                    // listing and reading; a non-string value throws
                                    // InvalidCastException, which the per-driver catch turns into
                                    // a skip.
                                    bool bIsInstalled = (((string)hkey.GetValue(name, "")) == "Installed");

                                    // Per-driver settings live in a sibling subkey named after the
                                    // driver, opened from the base key rather than from hkey.
                                    using (RegistryKey hkeyDriver = hk.OpenSubKey("SOFTWARE\\ODBC\\ODBCINST.INI\\" + name))
                                    {
                                        if (hkeyDriver == null)
                                        {
                                            m_nlog.Warn("ODBC driver '{0}' doesn't have a valid registry key", name);
                                            // Inside the using, continue still disposes hkeyDriver
                                            // before the next driver.
                                            continue;
                                        }
                                        // The cast is null when "Driver" is absent, so expansion
                                        // is guarded.
                                        string driverPath = (string)hkeyDriver.GetValue("Driver");
                                        if (driverPath != null)
                                            driverPath = Environment.ExpandEnvironmentVariables(driverPath);
                                        m_nlog.Trace("'{0}' driver path: {1}", name, driverPath);
                                        var driverVersion = (string)hkeyDriver.GetValue("DriverODBCVer");
                                        // Registry versions are dot-separated, such as "03.51",
                                        // which splits to major 3, minor 51.
                                        var sepArr = new[] {"."};
                                        // Fallback runs only when there is no DriverODBCVer, a
                                        // driver path exists and the name starts with "MySQL"; the
                                        // version is then read from the DLL's file version
                                        // resource.
                                        if (driverVersion == null && driverPath != null && name.StartsWith("MySQL"))
                                        {
                                            // MySQL does not always provide driver version:
                                            // http://bugs.mysql.com/bug.php?id=23166
                                            m_nlog.Trace("Extracting MySQL ODBC version (special case)");
                                            // Product versions from the DLL are split on ", ", so
                                            // "5, 1, 6, 0" gives major 5, minor 1 and trailing
                                            // "6.0".
                                            sepArr = new[] { ", " };
                                            try
                                            {
                                                var fileInfo = FileVersionInfo.GetVersionInfo(driverPath);
                                                if (fileInfo.ProductVersion != null)
                                                {
                                                    driverVersion = fileInfo.ProductVersion;
                                                    m_nlog.Info("MySQL ODBC dll version string: {0}", driverVersion);
                                                }
                                                else
                                                {
                                                    m_nlog.Error("No ProductVersion string found in MySQL ODBC dll");
                                                }
                                            }
                                            catch (FileNotFoundException e)
                                            {
                                                m_nlog.WarnException("Exception thrown when accessing MySQL ODBC Driver dll", e);
                                                // A missing DLL skips this driver entirely rather
                                                // than adding it without a version.
                                                continue;
                                            }
                                        }
                                        // Drivers that still have no version string are not added
                                        // to the result.
                                        if (driverVersion != null)
                                        {
                                            int majorVersion = -1;
                                            int minorVersion = -1;
                                            string trailingVersion = "";
                                            var version = driverVersion.Split(sepArr,
                                                                              StringSplitOptions.None);
                                            // With a single part, such as "3", both numbers keep
                                            // their -1 defaults.
                                            if (version.Length >= 2)
                                            {
                                                Int32.TryParse(version[0], out majorVersion);
                                                Int32.TryParse(version[1], out minorVersion);
                                            }
                                            if (version.Length >= 3)
                                            {
                                                for (int i = 2; i < version.Length; i++)
                                                {
                                                    trailingVersion += version[i] + ".";
                                                }
                                                trailingVersion =
                                                    trailingVersion.Substring(0, trailingVersion.Length - 1);
                                            }
                                            var setupPath = (string)hkeyDriver.GetValue("Setup");
                                            var timeOutS = (string)hkeyDriver.GetValue("CPTimeout");
                                            // -1 marks an absent CPTimeout; a present but
                                            // non-numeric value becomes 0 through TryParse.
                                            var timeout = -1;
                                            if (timeOutS != null)
                                                Int32.TryParse(timeOutS, out timeout);
                                            var info = new OdbcDriverInfo
                                                           {
                                                               Name = name,
                                                               MajorVersion = majorVersion,
                                                               MinorVersion = minorVersion,
                                                               TrailingVersion = trailingVersion,
                                                               IsInstalled = bIsInstalled,
                                                               DriverPath = driverPath,
                                                               SetupPath = setupPath,
                                                               Timeout = timeout
                                                           };
                                            m_nlog.Info("ODBC driver info: {0}", info.Repr());
                                            drivers.Add(info);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Any other failure for one driver is logged and the loop
                                    // moves to the next driver name.
                                    m_nlog.ErrorException("Exception thrown during ODBC Driver detection", e);
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // A missing "ODBC Drivers" key returns an empty list rather than
                            // failing.
                            m_logger.Warn("ODBC registry directory not found. Probably 64/32-bit mismatch");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Failed to open ODBC Driver registry key", e);
            }
            m_nlog.Trace("Finished ODBC Driver detection. Found {0} drivers", drivers.Count);
            return drivers;
        }

        /// <summary>
        /// Reads the 32-bit view only.
        /// </summary>
        public static IList<OdbcDriverInfo> GetOdbcDrivers()
        {
            return GetOdbcDrivers(false);
        }
        #endregion

        #region GetMySqlOdbcDriverVersions()
        /// <summary>
        /// Runs the 32-bit driver scan and keeps the entries whose names begin with "MySQL", copied
        /// into a new list.
        /// </summary>
        public static IList<OdbcDriverInfo> GetMySqlOdbcDriverVersions()
        {
            return new List<OdbcDriverInfo>(
                GetOdbcDrivers().Filter(info => info.Name.StartsWith("MySQL")));
        }
        #endregion

        /////////////////////////////////////////////
        // ODBC DSN
        #region ODBC DSN

        public struct OdbcDsnInfo
        {
            /// <summary>
            /// Backing field for the Name property; both read and write the same string.
            /// </summary>
            public string _Name;
            public string Database;
            public string Server;
            /// <summary>
            /// Driver name as stored for the DSN under "ODBC Data Sources".
            /// </summary>
            public string DriverName;
            public string DriverPath;
            public string UserID;
            /// <summary>
            /// Read from the DSN's "Pwd" value and written back by the create path as given.
            /// </summary>
            public string Password;
            /// <summary>
            /// 3306 when the DSN has no Port value, 0 when it is not numeric; the create path
            /// writes it only when it is greater than zero.
            /// </summary>
            public int Port;
            /// <summary>
            /// True when the DSN's Trusted_Connection value equals "Yes" ignoring case; when set,
            /// the create path writes no Uid or Pwd.
            /// </summary>
            public bool TrustedConnection;

            public string Name
            {
                get { return _Name; }
                set { _Name = value; }
            }
        }

        #region GetOdbcDsnInfo(bool bUseWow64)
        /// <summary>
        /// Lists system DSNs from ODBC.INI in the chosen view. Each value name under "ODBC Data
        /// Sources" is a DSN whose data is the driver name; its settings come from the DSN's own
        /// subkey. A DSN is kept only if its subkey opens, its "Driver" file exists, and it has a
        /// Server value.
        /// </summary>
        public static List<OdbcDsnInfo> GetOdbcDsnInfo(bool bUseWow64)
        {
            m_nlog.Trace("Extracting ODBC DSN info");
            var dsnInfo = new List<OdbcDsnInfo>();
            try
            {
                using (RegistryKey hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                                                (bUseWow64) ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    using (RegistryKey hkey = hk.OpenSubKey("SOFTWARE\\ODBC\\ODBC.INI\\" + "ODBC Data Sources"))
                    {
                        if (hkey != null)
                        {
                            foreach (string name in hkey.GetValueNames())
                            {
                                try
                                {
                                    m_nlog.Trace("Inspecting ODBC DSN: {0}", name);
                                    // Guards the entry, although names from GetValueNames are
                                    // expected to be non-null.
                                    if (name == null) continue;

                                    var driver = (string) hkey.GetValue(name);
                                    using (RegistryKey hkeyDsnInfo = hk.OpenSubKey("SOFTWARE\\ODBC\\ODBC.INI\\" + name))
                                    {
                                        if (hkeyDsnInfo == null)
                                        {
                                            m_nlog.Error("Failed to open registry-key for ODBC DSN: '{0}'", name);
                                            continue;
                                        }
                                        var driverPath = (string) hkeyDsnInfo.GetValue("Driver");
                                        // File.Exists returns false for a null path, so a DSN
                                        // without a "Driver" value is also skipped here.
                                        if (!File.Exists(driverPath))
                                        {
                                            m_nlog.Error("Invalid ODBC Driver: '{0}' found at: '{1}'", driver, driverPath);
                                            continue;
                                        }
                                        var dbase = (string) hkeyDsnInfo.GetValue("Database");
                                        var server = (string) hkeyDsnInfo.GetValue("Server");
                                        var userId = (string) hkeyDsnInfo.GetValue("Uid");
                                        var password = (string) hkeyDsnInfo.GetValue("Pwd");
                                        // The -1 start value is always overwritten by TryParse
                                        // below.
                                        var port = -1;
                                        // When Port is absent this falls back to "3306". A Port
                                        // value that is not numeric gives 0.
                                        Int32.TryParse((string)hkeyDsnInfo.GetValue("Port", "3306"), out port);
                                        var trusted = (string)hkeyDsnInfo.GetValue("Trusted_Connection");
                                        // Database, Uid and Pwd may be null; a missing Server or
                                        // driver name drops the DSN.
                                        if (name != null && server != null && driver != null && driverPath != null)
                                        {
                                            var info = new OdbcDsnInfo
                                                           {
                                                               Name = name,
                                                               Database = dbase,
                                                               Server = server,
                                                               DriverName = driver,
                                                               DriverPath = driverPath,
                                                               Port = port,
                                                               UserID = userId,
                                                               Password = password,
                                                               TrustedConnection = (String.Compare(trusted, "Yes", StringComparison.InvariantCultureIgnoreCase) == 0)
                                                           };
                                            // OdbcDsnInfo is a struct, so this is a copy; clearing
                                            // its Password keeps the password out of the trace log
                                            // while the stored info keeps it.
                                            var logInfo = info;
                                            logInfo.Password = null;
                                            m_nlog.Trace("ODBC DSN info: {0}", logInfo.Repr());
                                            dsnInfo.Add(info);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    m_nlog.ErrorException("Exception thrown during ODBC DSN detection", e);
                                    // A failure on one DSN skips only that DSN.
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // When "ODBC Data Sources" is missing the result is an empty list.
                            m_logger.Info("ODBC registry key not found");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Failed to open ODBC DSN registry key", e);
            }
            m_nlog.Trace("Finished ODBC DSN detection. Found {0} DSNs", dsnInfo.Count);
            return dsnInfo;
        }

        /// <summary>
        /// Reads the 32-bit view only; MirrorDSNToWow64 relies on this overload.
        /// </summary>
        public static List<OdbcDsnInfo> GetOdbcDsnInfo()
        {
            return GetOdbcDsnInfo(false);
        }
        #endregion

        #region DSN Existence
        /// <summary>
        /// A DSN counts as present only when both its value under "ODBC Data Sources" and its own
        /// subkey exist in the chosen view. Any exception is logged at info level and reported as
        /// absent.
        /// </summary>
        private static bool _OdbcDsnNameExists(string dsnName, bool bUseWow64)
        {
            try
            {
                using (RegistryKey hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                                                (bUseWow64) ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    using (RegistryKey hkeyDsn = hk.OpenSubKey("SOFTWARE\\ODBC\\ODBC.INI\\" + "ODBC Data Sources"))
                    {
                        // Both keys are opened before the check so both usings dispose them, even
                        // if the first is null.
                        using (RegistryKey hkeyOurDsn = hk.OpenSubKey("SOFTWARE\\ODBC\\ODBC.INI\\" + dsnName))
                        {
                            return (hkeyDsn != null && hkeyDsn.GetValue(dsnName) != null && hkeyOurDsn != null);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.InfoException("Error detecting if DSN name existed:", e);
            }
            // Unable to detect, assume it does not exist
            return false;
        }

        /// <summary>
        /// OdbcDsnNameExists also checks the 32-bit registry if bUseWOW64 == true
        /// If _OdbcDsnNameExists fails, false is returned.
        /// </summary>
        public static bool OdbcDsnNameExists(string dsnName, bool bUseWow64)
        {
			// Checks the 32-bit view first; if the DSN is missing there the result is false
			// without looking further, and with bUseWow64 the 64-bit view must also have it.
			if (!_OdbcDsnNameExists(dsnName, false))
				return false;
			if (!bUseWow64)
				return true;
			return _OdbcDsnNameExists(dsnName, true);
        }

        /// <summary>
        /// Only OdbcDsnNameExists(dsnName,false) gets checked here
        /// </summary>
        public static bool OdbcDsnNameExists(string dsnName)
        {
            // Checks the 32-bit view only.
            return _OdbcDsnNameExists(dsnName, false);
        }

        #endregion

        #region Deleting ODBC DSN
        /// <summary>
        /// Removes the DSN's value from "ODBC Data Sources" and then its whole subkey in the chosen
        /// view. DeleteValue is told to throw when the value is missing, so a DSN without that
        /// value makes this return false before its subkey is touched. A missing "ODBC Data
        /// Sources" key also lands in the catch through the null reference.
        /// </summary>
        private static bool _DeleteOdbcDsn(string dsnName, bool bUseWow64)
        {
            try
            {
                using (RegistryKey hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                                                (bUseWow64) ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    // Opened writable because DeleteValue needs write access on this key.
                    using (RegistryKey hkeyDsn =
                        hk.OpenSubKey("SOFTWARE\\ODBC\\ODBC.INI\\" + "ODBC Data Sources", true))
                    {
                        using (RegistryKey hkeyOurDsn = hk.OpenSubKey("SOFTWARE\\ODBC\\ODBC.INI\\" + dsnName, true))
                        {
                            hkeyDsn.DeleteValue(dsnName, true);
                            // Deletes the subkey tree through the base key; hkeyOurDsn is opened
                            // but not used for the deletion.
                            hk.DeleteSubKeyTree("SOFTWARE\\ODBC\\ODBC.INI\\" + dsnName);
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                m_nlog.InfoException("Exception thrown when deleting ODBC DSN", e);
            }
            return false;
        }

        /// <summary>
        /// With bUseWow64 the 32-bit view is deleted first, and because &amp;&amp; short-circuits,
        /// a failure there leaves the 64-bit view untouched.
        /// </summary>
        public static bool DeleteOdbcDsn(string dsnName, bool bUseWow64)
        {
            if (bUseWow64)
                return (_DeleteOdbcDsn(dsnName, false) && _DeleteOdbcDsn(dsnName, true));
            return _DeleteOdbcDsn(dsnName, false);
        }

        public static bool DeleteOdbcDsn(string dsnName)
        {
            return _DeleteOdbcDsn(dsnName, false);
        }

        #endregion

        #region Creating ODBC DSN
        /// <summary>
        /// Writes a DSN into the chosen view: it registers the name and driver under "ODBC Data
        /// Sources", replaces any existing DSN subkey with a fresh one and fills in the connection
        /// values. If the subkey cannot be created or no driver path is found, the previous "ODBC
        /// Data Sources" value is restored or removed before returning false. Any exception, such
        /// as SetValue on a null Server, is logged and gives false.
        /// </summary>
        private static bool _CreateOdbcDsn(OdbcDsnInfo odbcDsn, bool bUseWow64)
        {
            m_nlog.Trace("Creating ODBC DSN", odbcDsn);
            try
            {
                using (RegistryKey hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                                                (bUseWow64) ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    // CreateSubKey opens the key when it exists and creates it otherwise, and the
                    // key is opened writable.
                    using (RegistryKey hkeyDsn = hk.CreateSubKey("SOFTWARE\\ODBC\\ODBC.INI\\" + "ODBC Data Sources"))
                    {
                        if (hkeyDsn == null)
                        {
                            m_nlog.Error("Failed to open ODBC DSN registry key");
                            return false;
                        }

                        var ourDsnKeyPath = "SOFTWARE\\ODBC\\ODBC.INI\\" + odbcDsn.Name;

                        try
                        {
                            // Removing any existing DSN subkey first means no values from an
                            // earlier DSN with this name survive into the new one.
                            hk.DeleteSubKeyTree(ourDsnKeyPath);
                            m_nlog.Trace("Key '{0}' already existed, will now be deleted and replaced with our version", ourDsnKeyPath);
                        }
                        catch (ArgumentException)
                        {
                            // ignore, this means the current key was not found which is what we want
                        }

                        // Save the old settings to be able to backtrack
                        var bOldExisted = false;
                        // oldValue and oldValueKind hold the prior "ODBC Data Sources" entry so
                        // the failure paths below can put it back.
                        object oldValue = null;
                        RegistryValueKind oldValueKind = RegistryValueKind.Unknown;
                        try
                        {
                            oldValue = hkeyDsn.GetValue(odbcDsn.Name);
                            // GetValue returns null for a missing value, but GetValueKind throws
                            // IOException, so bOldExisted is set only when the value was really
                            // there.
                            oldValueKind = hkeyDsn.GetValueKind(odbcDsn.Name);
                            bOldExisted = true;
                        }
                        catch (IOException) { }

                        // Set the main DSN value
                        hkeyDsn.SetValue(odbcDsn.Name, odbcDsn.DriverName, RegistryValueKind.String);

                        // Create the key for our DSN
                        using (RegistryKey hkeyOurDsn = hk.CreateSubKey(ourDsnKeyPath))
                        {
                            if (hkeyOurDsn == null)
                            {
                                m_nlog.Error("Failed to create registry key '{0}'", ourDsnKeyPath);
                                if (bOldExisted)
                                {
                                    // Restores the earlier entry with its original value kind.
                                    hkeyDsn.SetValue(odbcDsn.Name, oldValue, oldValueKind);
                                }
                                else
                                {
                                    // false tells DeleteValue not to throw when the value is
                                    // already gone.
                                    hkeyDsn.DeleteValue(odbcDsn.Name, false);
                                }
                                return false;
                            }

                            // Set the driver path, detect if not set
                            var driverPath = odbcDsn.DriverPath;
                            // A null DriverPath is looked up from ODBCINST.INI using the DSN's
                            // driver name; the path is used as stored, without expanding
                            // environment variables.
                            if (driverPath == null)
                            {
                                // Open the base key for the driver
                                m_nlog.Trace("Detecting ODBC DSN Driver path");
                                using (
                                    RegistryKey hkeyDriver = hk.OpenSubKey("SOFTWARE\\ODBC\\ODBCINST.INI\\" + odbcDsn.DriverName))
                                {
                                    if (hkeyDriver != null)
                                    {
                                        driverPath = (string) hkeyDriver.GetValue("Driver");
                                    }
                                }
                            }
                            if (driverPath == null)
                            {
                                m_nlog.Error("Failed to detect ODBC DSN Driver path");
                                // Delete the key we made
                                if (bOldExisted)
                                {
                                    hkeyDsn.SetValue(odbcDsn.Name, oldValue, oldValueKind);
                                }
                                else
                                {
                                    hkeyDsn.DeleteValue(odbcDsn.Name, false);
                                }
                                // Removes the DSN subkey created above; it is still empty at this
                                // point.
                                hk.DeleteSubKey(ourDsnKeyPath);
                                return false;
                            }

                            hkeyOurDsn.SetValue("Driver", driverPath, RegistryValueKind.String);

                            hkeyOurDsn.SetValue("Server", odbcDsn.Server, RegistryValueKind.String);

                            // Port is not required
                            if (odbcDsn.Port > 0)
                                hkeyOurDsn.SetValue("Port", odbcDsn.Port.ToString(), RegistryValueKind.String);

                            // Database is not required
                            if (!string.IsNullOrEmpty(odbcDsn.Database))
                                hkeyOurDsn.SetValue("Database", odbcDsn.Database, RegistryValueKind.String);

                            // Trusted connections get only Trusted_Connection; Uid and Pwd are not
                            // written even if set.
                            if (odbcDsn.TrustedConnection)
                            {
                                // Use Windows Authentication if supported by path
                                hkeyOurDsn.SetValue("Trusted_Connection", "Yes", RegistryValueKind.String);
                            }
                            else
                            {
                                // User-id and password are not required
                                if (!string.IsNullOrEmpty(odbcDsn.UserID))
                                    hkeyOurDsn.SetValue("Uid", odbcDsn.UserID, RegistryValueKind.String);
                                // The password is stored as a plain string value in the registry.
                                if (!string.IsNullOrEmpty(odbcDsn.Password))
                                    hkeyOurDsn.SetValue("Pwd", odbcDsn.Password, RegistryValueKind.String);
                            }

                            m_nlog.Trace("Successfully finished creating ODBC DSN");
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Exception thrown during creating of ODBC DSN", e);
            }
            m_nlog.Error("Failed to create ODBC DSN");
            return false;
        }

        /// <summary>
        /// With bUseWow64 the DSN is written to the 32-bit view first and then to the 64-bit view;
        /// &amp;&amp; short-circuits, so a failure in the first view skips the second.
        /// </summary>
        public static bool CreateOdbcDsn(OdbcDsnInfo odbcDsn, bool bUseWow64)
        {
            if (bUseWow64)
                return (_CreateOdbcDsn(odbcDsn, false) && _CreateOdbcDsn(odbcDsn, true));
            return _CreateOdbcDsn(odbcDsn, false);
        }

        /// <summary>
        /// Writes the 32-bit view only.
        /// </summary>
        public static bool CreateOdbcDsn(OdbcDsnInfo odbcDsn)
        {
            return CreateOdbcDsn(odbcDsn, false);
        }
        #endregion
        #endregion

        /////////////////////////////////////////////
        // MDAC version
        #region 32-bit Mirroring
        /// <summary>
        /// Mirrors a 64-bit DSN to its 32-bit counterpart.
        /// </summary>
        public static bool MirrorDSNToWow64(string strDsnName)
        {
            // Looks up the DSN by case-insensitive name among those read from the 32-bit view,
            // then writes it into both views; the first match wins.
            m_nlog.Info("Making sure DSN '{0}' exists in 32-bit mode also", strDsnName);
            IList<OdbcDsnInfo> lsDsn = GetOdbcDsnInfo();
            foreach (OdbcDsnInfo info in lsDsn)
            {
                if (info.Name.Equals(strDsnName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The DSN is rewritten in the 32-bit view too, which deletes and recreates its
                    // subkey there with the values read back.
                    return CreateOdbcDsn(info, true);
                }
            }
            // False when no DSN with that name is found.
            return false;
        }
        #endregion

        #region GetMDACVersion

        /// <summary>
        /// Reads FullInstallVer from the DataAccess key in the process's default registry view and
        /// parses it, for example "2.81.1117.0" into a Version with those four parts.
        /// </summary>
        public static Version GetMDACVersion()
        {
            m_nlog.Trace("Detecting MDAC version");
            try
            {
                using (RegistryKey hkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\DataAccess"))
                {
                    if (hkey != null)
                    {
                        string strVersion = (string)hkey.GetValue("FullInstallVer");
                        // A missing FullInstallVer gives a null string, so the Version constructor
                        // throws and the catch below leads to null.
                        var version = new Version(strVersion);
                        m_nlog.Info("MDAC version info: {0}", version.ToString());
                        return version;
                    }
                    // Falls through to the error log and a null result.
                    m_nlog.Info("MDAC registry key not found");
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Exception thrown during MDAC version detection", e);
            }
            m_nlog.Error("Failed to detect MDAC version");
            // Null means the version could not be determined, whatever the cause.
            return null;
        }
        #endregion

        /////////////////////////////////////////////
        // SQL Server
        #region Microsoft SQL Server

        #region IsMSSQL2008Installed
        /// <summary>
        /// Returns true if Microsof SQL Server 2008 is installed on this machine, false otherwize
        /// </summary>
        public static bool IsMSSQL2008Installed()
        {
            // True when the WMI query in the ComputerManagement10 namespace returns any row; a
            // missing namespace raises ManagementException, which is logged and gives false.
            try
            {
                using (var managedComputer = new ManagementObjectSearcher("root\\Microsoft\\SqlServer\\ComputerManagement10",
                    "SELECT * FROM SqlServiceAdvancedProperty WHERE SQLServiceType = 1 AND PropertyName = 'VERSION'"))
                {
                    // Get runs the query, and Count walks the whole result collection.
                    return (managedComputer.Get().Count > 0);
                }
            }
            catch (ManagementException e)
            {
                m_nlog.ErrorException("MSSQL 2008 detection failed:", e);
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("MSSQL 2008 detection failed with unknown exception:", e);
            }

            return false;
        }
        #endregion

        #region IsMSSQL2005Installed
        /// <summary>
        /// Returns true if Microsof SQL Server 2005 is installed on this machine, false otherwize
        /// </summary>
        public static bool IsMSSQL2005Installed()
        {
            // Same query as the 2008 check but against the ComputerManagement namespace.
            try
            {
                using (var managedComputer = new ManagementObjectSearcher("root\\Microsoft\\SqlServer\\ComputerManagement",
                    "SELECT * FROM SqlServiceAdvancedProperty WHERE SQLServiceType = 1 AND PropertyName = 'VERSION'"))
                {
                    return (managedComputer.Get().Count > 0);
                }
            }
            catch (ManagementException e)
            {
                m_nlog.ErrorException("MSSQL 2005 detection failed:", e);
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("MSSQL 2005 detection failed with unknown exception:", e);
            }

            return false;
        }
        #endregion

        #region GetLocalMSSQLInstances
        /// <summary>
        ///   Gets list of local MS SQL Server instances that are installed. 
        /// </summary>
        /// <returns>the list of local MS SQL Server instances.</returns>
        public static IList<string> GetLocalMSSQLInstances()
        {
            // Default instance "MSSQLSERVER" is listed as the bare machine name and named
            // instances as machine\instance, for example "HOST1\SQLEXPRESS".
            IList<string> lsInstances = new List<string>();

            try
            {
                // On a 64-bit system the 64-bit view is read, otherwise the 32-bit view.
                bool b64bit = SystemInfo.Is64BitSystem();
                using (RegistryKey hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                                                (b64bit) ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    using (RegistryKey hkey =
                        hk.OpenSubKey("SOFTWARE\\Microsoft\\Microsoft SQL Server"))
                    {
                        if (hkey != null)
                        {
                            // InstalledInstances is expected to be a multi-string value; any other
                            // kind throws InvalidCastException and the method returns null.
                            var saNames = (string[])hkey.GetValue("InstalledInstances");
                            if (saNames != null)
                            {
                                foreach (string strInstanceName in saNames)
                                {
                                    // Comparison ignores case, so "mssqlserver" is treated as the
                                    // default instance as well.
                                    if (strInstanceName.Equals("MSSQLSERVER", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        lsInstances.Add(Environment.MachineName);
                                    }
                                    else
                                    {
                                        lsInstances.Add(Environment.MachineName + "\\" + strInstanceName);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A missing SQL Server key returns an empty list, unlike an exception,
                            // which returns null.
                            m_logger.Info("SQL Server registry key not found");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.WarnException("SQL Server most likely not installed", e);
                // Callers must handle null as well as an empty list.
                return null;
            }

            return lsInstances;
        }
        #endregion

        #region GetMSSqlVersions

        /// <summary>
        /// Instance name is empty for a default instance; Version is "Unknown" when it comes from
        /// the osql listing.
        /// </summary>
        public struct MsSqlVersionInfo
        {
            public string ServerName;
            public string InstanceName;
            public string Version;
            public MsSqlVersionInfo(string serverName, string instanceName, string version)
            {
                ServerName = serverName;
                InstanceName = instanceName;
                Version = version;
            }
        }

        /// <summary>
        ///   Detects installed Microsoft SQL Servers on the local machine Enumarates the current SQL servers based on the .NET framework managed data provider.
        /// </summary>
        /// <returns> 
        ///   List of server info resent by <see cref="MsSqlVersionInfo"/>
        /// </returns>
        public static IList<MsSqlVersionInfo> GetMSSqlVersions()
        {
            // Enumerates SQL Server instances through SqlDataSourceEnumerator, which is outside
            // the try, so a failure in GetDataSources propagates to the caller.
            IList<MsSqlVersionInfo> lsVersions = new List<MsSqlVersionInfo>();
            var objVersions = SqlDataSourceEnumerator.Instance;
            DataTable objDsTable = objVersions.GetDataSources();
            foreach (DataRow objDataRow in objDsTable.Rows)
            {
                try
                {
                    string strServerName = null;
                    string strInstanceName = null;
                    string strVersion = null;
                    // Columns are matched by name, so their order in the table does not matter.
                    foreach (DataColumn objColumn in objDsTable.Columns)
                    {
                        string strName = objColumn.ColumnName;
                        // DBNull and other non-string cells become null through the as cast.
                        var strValue = objDataRow[objColumn] as string;
                        switch (strName)
                        {
                            case "ServerName":
                                strServerName = strValue;
                                break;
                            case "InstanceName":
                                strInstanceName = strValue;
                                break;
                            case "Version":
                                strVersion = strValue;
                                break;
                        }
                    }

                    // Rows without a server name or version are dropped; a missing instance name
                    // becomes an empty string.
                    if (strServerName != null && strVersion != null)
                    {
                        lsVersions.Add(new MsSqlVersionInfo(strServerName, (strInstanceName != null) ? strInstanceName : string.Empty, strVersion));
                    }
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("Error when detecting MSSQL versions:", e);
                    continue;
                }
            }
            return lsVersions;
        }

        /// <summary>
        /// Lists SQL Server instances by running osql -L and parsing its output lines; any
        /// exception, including a failure to start osql, is logged and rethrown.
        /// </summary>
        public static IList<MsSqlVersionInfo> GetMSSqlInstances()
        {
            IList<MsSqlVersionInfo> lsVersions = new List<MsSqlVersionInfo>();
            try
            {
                // When neither known install path exists, the bare name "osql" is left for process
                // start-up to resolve.
                var strOSQLPath = "osql";
                var strOSQLPaths = new[]
                                    {
                                        Environment.ExpandEnvironmentVariables(
                                            "%ProgramFiles%\\Microsoft SQL Server\\100\\Tools\\Binn\\osql.exe"),
                                        Environment.ExpandEnvironmentVariables(
                                            "%ProgramFiles%\\Microsoft SQL Server\\90\\Tools\\Binn\\osql.exe")
                                    };

                // The 100 directory is checked before 90, so the first path that exists wins.
                foreach (string _osqlPath in strOSQLPaths)
                {
                    if (File.Exists(_osqlPath))
                    {
                        strOSQLPath = _osqlPath;
                        m_logger.Info("SQL Server OSQL.exe found at '{0}'", _osqlPath);
                        break;
                    }
                }
                // Note the -L switch to list all servers
                using (var p = new Process())
                {
                    p.StartInfo.FileName = strOSQLPath;
                    p.StartInfo.Arguments = "-L";
                    p.StartInfo.CreateNoWindow = true;
                    // UseShellExecute must be false for standard output to be redirected.
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.Start();

                    // There is some local info I don't care about
                    p.StandardOutput.ReadLine();
                    // The first three output lines are discarded, so a listing shorter than that
                    // yields an empty list.
                    p.StandardOutput.ReadLine();
                    p.StandardOutput.ReadLine();

                    string strInstance = string.Empty;
                // ReadLine returns null at end of stream, which ends the loop once osql closes its
                // output.
                while ((strInstance = p.StandardOutput.ReadLine()) != null)
                {
                    // "HOST1\SQLEXPRESS" splits into server "HOST1" and instance "SQLEXPRESS"; a
                    // line without a backslash becomes a server with an empty instance name.
                    var strInst = strInstance.Split('\\');
                    // Parts are trimmed because each output line carries leading whitespace.
                    if (strInst.Length == 2)
                        lsVersions.Add(new MsSqlVersionInfo(strInst[0].Trim(), strInst[1].Trim(), "Unknown"));
                    else
                        lsVersions.Add(new MsSqlVersionInfo(strInst[0].Trim(), string.Empty, "Unknown"));
                }


                    // Close releases the process resources; the using disposes the Process object
                    // afterwards.
                    p.Close();
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Error getting MS SQL instances", ex);
                throw;
            }

            return lsVersions;
        }
        #endregion

        #endregion

        #region MySQL

        #region MySQL Version
        /// <summary>
        /// Name is the MySQL registry subkey name, for example "MySQL Server 5.1"; Location is the
        /// install directory.
        /// </summary>
        public struct MySqlVersionInfo
        {
            public string Name;
            public string Version;
            public string Location;
            public MySqlVersionInfo(string name, string version, string location)
            {
                Name = name;
                Version = version;
                Location = location;
            }
        }

        #region Private _GetMySqlVersions
        /// <summary>
        ///   Detects installed MySQL versions on the local machine
        /// </summary>
        /// <returns>
        ///   Returns version and detected installation location.
        /// </returns>
        private static List<MySqlVersionInfo> _GetMySqlVersions(bool bCheckWow64)
        {
            m_nlog.Trace("Detecting MySQL versions..");
            var versions = new List<MySqlVersionInfo>();

            try
            {
                // true selects Registry64 and false selects Registry32.
                using (RegistryKey hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                                                (bCheckWow64) ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    using (RegistryKey mysql = hk.OpenSubKey("SOFTWARE\\MySQL AB"))
                    {
                        if (mysql != null)
                        {
                            foreach (string key in mysql.GetSubKeyNames())
                            {
                                if (!key.StartsWith("MySQL Server"))
                                    continue;
                                try
                                {
                                    using (RegistryKey mysqlKey = mysql.OpenSubKey(key))
                                    {
                                        if (mysqlKey == null)
                                            continue;
                                        var version = (string)mysqlKey.GetValue("Version");
                                        var location = (string)mysqlKey.GetValue("Location");
                                        if (version != null && location != null)
                                        {
                                            // Key names are full paths, so cutting the parent path
                                            // and its backslash leaves the subkey name, for
                                            // example "HKEY_LOCAL_MACHINE\SOFTWARE\MySQL AB\MySQL
                                            // Server 5.1" becomes "MySQL Server 5.1".
                                            string nice_key = mysqlKey.Name.Substring(mysql.Name.Length + 1);
                                            // Sanity check: make sure the bin/mysql.exe exists
                                            if (File.Exists(Path.Combine(location, "bin/mysql.exe")))
                                            {
                                                var info = new MySqlVersionInfo(nice_key, version, location);
                                                m_nlog.Info("MySQL version info: {0}", info.Repr());
                                                versions.Add(info);
                                            }
                                        }
                                        else
                                        {
                                            // Logged only when Version or Location is absent, not
                                            // when mysql.exe is missing.
                                            m_nlog.Error("Invalid version or location for possible MySQL-object {0}", key);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    m_nlog.ErrorException("Exception thrown during MySQL version detection", e);
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            m_nlog.Info("MySQL not installed (not found in registry)");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Failed to open MySQL registry key", e);
            }
            return versions;
        }
        #endregion

        #region GetMySQLVersions
        /// <summary>
        ///   Detects installed MySQL versions on the local machine
        ///   Checks BOTH 32-bit and 64-bit registries
        /// </summary>
        /// <returns>
        ///   Returns version and detected installation location.
        /// </returns>
        public static IList<MySqlVersionInfo> GetMySqlVersions()
        {
            // The 64-bit view is read first and the 32-bit view appended; there is no
            // de-duplication, so a key seen in both views appears twice.
            var versions = _GetMySqlVersions(true);
            versions.AddRange(_GetMySqlVersions(false));
            return versions;
        }
        #endregion

        #endregion

        #endregion
    }
}
