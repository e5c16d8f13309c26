using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Collections.Generic;
using Microsoft.Win32;
using NLog;
using System.DirectoryServices;
using System.Data;

namespace Privitix.Diagnostics
{
    /// <summary>
    /// IIS, IIS Express and ASP.NET detection and configuration.
    /// </summary>
    public static class IISInfo
    {
        /// <summary>
        /// Its member names match the metabase schema class strings that the methods below compare
        /// as literals, such as "IIsWebServer" and "IIsWebVirtualDir".
        /// </summary>
        public enum IISType
        {
            IIsWebInfo,
            IIsWebService,
            IIsWebServer,
            IIsWebVirtualDir,
            IIsWebDirectory
        }

        /// <summary>
        /// SetRootPath and CreateVirtualDirectory join these names with commas, in this order, into
        /// the DefaultDoc property.
        /// </summary>
        public static string[] DefaultDocuments = new[] {"index.aspx", "index.html", "index.htm", "default.aspx"};

        /// <summary>
        /// Pairs of file extension and MIME type.
        /// </summary>
        public static KeyValuePair<string, string>[] AdditionalMimeTypes = new[]
                {
                    new KeyValuePair<String, string>(".kml", "text/xml"),
                    new KeyValuePair<string, string>(".json", "application/json")
                };

        /// <summary>
        /// Filled by GetIISVersion from values under Software\Microsoft\InetStp. Missing string
        /// values become empty strings and a missing minor version becomes 0.
        /// </summary>
        public struct IISVersionInfo
        {
            public string Name;
            public string InstallPath;
            public int Major;
            public int Minor;
            public string WWWRoot;
        }

        /// <summary>
        /// Shared by every method here; it only logs and holds no other state.
        /// </summary>
        static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns null when the InetStp key is missing or when any read fails, so callers can
        /// treat null as "no native IIS".
        /// </summary>
        public static IISVersionInfo? GetIISVersion()
        {
            m_nlog.Trace("Detecting IIS version");
            try
            {
                using (var bkey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\InetStp"))
                {
                    if (bkey != null)
                    {
                        // No default is given here, so a missing MajorVersion yields null, the
                        // unboxing cast throws, and the catch below returns null.
                        int major = (int)bkey.GetValue("MajorVersion");
                        int minor = (int)bkey.GetValue("MinorVersion", 0);
                        string name = (string)bkey.GetValue("ProductString", "");
                        string install = (string)bkey.GetValue("InstallPath", "");
                        string webroot = (string)bkey.GetValue("PathWWWRoot", "");

                        var version = new IISVersionInfo()
                              {
                                  Name = name,
                                  InstallPath = install,
                                  Major = major,
                                  Minor = minor,
                                  WWWRoot = webroot,
                              };

                        m_nlog.Trace("IIS Version info: {0}", version.Repr());

                        return version;
                    }
                    else
                    {
                        m_nlog.Info("No native IIS installation detected");
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception thrown during IIS version detection", ex);
            }
            return null;
        }

        /// <summary>
        /// Returns a list sorted in ascending order and never null. It may be empty when neither
        /// the registry nor the executable gives a version.
        /// </summary>
        public static IList<Version> GetIISExpressVersions()
        {
            var versions = new List<Version>();
            try
            {
                using (var bkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\IISExpress"))
                {
                    if (bkey != null)
                    {
                        // Each subkey is expected to hold a Version string value. A missing or
                        // malformed value throws, which leaves the loop and skips the Sort below,
                        // so only the entries read up to then are returned.
                        foreach (var skey in bkey.GetSubKeyNames())
                        {
                            using (var key = bkey.OpenSubKey(skey))
                            {
                                var version = new Version((string) key.GetValue("Version"));
                                if (version != null)
                                {
                                    versions.Add(version);
                                }
                                else
                                {
                                    m_nlog.Error("IIS Express with invalid version key found?! {0}", skey);
                                }
                            }
                        }
                        versions.Sort();
                    }
                    else
                    {
                        m_nlog.Info("IIS Express registry key not found");
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception thrown during IIS Express detection", ex);
            }
            // Fallback when the registry gave nothing: read the product version of iisexpress.exe
            // in the directory that GetIISExpressInstallPath returns.
            if (versions.Count == 0)
            {
                var InstallPath = GetIISExpressInstallPath();
                if (InstallPath != null)
                {
                    string path = Path.Combine(InstallPath, "iisexpress.exe");
                    // This call is outside any try block, so if the file is missing at that path
                    // the exception reaches the caller.
                    var fileVersionInfo = FileVersionInfo.GetVersionInfo(path);
                    if (fileVersionInfo != null && fileVersionInfo.ProductVersion != null)
                    {
                        try
                        {
                            var version = new Version(fileVersionInfo.ProductVersion);
                            versions.Add(version);
                        }
                        catch (Exception ex)
                        {
                            m_nlog.ErrorException("IIS Express with invalid version key found?! " + fileVersionInfo.ProductVersion, ex);
                        }
                    }
                }
            }
            return versions;
        }

        /// <summary>
        /// Any single version from the registry or the executable fallback counts as installed.
        /// </summary>
        public static Boolean IsIISExpressInstalled()
        {
            return GetIISExpressVersions().Count > 0;
        }

        /// <summary>
        /// Returns the InstallPath of the subkey with the highest Version. When the IISExpress key
        /// exists, its result is returned as is, even null when it has no subkeys; the Program
        /// Files search below runs only when the key is missing or reading it throws.
        /// </summary>
        public static string GetIISExpressInstallPath()
        {
            try
            {
                using (var bkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\IISExpress"))
                {
                    if (bkey != null)
                    {
                        String path = null;
                        Version latest = null;
                        foreach (var skey in bkey.GetSubKeyNames())
                        {
                            using (var key = bkey.OpenSubKey(skey))
                            {
                                var version = new Version((string) key.GetValue("Version"));
                                if (version != null)
                                {
                                    string installPath = (string) key.GetValue("InstallPath");
                                    // The first subkey seeds the maximum. After that only a
                                    // strictly greater version replaces it, so on equal versions
                                    // the earlier subkey's path is kept.
                                    if (latest == null)
                                    {
                                        latest = version;
                                        path = installPath;
                                    }
                                    else if (version > latest)
                                    {
                                        latest = version;
                                        path = installPath;
                                    }
                                }
                                else
                                {
                                    m_nlog.Error("IIS Express with invalid version key found?! {0}", skey);
                                }
                            }
                        }
                        return path;
                    }
                    else
                    {
                        m_nlog.Info("IIS Express registry key not found");
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception thrown during IIS Express path detection.", ex);
            }
            // Fall back, manual IIS Express detection
            m_nlog.Info("IIS Express not detected in registry. Trying manual fallback in Program Files..");
            // Each candidate ends in a backslash, and that directory, not the executable path, is
            // what is returned, so callers can append a file name directly.
            foreach (var pf in new[]
                                   {
                                       Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\IIS Express\"),
                                       Environment.ExpandEnvironmentVariables(@"%ProgramFiles(x86)%\IIS Express\")
                                   })
            {
                var path = Path.Combine(pf, "iisexpress.exe");
                if (File.Exists(path))
                {
                    m_nlog.Info("IIS Express found in: {0}", path);
                    return pf;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts iisexpress.exe with the given arguments without waiting for it. It returns false
        /// only when no install path is found.
        /// </summary>
        public static bool StartIISExpress(string arguments)
        {
            var path = GetIISExpressInstallPath();
            if (path == null)
                return false;

            var process = new Process();
            // Plain concatenation, so the install path must end with a separator for the file name
            // to join correctly. The Program Files fallback paths do.
            process.StartInfo.FileName = path + "iisexpress.exe";
            process.StartInfo.Arguments = arguments;
            process.Start();
            return true;
        }

        /// <summary>
        /// For IIS 8 and later the name is looked up in InetStp\Components with any "IIS-" prefix
        /// removed, so "IIS-ASP" becomes "ASP". Older systems use the Oc Manager subcomponent list
        /// with the name unchanged. Only a DWORD value equal to 1 counts as installed.
        /// </summary>
        public static bool IsIISComponentInstalled(String subcomponent)
        {
            try
            {
                var version = GetIISVersion();
                if (version != null && version.Value.Major >= 8)
                {
                    subcomponent = subcomponent.Replace("IIS-", "");
                    using (var bkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp\Components"))
                    {
                        // A missing value gives the default -1, which is not 1. A value that is
                        // not a DWORD makes the cast throw, and the catch below returns false.
                        return bkey != null && ((int)bkey.GetValue(subcomponent, -1) == 1);
                    }
                }
                else
                {
                    using (var bkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\Oc Manager\Subcomponents"))
                    {
                        return bkey != null && ((int)bkey.GetValue(subcomponent, -1) == 1);
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.InfoException("Failed to detect IIS Component", ex);
            }
            return false;
        }

        public static bool IsAspRegistered()
        {
            // Both names are tried because the lookup key changes with the IIS version, which
            // leaves the prefix unstripped on older systems.
            return IsIISComponentInstalled("iis_asp") || IsIISComponentInstalled("IIS-ASP");
        }

        /// <summary>
        /// A version counts as registered only if its versioned key exists and holds a DllFullPath
        /// value. Errors are swallowed and give false.
        /// </summary>
        public static Boolean IsAspNet10Registered()
        {
            try
            {
                using (RegistryKey bkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ASP.NET\1.0.3705.0"))
                {
                    return (bkey != null) && (bkey.GetValue("DllFullPath") != null);
                }
            }
            catch (Exception) { }
            return false;
        }

        public static Boolean IsAspNet11Registered()
        {
            try
            {
                using (RegistryKey bkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ASP.NET\1.1.4322.0"))
                {
                    return (bkey != null) && (bkey.GetValue("DllFullPath") != null);
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Same check as the 1.0 and 1.1 methods, except that errors are logged.
        /// </summary>
        public static Boolean IsAspNet20Registered()
        {
            try
            {
                using (RegistryKey bkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ASP.NET\2.0.50727.0"))
                {
                    return (bkey != null) && (bkey.GetValue("DllFullPath") != null);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error detecting if ASP.NET 2.0 was registered", ex);
            }
            return false;
        }

        /// <summary>
        /// Parses the RootVer value under the ASP.NET key. A missing key makes the call on the null
        /// key throw, and a missing or malformed value makes the Version constructor throw, so both
        /// give null after logging.
        /// </summary>
        public static Version GetRootAspNetVersion()
        {
            try
            {
                using (RegistryKey aspnet = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\ASP.NET"))
                {
                    return new Version((String)aspnet.GetValue("RootVer"));
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception thrown during Root ASP.NET detection", ex);
            }
            return null;
        }

        /// <summary>
        /// Each subkey whose name parses as a Version is treated as a registered ASP.NET build. The
        /// version returned is the product version of the DLL named by its DllFullPath, not the key
        /// name.
        /// </summary>
        public static IList<Version> GetAspNetVersions()
        {
            IList<Version> versions = new List<Version>();
            try
            {
                using (RegistryKey aspnet = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\ASP.NET"))
                {
                    if (aspnet != null)
                    {
                        foreach (var subKeyName in aspnet.GetSubKeyNames())
                        {
                            // The per-subkey try lets one bad subkey be logged and skipped while
                            // the rest are still read.
                            try
                            {
                                // Sub key might be "RootVer"
                                Version version = new Version(subKeyName);
                                using (RegistryKey key = aspnet.OpenSubKey(subKeyName))
                                {
                                    string dllPath = (String) key.GetValue("DllFullPath");
                                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(dllPath);
                                    Version realVersion = new Version(fileVersionInfo.ProductVersion);
#pragma warning disable 0168
									versions.Add(realVersion);
#pragma warning restore 0168
                                }
                            }
                            catch (System.Exception ex)
                            {
                                m_nlog.ErrorException("ASP.NET registry sub key exception:", ex);
                            }
                        }
                    }
                    else
                    {
                        m_nlog.Info("ASP.NET registry key not found. Not installed");
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception thrown during ASP.NET versions detection", ex);
            }
            return versions;
        }

        /// <summary>
        /// Derives a runtime directory for the wanted architecture by swapping the framework folder
        /// name in the current runtime's path. For example ...\Framework\v4.0.30319\ becomes
        /// ...\Framework64\v4.0.30319\ for x64, and the reverse for any other value except current.
        /// </summary>
        private static string GetRuntimeDirectory(Sys.Arch arch)
        {
            string dir = RuntimeEnvironment.GetRuntimeDirectory();

            if (arch == Sys.Arch.current)
            {
                return dir;
            }

            if (arch == Sys.Arch.x64)
            {
                // The trailing backslash in the search text keeps "Framework64\" from matching
                // "Framework\", so an already matching path is left unchanged.
                if (dir.Contains("Framework\\"))
                {
                    dir = dir.Replace("Framework\\", "Framework64\\");
                }
            }
            else
            {
                if (dir.Contains("Framework64\\"))
                {
                    dir = dir.Replace("Framework64\\", "Framework\\");
                }
            }

            return dir;
        }

        /// <summary>
        /// Runs aspnet_regiis.exe -ga for the account from the given runtime directory and waits
        /// for it to exit. Exit code 0 means success; any exception gives false.
        /// </summary>
        private static Boolean GrantAccessToAspNet(string NETRuntimeDirectory, string account)
        {
            try
            {
                using (Process proc = new Process())
                {
                    string binDir = Path.Combine(NETRuntimeDirectory, "aspnet_regiis.exe");
                    proc.StartInfo.FileName = binDir;
                    // The account is wrapped in quotes so a name containing spaces stays one
                    // argument.
                    proc.StartInfo.Arguments = string.Format("-ga \"{0}\"", account);
                    proc.StartInfo.CreateNoWindow = false;
                    proc.Start();
                    proc.WaitForExit();
                    if (proc.ExitCode == 0)
                    {
                        m_nlog.Info("ASP.NET Granting to User {0} Succeeded", account);
                    }
                    else
                    {
                        m_nlog.Error("ASP.NET Granting to User {0} Failed", account);
                    }
                    return proc.ExitCode == 0;
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.ErrorException("Exception thrown during ASP.NET granting", ex);
            }
            return false;
        }

        /// <summary>
        /// Runs aspnet_regiis -ir -enable from the runtime this process runs on and blocks until it
        /// exits; exit code 0 is success. The overload below does the same while reporting
        /// progress.
        /// </summary>
        public static bool RegisterAspNet()
        {
            m_nlog.Trace("Registering ASP.NET...");
            try
            {
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "aspnet_regiis.exe");
                    proc.StartInfo.Arguments = "-ir -enable";
                    proc.StartInfo.CreateNoWindow = false;
                    proc.Start();
                    proc.WaitForExit();
                    if (proc.ExitCode == 0)
                    {
                        m_nlog.Trace("ASP.NET Registration Succeeded");
                    }
                    else
                    {
                        m_nlog.Error("ASP.NET Registration Failed");
                    }
                    return proc.ExitCode == 0;
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception thrown during ASP.NET registration", ex);
            }
            return false;
        }

        public delegate void ProgressStep(int meter);

        /// <summary>
        /// While the tool runs, callback is invoked once per output line received, and HackEncoding
        /// turns every '.' into a line break, so each progress dot counts as a line. The meter
        /// passed in starts at 0 and grows by one per call.
        /// </summary>
        public static bool RegisterAspNet(ProgressStep callback)
        {
            m_nlog.Trace("Registering ASP.NET...");
            try
            {
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "aspnet_regiis.exe");
                    proc.StartInfo.Arguments = "-ir -enable";
                    // Redirecting output requires UseShellExecute to be false, and the custom
                    // encoding only takes effect on redirected output.
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.StandardOutputEncoding = new HackEncoding();

                    Int32 step = 0;
                    // The handler runs on a thread other than the caller's. It is also raised once
                    // more with null data when the output stream closes, so the callback gets one
                    // call beyond the last line.
                    proc.OutputDataReceived += (e, ev) => callback(step++);
                    proc.Start();
                    // See the OutputDataReceived handler.
                    proc.BeginOutputReadLine();
                    // WaitForExit is called after BeginOutputReadLine, so the output is read while
                    // the method blocks here.
                    proc.WaitForExit();
                    if (proc.ExitCode == 0)
                    {
                        m_nlog.Trace("ASP.NET Registration Succeeded");
                    }
                    else
                    {
                        m_nlog.Error("ASP.NET Registration Failed. code: {0}", proc.ExitCode);
                    }
                    return proc.ExitCode == 0;
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception thrown during ASP.NET registration", ex);
            }
            return false;
        }

        /// <summary>
        /// Decodes process output as ASCII, turning each '.' into a line break so that
        /// progress dots are reported as separate lines. The raw bytes are kept.
        /// </summary>
        private class HackEncoding : ASCIIEncoding
        {
            /// <summary>
            /// One decoder instance is kept and handed out on every GetDecoder call, so its raw
            /// byte buffer collects all output decoded through this encoding.
            /// </summary>
            private HackDecoder m_decoder = new HackDecoder();

            public override Decoder GetDecoder()
            {
                return m_decoder;
            }

            public IList<byte> getOriginalOutput()
            {
                return m_decoder.getOriginalOutput();
            }

            private class HackDecoder : Decoder
            {
                private List<byte> m_rawOutput = new List<byte>();

                /// <summary>
                /// Maps each byte to one char, so the char count always equals the byte count. For
                /// example the bytes of "ab.c" decode to 'a', 'b', '\n', 'c'.
                /// </summary>
                public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
                {
                    m_rawOutput.AddRange(View.ArrayRange<byte>(bytes, byteIndex, byteCount));
                    for (int i = 0; i < byteCount; i++)
                    {
                        char c = (char)bytes[byteIndex + i];
                        chars[charIndex + i] = c == '.' ? '\n' : c;
                    }
                    return byteCount;
                }

                /// <summary>
                /// Must agree with GetChars, which writes exactly one char per byte.
                /// </summary>
                public override int GetCharCount(byte[] bytes, int index, int count)
                {
                    return count;
                }

                public IList<byte> getOriginalOutput()
                {
                    return m_rawOutput;
                }
            }
        }

        /// <summary>
        /// Finds a .NET 4 runtime path, switches it to the 32-bit Framework folder, and runs
        /// aspnet_regiis -ga for the current Windows user only when the Temporary ASP.NET Files
        /// folder under it does not exist yet. It returns true whenever no exception occurs and a
        /// path was found, even if the grant itself fails.
        /// </summary>
        public static Boolean EnsureIISExpressAspNetUserAccess()
        {
            try
            {
                string net4_path_32 = null, net4_path_64 = null;
                foreach (var framework in SystemInfo.GetDotNet4Versions())
                {
                    if (!String.IsNullOrEmpty(framework.Path))
                    {
                        // Entries with Build -100 set the 64-bit path and entries with Build -200
                        // set the 32-bit path. A later matching entry overwrites an earlier one,
                        // and entries with an empty Path are ignored.
                        net4_path_64 = framework.Build == -100 ? framework.Path : net4_path_64;
                        net4_path_32 = framework.Build == -200 ? framework.Path : net4_path_32;
                    }
                }

                // Pick selected architecture
                var path = net4_path_32 ?? net4_path_64;

                if (path == null)
                {
                    m_nlog.Error("Could not find net4 runtime path.");
                    return false;
                }
                // Always grant 32-bit ASP.NET
                path = path.Replace(@"Framework64\", @"Framework\");
                var dir = Path.Combine(path, @"Temporary ASP.NET Files");
                m_nlog.Info("ASP.NET temporary folder: {0}", dir);
                if (!System.IO.Directory.Exists(dir))
                {
                    // Grant access to users for the Temporary ASP.NET Files folder
                    SecurityIdentifier currentUserSID = WindowsIdentity.GetCurrent().User;
                    IdentityReference sidGroupUsers = currentUserSID.Translate(typeof(NTAccount));
                    GrantAccessToAspNet(path, sidGroupUsers.Value);
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.ErrorException("Failed to create or set rights to the ASP.NET temporary files folder", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// One line of aspnet_regiis -lv output. Valid and IsRoot come from the status column.
        /// </summary>
        public struct AspNetVersionInfo
        {
            public Version Version;
            public Boolean Valid;
            public Boolean IsRoot;
            public string DllPath;
        }

        /// <summary>
        /// Runs aspnet_regiis -lv and keeps each output line that splits into exactly three
        /// tab-separated parts: version, status and DLL path. For example a status of "Valid
        /// (Root)" sets both flags.
        /// </summary>
        public static IList<AspNetVersionInfo> GetInstalledAspNetVersions()
        {
            m_nlog.Trace("Detecting installed ASP.NET version");
            IList<AspNetVersionInfo> versions = new List<AspNetVersionInfo>();
            try
            {
                string output = null;
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "aspnet_regiis.exe");
                    proc.StartInfo.Arguments = "-lv";
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.Start();
                    // All of stdout is read before WaitForExit, so a full output pipe cannot stall
                    // the child process while this method waits.
                    output = proc.StandardOutput.ReadToEnd();

                    proc.WaitForExit();
                    if (proc.ExitCode != 0)
                    {
                        m_nlog.Error("Detection of ASP.NET versions failed");
                        return versions;
                    }
                }

                // Splitting on both '\r' and '\n' with empty entries removed handles CRLF line
                // ends without leaving stray carriage returns in the tokens.
                String[] lines = output.Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length > 0)
                {
                    foreach (var line in lines)
                    {
                        String[] tokens = line.Split('\t');
                        if (tokens.Length == 3)
                        {
                            var info = new AspNetVersionInfo();
                            // A first column that is not a version string throws here. The catch
                            // below then returns the entries parsed so far, because both paths
                            // return the same list.
                            info.Version = new Version(tokens[0]);
                            info.Valid = tokens[1].Contains("Valid");
                            info.IsRoot = tokens[1].Contains("(Root)");
                            info.DllPath = tokens[2];

                            m_nlog.Info("ASP.NET version info: {0}", info.Repr());
                            versions.Add(info);
                        }
                    }
                    return versions;
                }
                else
                {
                    m_nlog.Warn("No ASP.NET version found to be installed ('aspnet_regiis.exe -lv')");
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception thrown during ASP.NET version detection", ex);
            }
            return versions;
        }

        public struct VirtualRootInfo
        {
            public string Name;
            public string Path;
        }

        /// <summary>
        /// Reads each value under the W3SVC Virtual Roots registry key as a name and path pair. A
        /// missing key makes the enumeration throw, so the result is an empty list after logging.
        /// </summary>
        public static IList<VirtualRootInfo> GetVirtualRoots()
        {
            IList<VirtualRootInfo> roots = new List<VirtualRootInfo>();
            try
            {
                using (RegistryKey vroot = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\W3SVC\\Parameters\\Virtual Roots"))
                {
                    foreach (String key in vroot.GetValueNames())
                    {
                        var path = (String) vroot.GetValue(key);
                        // The literal ",,201" is removed from the stored value, so only the path
                        // part before it is kept.
                        var clean = path.Replace(",,201", string.Empty);
                        var info = new VirtualRootInfo {Name = key, Path = clean};

                        m_nlog.Info("Virtual root info: {0}", info.Repr());
                        roots.Add(info);
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception thrown during virtual root extraction", ex);
            }
            return roots;
        }

        /// <summary>
        /// The root is the entry whose value name is exactly "/". Null means no such entry,
        /// including when the key could not be read.
        /// </summary>
        public static string GetRootPath()
        {
            foreach (var root in GetVirtualRoots())
            {
                if (root.Name == "/")
                    return root.Path;
            }
            return null;
        }

        /// <summary>
        /// One line of aspnet_regiis -lk output: a metabase path and the ASP.NET version mapped to
        /// it.
        /// </summary>
        public struct AspNetWebDirInfo
        {
            public string Name;
            public string AspNetVersion;
            public string Path;

            public Int32 SiteID
            {
                // Parsed from Path on every read. For example "W3SVC/1/ROOT" gives 1, while
                // "W3SVC" or "W3SVC/1" with no slash after the number gives -1.
                get { return GetSiteID(Path); }
            }
        }

        /// <summary>
        /// Runs aspnet_regiis -lk and turns each line with exactly two non-empty tab-separated
        /// fields into an entry. A nonzero exit code or the word "error" anywhere in the output
        /// yields an empty list.
        /// </summary>
        public static IList<AspNetWebDirInfo> GetAspNetScriptMaps()
        {
            m_nlog.Trace("Detecting installed ASP.NET directories");
            IList<AspNetWebDirInfo> dirs = new List<AspNetWebDirInfo>();
            try
            {
                string output = null;
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "aspnet_regiis.exe");
                    proc.StartInfo.Arguments = "-lk";
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.RedirectStandardError = true;
                    proc.Start();
                    output = proc.StandardOutput.ReadToEnd();

                    proc.WaitForExit();
                    if ((proc.ExitCode != 0) || output.Contains("error"))
                    {
                        return dirs;
                    }
                }

                var lines = output.Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    var tokens = line.Split(new [] {'\t'}, StringSplitOptions.RemoveEmptyEntries);
                    if (tokens.Length == 2)
                    {
                        var info = new AspNetWebDirInfo();
                        info.Name = tokens[0];
                        info.AspNetVersion = tokens[1];
                        // The trailing slash is removed so Path matches the form that
                        // GetAspNetVersion builds when it walks up a path. For example
                        // "W3SVC/1/ROOT/" becomes "W3SVC/1/ROOT".
                        info.Path = tokens[0].TrimEnd('/');

                        m_nlog.Info("ASP.NET Webdirectory info: {0}", info.Repr());
                        dirs.Add(info);
                    }
                }
                return dirs;
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception thrown during ASP.NET webdirectory extraction", ex);
            }
            return dirs;
        }

        /// <summary>
        /// Runs aspnet_regiis -s on the W3SVC-relative part of the path. Success needs exit code 0
        /// and no "error" text in stdout.
        /// </summary>
        public static bool InstallAspNet(string metabasePath)
        {
            m_nlog.Trace("InstallAspNet. Metabase path:", metabasePath);
            try
            {
                string output = null;
                var metabase = NormalizePath(metabasePath);
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "aspnet_regiis.exe");
                    // Quotes in the path are removed before it is wrapped in quotes, so it stays a
                    // single argument. A path without W3SVC normalizes to null and is passed as an
                    // empty quoted string.
                    proc.StartInfo.Arguments = "-s \"" + (metabase ?? String.Empty).Replace("\"", String.Empty) + "\"";
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.Start();
                    output = proc.StandardOutput.ReadToEnd();

                    proc.WaitForExit();
                    return (proc.ExitCode == 0) && (!output.Contains("error"));
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception in InstallAspNet", ex);
            }
            return false;
        }

        /// <summary>
        /// Scans the sites under W3SVC and compares each site's ServerComment to siteName, ignoring
        /// case. The first match returns its numeric entry name, or -1 if that name is not a
        /// number. ADSI errors are not caught here.
        /// </summary>
        public static Int32 GetSiteID(string serverName, string siteName)
        {
            using (var de = new DirectoryEntry("IIS://" + serverName + "/W3SVC"))
            {
                foreach (DirectoryEntry site in de.Children)
                {
                    if (site.SchemaClassName == "IIsWebServer")
                    {
                        if (String.Compare(site.Invoke("Get", new object[] {"ServerComment"}).ToString(),
                                           siteName,
                                           true) == 0)
                        {
                            int id = -1;
                            if (Int32.TryParse(site.Name, out id))
                                return id;
                            return -1;
                        }
                    }
                }
            }
            return -1;
        }

        public static string BuildMetabasePath(string hostName, int siteID, string path)
        {
            if (path.Length == 0 || path == "/")
                return String.Format(@"IIS://{0}/W3SVC/{1}/Root", hostName, siteID);
            return String.Format(@"IIS://{0}/W3SVC/{1}/Root/{2}", hostName, siteID, path.Trim('/'));
        }

        public static string BuildRootMetabasePath(string hostName, int siteID)
        {
            return BuildMetabasePath(hostName, siteID, String.Empty);
        }

        public static string BuildMetabasePath(int siteID, string path)
        {
            return BuildMetabasePath("localhost", siteID, path);
        }

        /// <summary>
        /// Returns true only when the schema entry AppIsolated exists and its Syntax is "Boolean".
        /// Any failure, such as no ADSI provider or an unreachable host, returns false, which
        /// SetRootPath and CreateVirtualDirectory read as permission to go ahead.
        /// </summary>
        public static Boolean IsIISNTServer(string serverName)
        {
            try
            {
                using (var subdir = new DirectoryEntry(string.Format(@"IIS://{0}/Schema/AppIsolated", serverName)))
                {
                    return ((subdir != null) && subdir.Properties["Syntax"].Value.ToString() == "Boolean");
                }
            }
            catch (System.Exception)
            {
                
            }
            return false;
        }

        public static Boolean IsIISNTServer()
        {
            return IsIISNTServer("localhost");
        }

        /// <summary>
        /// Configures an existing metabase entry as an application with the given physical path,
        /// then creates the application. It returns false only when IsIISNTServer blocks it;
        /// otherwise it returns true or lets the exception propagate.
        /// </summary>
        public static Boolean SetRootPath(string metabasePath, string strPath)
        {
            Boolean done = false;
            Boolean canCreate = !IsIISNTServer(GetHostName(metabasePath));

            if (canCreate)
            {
                try
                {
                    IISVersionInfo? version = GetIISVersion();
                    using (var subdir = new DirectoryEntry(metabasePath))
                    {
                        m_nlog.Trace("IISADmin = {0}", subdir);

                        subdir.Properties["AppRoot"][0] = "/LM/" + NormalizePath(metabasePath);
                        subdir.Properties["Path"][0] = strPath;
                        subdir.Properties["EnableDirBrowsing"][0] = false;
                        subdir.Properties["AccessRead"][0] = true;
                        subdir.Properties["AccessExecute"][0] = true;
                        subdir.Properties["AccessWrite"][0] = false;
                        subdir.Properties["AccessScript"][0] = true;
                        subdir.Properties["AuthNTLM"][0] = true;
                        subdir.Properties["EnableDefaultDoc"][0] = true;
                        subdir.Properties["DefaultDoc"][0] = string.Join(",", DefaultDocuments);
                        subdir.Properties["AspEnableParentPaths"][0] = true;

                        // Properties are committed before AppCreate is invoked, and committed
                        // again afterwards so the application settings are saved as well.
                        subdir.CommitChanges();
                        m_nlog.Trace("Invoking 'AppCreate'");
                        // The AppCreate2 variant is used from IIS 5 on, and AppCreate otherwise.
                        // When the version cannot be detected, the older call is used.
                        if (version != null && version.Value.Major >= 5)
                        {
                            subdir.Invoke("AppCreate2", 2);
                        }
                        else
                        {
                            subdir.Invoke("AppCreate", false);
                        }
                        m_nlog.Trace("Committing");
                        subdir.CommitChanges();
                        m_nlog.Trace("App created ok");
                        done = true;
                    }
                }
                catch (System.Exception ex)
                {
                    m_nlog.ErrorException("Exception thrown in SetRootPath", ex);

                    // Rethrow exception all the way up, but give us a chce to cleanup
                    throw;
                }
            }

            m_nlog.Trace("Exit Status OK = {0}", done);
            return done;
        }

        /// <summary>
        /// Reports whether the ADSI entry at the path can be bound. Reading SchemaClassName forces
        /// the bind, so a missing entry throws and yields false.
        /// </summary>
        public static Boolean VirtualDirExists(string metabasePath)
        {
            try
            {
                using (var subdir = new DirectoryEntry(metabasePath))
                {
                    return ((subdir != null) && subdir.SchemaClassName != null);
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Creates the physical folder if needed, replaces any existing virtual directory at the
        /// same path, then adds a new IIsWebVirtualDir under the site root and makes it an
        /// application. If a step fails, a folder created here is removed and the exception is
        /// rethrown.
        /// </summary>
        public static Boolean CreateVirtualDirectory(string metabasePath, string strPath)
        {
            Boolean done = false;
            Boolean canCreate = !IsIISNTServer(GetHostName(metabasePath));
            m_nlog.Trace("bCanCreate = {0}", canCreate);

            if (canCreate)
            {
                bool deletePath = false;
                try
                {
                    IISVersionInfo? version = GetIISVersion();
                    string siteRootPath = GetSiteRootPath(metabasePath);
                    using (DirectoryEntry iisApp = new DirectoryEntry(siteRootPath))
                    {
                        m_nlog.Trace("IISADmin = {0}", iisApp);

                        // Create the actual folder to be used by the virtual folder..
                        if (!System.IO.Directory.Exists(strPath))
                        {
                            m_nlog.Trace("Found path = {0}", strPath);
                            System.IO.Directory.CreateDirectory(strPath);
                            // Remembered so the catch block removes only a folder that this call
                            // created, never one that already existed.
                            deletePath = true;
                            m_nlog.Trace("Path Created = {0}", strPath);
                        }

                        // Check if folder exists and delete if needed.
                        foreach (DirectoryEntry child in iisApp.Children)
                        {
                            // Only direct children of the site root are compared, and the
                            // comparison is an exact, case-sensitive string match with the given
                            // path.
                            if (child.Path == metabasePath)
                            {
                                m_nlog.Trace("Found identical VDIR... Delete VDir-Name = {0}", child.Name);
                                DeleteVirtualDirectory(metabasePath);
                                break;
                            }
                        }

                        // For .../Root/App/Sub the friendly name is "Sub" while the child added is
                        // "App/Sub".
                        string friendlyName = GetLeafVDir(metabasePath);
                        string vdirPath = GetVDirPath(metabasePath);

                        using (DirectoryEntry newVdir = iisApp.Children.Add(vdirPath, "IIsWebVirtualDir"))
                        {
                            newVdir.Properties["AppRoot"][0] = "/LM/" + NormalizePath(metabasePath);
                            newVdir.Properties["Path"][0] = strPath;
                            newVdir.Properties["EnableDirBrowsing"][0] = false;
                            newVdir.Properties["AccessRead"][0] = true;
                            newVdir.Properties["AccessExecute"][0] = true;
                            newVdir.Properties["AccessWrite"][0] = false;
                            newVdir.Properties["AccessScript"][0] = true;
                            newVdir.Properties["AuthNTLM"][0] = true;
                            newVdir.Properties["EnableDefaultDoc"][0] = true;
                            newVdir.Properties["DefaultDoc"][0] = string.Join(",", DefaultDocuments);
                            newVdir.Properties["AspEnableParentPaths"][0] = true;

                            m_nlog.Trace("Committing new VIDIR...");
                            newVdir.CommitChanges();
                            m_nlog.Trace("VDir Commited = {0}", newVdir);

                            m_nlog.Trace("Invoking 'AppCreated'");
                            if (version != null && version.Value.Major >= 5)
                            {
                                newVdir.Invoke("AppCreate2", 2);
                            }
                            else
                            {
                                newVdir.Invoke("AppCreate", false);
                            }

                            // The friendly name is set after AppCreate and committed again, so it
                            // is stored on the new application together with its other settings.
                            newVdir.Properties["AppFriendlyName"][0] = friendlyName;
                            newVdir.CommitChanges();

                            m_nlog.Trace("Committing");
                            iisApp.CommitChanges();
                            m_nlog.Trace("App created ok");
                            done = true;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    m_nlog.ErrorException("Exception thrown in CreateVirtualDirectory", ex);
                    if (deletePath)
                    {
                        System.IO.Directory.Delete(strPath);
                    }

                    // Rethrow exception all the way up, but give us a chce to cleanup
                    throw ;
                }
            }

            m_nlog.Trace("Exit Status OK = {0}", done);
            return done;
        }

        /// <summary>
        /// Removes the entry from its parent's children. Any failure, including a path that does
        /// not exist, is logged and gives false.
        /// </summary>
        public static Boolean DeleteVirtualDirectory(string metaBasePath)
        {
            try
            {
                var de = new DirectoryEntry(metaBasePath);
                de.Parent.Children.Remove(de);
                return true;
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception in Delete VDir", ex);
            }
            return false;
        }

        public static void StopSite(string siteName)
        {
            using (var site = new DirectoryEntry(siteName))
            {
                site.Invoke("Stop");
            }
        }

        public static void StartSite(string siteName)
        {
            using (var site = new DirectoryEntry(siteName))
            {
                site.Invoke("Start");
            }
        }

        /// <summary>
        /// Stop must finish before Start is called, and an exception from Stop skips the Start.
        /// </summary>
        public static void RestartSite(string siteName)
        {
            StopSite(siteName);
            StartSite(siteName);
        }

        /// <summary>
        /// Describes one IIS site, filled by GetWebSites. Site holds the ServerComment display name
        /// and SiteName holds the ADSI path of the site entry.
        /// </summary>
        public struct WebSite
        {
            public string Site;
            public string SiteName;
            public bool IsRoot;
            public string PhysicalPath;
            public string FriendlyName;
            public string MetabasePath;
            public Version ASPNetVersion;
            public String _siteID;

            public string RootUrl;

            public string GuiName
            {
                get { return Site; }
            }

            public String SiteID
            {
                // An explicitly set non-empty id wins. Otherwise the id is parsed from
                // MetabasePath, giving "-1" when it has none; a null MetabasePath throws.
                get
                {
                    if ((_siteID != null) && (_siteID.Length>0))
                        return _siteID;
                    return IISInfo.GetSiteID(MetabasePath).ToString();
                }
                set { _siteID = value; }
            }
            public string NormalizedPath
            {
                get { 
                    return NormalizePath(MetabasePath); 
                }
              }

            /// <summary>
            /// Start, Stop and Restart act on the site's ADSI path in SiteName, not on the root
            /// directory in MetabasePath.
            /// </summary>
            public void Start()
            {
                IISInfo.StartSite(SiteName);
            }

            public void Stop()
            {
                IISInfo.StopSite(SiteName);
            }

            public void Restart()
            {
                Stop();
                Start();
            }
        }

        /// <summary>
        /// Lists every IIsWebServer entry under the host's W3SVC. A site whose root directory
        /// cannot be read is still added with IsRoot false. A failure while enumerating ends the
        /// scan and returns the sites found so far.
        /// </summary>
        public static IList<WebSite> GetWebSites(string hostName)
        {
            m_nlog.Trace("GetWebSites");
            IList<WebSite> siteCol = new List<WebSite>();
            try
            {
                // Search for all web sites
                using (var admin = new DirectoryEntry(String.Format("IIS://{0}/w3svc", hostName)))
                {
                    foreach (DirectoryEntry web in admin.Children)
                    {
                        if (web.SchemaClassName == "IIsWebServer")
                        {
                            WebSite site = new WebSite();
                            // A site without a ServerComment value makes ToString on null throw,
                            // which ends the whole scan through the outer catch.
                            site.Site = web.Properties["ServerComment"].Value.ToString();
                            site.SiteName = web.Path;
                            try
                            {
                                // Search for root virtual directory (only web sites contains root folder)
                                using (var root = new DirectoryEntry(String.Format("{0}/root", web.Path)))
                                {
                                    site.IsRoot = true;
                                    var physicalPath = root.Properties["Path"].Value;
                                    site.PhysicalPath = physicalPath != null ? physicalPath.ToString() : null;
                                    site.FriendlyName = root.Name;
                                    site.MetabasePath = root.Path;
                                    // This reads the shared script map, which runs aspnet_regiis
                                    // -lk on its first use after the map was cleared.
                                    site.ASPNetVersion = GetAspNetVersion(site.MetabasePath);
                                    // Only the host name is used, so every site on a host gets the
                                    // same root URL whatever its bindings.
                                    site.RootUrl = "http://" + hostName;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                site.IsRoot = false;
                                // No root
                                m_nlog.WarnException("Not a root website", ex);
                            }
                            siteCol.Add(site);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Exception thrown during Web Site detection", ex);
            }
            return siteCol;
        }

        public static IList<WebSite> GetWebSites()
        {
            return GetWebSites("localhost");
        }

        /// <summary>
        /// A reference type, unlike the other info types here. Equals is not overridden, so it
        /// keeps reference equality while GetHashCode depends on the field values.
        /// </summary>
        public class VirtualDir
        {
            public string PhysicalPath;
            public string FriendlyName;
            public string MetabasePath;
            public Version ASPNetVersion;

            public Int32 SiteID
            {
                get { return GetSiteID(MetabasePath); }
            }

            public string SiteName
            {
                get { return GetSiteName(MetabasePath); }
            }

            public string NormalizedPath
            {
                get { return IISInfo.NormalizePath(MetabasePath); }
            }

            /// <summary>
            /// XOR of the four field hashes. A null field contributes zero, because
            /// ASPNetVersion can be null when no version was found.
            /// </summary>
            public override int GetHashCode()
            {
                // Overflow isn't a real issue here, use simple one's exclusive or to make sure
                // hash values are broadly distributed
                unchecked
                {
                    Int32 hash = 0;
                    hash ^= ASPNetVersion != null ? ASPNetVersion.GetHashCode() : 0;
                    hash ^= FriendlyName != null ? FriendlyName.GetHashCode() : 0;
                    hash ^= MetabasePath != null ? MetabasePath.GetHashCode() : 0;
                    hash ^= PhysicalPath != null ? PhysicalPath.GetHashCode() : 0;
                    return hash;
                }
            }
        }

        /// <summary>
        /// Clears the script map and then walks each site's root subtree. Because GetVirtualSubDirs
        /// clears the map again, aspnet_regiis -lk runs once more for each site.
        /// </summary>
        public static IList<VirtualDir> GetAllVirtualDirs(string hostName)
        {
            var listDirs = new List<VirtualDir>();
            HashScriptMaps.Clear();
            foreach (var web in GetWebSites(hostName))
            {
                listDirs.AddRange(IISInfo.GetVirtualSubDirs(web.SiteName + "/root"));
            }
            return listDirs;
        }

        public static IList<VirtualDir> GetAllVirtualDirs()
        {
            return GetAllVirtualDirs("localhost");
        }

        /// <summary>
        /// Returns null when the entry is neither a virtual directory nor a plain web directory, or
        /// when binding fails.
        /// </summary>
        public static VirtualDir GetVirtualDir(string metaBasePath)
        {
            try
            {
                using (var de = new DirectoryEntry(metaBasePath))
                {
                    if (de != null && (de.SchemaClassName == "IIsWebVirtualDir" || de.SchemaClassName == "IIsWebDirectory"))
                    {
                        VirtualDir vdir = new VirtualDir();
                        vdir.MetabasePath = de.Path;
                        var friendlyValue = de.Properties["AppFriendlyName"].Value;
                        vdir.FriendlyName = friendlyValue != null ? friendlyValue.ToString() : null;
                        var pathValue = de.Properties["Path"].Value;
                        vdir.PhysicalPath = pathValue != null ? pathValue.ToString() : null;
                        Version version = GetAspNetVersion(vdir.MetabasePath);
                        vdir.ASPNetVersion = version;
                        return vdir;
                    }
                }
            }
            catch (System.Exception exc)
            {
                m_nlog.ErrorException("Get virtual directory failed:", exc);
            }
            return null;
        }

        /// <summary>
        /// Depth-first walk from the given entry using an explicit stack, collecting every
        /// IIsWebVirtualDir and IIsWebDirectory entry, the start entry included. Children of all
        /// entries are pushed, so directories below other kinds of entry are reached too. Any
        /// exception ends the walk and returns what was collected.
        /// </summary>
        public static IList<VirtualDir> GetVirtualSubDirs(string metaBasePath)
        {
            IList<VirtualDir> listDirs = new List<VirtualDir>();
            // Clearing forces the next GetAspNetVersion call to rebuild the map from fresh
            // aspnet_regiis output.
            HashScriptMaps.Clear();

            try
            {
                using (var de = new DirectoryEntry(metaBasePath))
                {
                    Stack<DirectoryEntry> dirStack = new Stack<DirectoryEntry>();
                    dirStack.Push(de);

                    while (dirStack.Count > 0)
                    {
                        var dir = dirStack.Pop();
                        if (dir.SchemaClassName == "IIsWebVirtualDir" || dir.SchemaClassName == "IIsWebDirectory")
                        {
                            VirtualDir vdir = new VirtualDir();
                            vdir.MetabasePath = dir.Path;
                            var friendlyValue = dir.Properties["AppFriendlyName"].Value;
                            vdir.FriendlyName = friendlyValue != null ? friendlyValue.ToString() : null;
                            var pathValue = dir.Properties["Path"].Value;
                            vdir.PhysicalPath = pathValue != null ? pathValue.ToString() : null;
                            Version version = GetAspNetVersion(vdir.MetabasePath);
                            vdir.ASPNetVersion = version;
                            listDirs.Add(vdir);
                        }

                        // Children are pushed in enumeration order and popped in reverse, so
                        // siblings come out last-first.
                        foreach (DirectoryEntry subDirectory in dir.Children)
                            dirStack.Push(subDirectory);
                    }
                }
            }
            catch (System.Exception)
            { // acceptable exception: The path no longer exists because vdir was removed
            }
            return listDirs;
        }

        private static IDictionary<string, string> _hashScriptMaps = new Dictionary<string, string>();
        /// <summary>
        /// Filled on first read, and again whenever it is empty, from aspnet_regiis -lk output
        /// keyed by path without a trailing slash. If the tool reports nothing, every read runs it
        /// again. A duplicate path makes Add throw to the reader.
        /// </summary>
        private static IDictionary<string, string> HashScriptMaps
        {
            get
            {
                if (_hashScriptMaps.Count == 0)
                {
                    foreach (var dirInfo in GetAspNetScriptMaps())
                        _hashScriptMaps.Add(dirInfo.Path, dirInfo.AspNetVersion);
                }
                return _hashScriptMaps;
            }
        }

        // Remove server descriptor from input, it has to be hard coded to W3SVC
        static String NormalizePath(string metabasePath)
        {
            // Cleanup path, remove any server identifier but must contain W3SVC
            var upper = metabasePath.ToUpper();
            int i = upper.IndexOf("W3SVC", StringComparison.InvariantCultureIgnoreCase);
            if (i == -1)
                return null;
            upper = upper.Remove(0, i);
            return upper;
        }

        /// <summary>
        /// Walks up the normalized path one segment at a time until a script-map entry matches,
        /// then falls back to the W3SVC entry. For W3SVC/1/ROOT/APP it tries W3SVC/1/ROOT/APP,
        /// W3SVC/1/ROOT, W3SVC/1 and W3SVC in turn.
        /// </summary>
        public static Version GetAspNetVersion(string metabasePath)
        {
            string cleanMetabase = NormalizePath(metabasePath);
            while (cleanMetabase.Length > 0)
            {
                // The dictionary uses the default case-sensitive comparer, so only keys in the
                // same upper-case form as the normalized path match.
                if (HashScriptMaps.ContainsKey(cleanMetabase))
                {
                    // Always assume 'valid version' string
                    return new Version(HashScriptMaps[cleanMetabase]);

                }
                int last = cleanMetabase.LastIndexOf("/");
                if (last == -1)
                {                    
                    break;
                }
                cleanMetabase = cleanMetabase.Substring(0, last);
            }

            try
            {
                // A missing W3SVC key or a malformed version throws, and after logging the method
                // returns null.
                return new Version(HashScriptMaps["W3SVC"]);
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException(@"W3SVC not found in scriptmap or invalid version format", ex);
            }

            return null;
        }

        public static Int32 GetSiteID(string metabasePath)
        {
            int start = metabasePath.IndexOf("w3svc", StringComparison.InvariantCultureIgnoreCase);
            if (start == -1)
                return -1;
            start += "w3svc".Length + 1;
            int end = metabasePath.IndexOf("/", start);
            if (end > start)
            {
                string val = metabasePath.Substring(start, end - start);
                Int32 num = -1;
                if (Int32.TryParse(val, out num))
                    return num;
            }
            return -1;
        }

        public static string GetSiteName(string metabasePath)
        {
            int start = metabasePath.IndexOf("w3svc", StringComparison.InvariantCultureIgnoreCase);
            if (start == -1)
                return null;
            start += "w3svc".Length + 1;
            int end = metabasePath.IndexOf("/", start);
            if (end == -1)
                return null;
            return metabasePath.Substring(0, end);
        }

        public static string GetHostName(string metabasePath)
        {
            int start = metabasePath.IndexOf("IIS://", StringComparison.InvariantCultureIgnoreCase);
            if (start == -1)
                return null;
            start += "IIS://".Length;
            int end = metabasePath.IndexOf("/", start);
            if (end == -1)
                return metabasePath.Substring(start);
            return metabasePath.Substring(start, end - start);
        }

        public static string GetSiteRootPath(string metabasePath)
        {
            int start = metabasePath.IndexOf("w3svc", StringComparison.InvariantCultureIgnoreCase);
            if (start == -1)
                return null;
            start += "w3svc/".Length;
            int end = metabasePath.IndexOf("/root", start, StringComparison.InvariantCultureIgnoreCase);
            if (end == -1)
                return null;
            end += "/root".Length;
            return metabasePath.Substring(0, end);
        }

        /// <summary>
        /// Returns the part below the site root, for example "App/Sub". An exact root path gives
        /// null. A path with no root makes this throw.
        /// </summary>
        public static string GetVDirPath(string metabasePath)
        {
            // Example: for .../Root/App/Sub the root has length n, and Substring(n + 1) skips the
            // slash to give "App/Sub".
            string root = GetSiteRootPath(metabasePath);
            if (metabasePath.Length <= root.Length)
                return null;
            return metabasePath.Substring(root.Length + 1);
        }

        /// <summary>
        /// Returns the last segment, so .../Root/App/Sub gives "Sub". A trailing slash gives an
        /// empty string, and a path with no slash gives null.
        /// </summary>
        public static string GetLeafVDir(string metabasePath)
        {
            int lastSlash = metabasePath.LastIndexOf("/");
            if (lastSlash == -1)
                return null;
            return metabasePath.Substring(lastSlash + 1);
        }

        public static Boolean ValidateMetabasePath(string metabasePath)
        {
            return metabasePath.StartsWith("IIS://") &&
                GetSiteID(metabasePath) != -1 &&
                GetHostName(metabasePath) != null &&
                GetSiteName(metabasePath) != null &&
                GetSiteRootPath(metabasePath) != null &&
                GetVDirPath(metabasePath) != null &&
                GetLeafVDir(metabasePath) != null;
        }

        /// <summary>
        /// Returns one more than the largest numeric site id on localhost, or 1 when there are no
        /// sites. Ids 1 and 3 give 4; gaps are never reused. Any failure, including a non-numeric
        /// site name, gives -1.
        /// </summary>
        public static int GetNextAvailableSiteId()
        {
            m_nlog.Trace("GetNextAvailablesiteId");
            // Set default WEBSITEID to 1
            int nextAvailableSiteId = 1;

            try
            {
                // Search for all Web sites and find free id
                using (var admin = new DirectoryEntry("IIS://localhost/W3SVC"))
                {
                    foreach (DirectoryEntry web in admin.Children)
                    {
                        if (web.SchemaClassName == "IIsWebServer")
                        {
                            var siteID = Convert.ToInt32(web.Name);
                            if (siteID >= nextAvailableSiteId)
                            {
                                nextAvailableSiteId = siteID + 1;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("GetNextAvailableSiteId exception", ex);
                m_nlog.Error("Exception throw at site-id: ", nextAvailableSiteId);
                nextAvailableSiteId = -1;
            }

            return nextAvailableSiteId;
        }

        /// <summary>
        /// Creates the pool under the host's AppPools, then opens it again by path to set the two
        /// memory recycle limits. A name that already exists makes Add or CommitChanges fail, which
        /// gives false.
        /// </summary>
        public static Boolean CreateAppPool(string hostName, string appPoolName)
        {
            try
            {
                m_nlog.Trace("CreateAppPool", "host name:", hostName, "pool name:", appPoolName);

                var poolsPath = String.Format(@"IIS://{0}/W3SVC/AppPools", hostName);

                // First create  app pool
                using (var iisAppPool = new DirectoryEntry(poolsPath))
                {
                    // The new pool is committed before the second DirectoryEntry binds to it by
                    // path; without that commit the second bind could not find it.
                    using (var pool = iisAppPool.Children.Add(appPoolName, "IIsApplicationPool"))
                    {
                        pool.CommitChanges();
                    }
                }

                // Never recycle pool
                using (var pool = new DirectoryEntry(poolsPath + "/" + appPoolName))
                {
                    pool.Properties["PeriodicRestartMemory"].Value = @"0";
                    pool.Properties["PeriodicRestartPrivateMemory"].Value = @"0";
                    pool.CommitChanges();
                }
                return true;
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("CreateAppPool", ex);
            }
            return false;
        }

        public static Boolean CreateAppPool(string appPoolName)
        {
            return CreateAppPool("localhost", appPoolName);
        }

        /// <summary>
        /// True only if the entry binds and its schema class is exactly IIsApplicationPool; any
        /// binding error gives false.
        /// </summary>
        public static Boolean DoesApplicationPoolExist(string hostName, string appPoolName)
        {
            try
            {
                var path = String.Format(@"IIS://{0}/W3SVC/AppPools/{1}", hostName, appPoolName);
                using (var de = new DirectoryEntry(path))
                {
                    return de.SchemaClassName == "IIsApplicationPool";
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public static Boolean DoesApplicationPoolExist(string appPoolName)
        {
            return DoesApplicationPoolExist("localhost", appPoolName);
        }

        /// <summary>
        /// Only an entry of the pool class is removed, so a path that names something else gives
        /// false without any change.
        /// </summary>
        public static Boolean DeleteAppPool(string hostName, string appPoolName)
        {
            try
            {
                var path = String.Format(@"IIS://{0}/W3SVC/AppPools/{1}", hostName, appPoolName);
                using (var de = new DirectoryEntry(path))
                {
                    if (de.SchemaClassName == "IIsApplicationPool")
                    {
                        de.Parent.Children.Remove(de);                        
                        return true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("DeleteAppPool", ex);
            }
            return false;
        }

        public static Boolean DeleteAppPool(string appPoolName)
        {
            return DeleteAppPool("localhost", appPoolName);
        }

        /// <summary>
        /// Maps the pool's AppPoolIdentityType to an account name. Type 3 and any unknown type
        /// return the configured WAMUserName. A value that does not parse as an integer, or any
        /// error, gives null.
        /// </summary>
        public static string GetApplicationPoolIdentity(string appPoolName)
        {
            var path = String.Format(@"IIS://{0}/W3SVC/AppPools/{1}", "localhost", appPoolName);
            try // IIS 6.0
            {
                using (var de = new DirectoryEntry(path))
                {
                    int appPoolIdentity = -1;
                    if (Int32.TryParse(de.InvokeGet("AppPoolIdentityType").ToString(), out appPoolIdentity))
                    {
                        switch (appPoolIdentity)
                        {
                            case 0: // LocalSystem
                                return @"NT AUTHORITY\SYSTEM";
                            case 1: // LocalService
                                return @"NT AUTHORITY\LOCAL SERVICE";
                            case 2: // NetworkService
                                return @"NT AUTHORITY\NETWORK SERVICE";
                            case 3: // Configurable
                                return Convert.ToString(de.InvokeGet("WAMUserName"));
                            default:
                                m_nlog.Error("Unknown identity type for application pool '{0}'", appPoolName);
                                return Convert.ToString(de.InvokeGet("WAMUserName"));
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Error getting identity of application pool", ex);
            }
            return null; // Identity probably not exist or iis_admin service is missing
        }

        /// <summary>
        /// Sets the identity type to 2 and commits. It returns true unless binding or committing
        /// throws.
        /// </summary>
        public static Boolean SetAppPoolIdentityNetworkService(string appPoolName)
        {
            var path = String.Format(@"IIS://{0}/W3SVC/AppPools/{1}", "localhost", appPoolName);
            try
            {
                using (var de = new DirectoryEntry(path))
                {
                    if (de != null)
                    {
                        de.InvokeSet("AppPoolIdentityType", new[] {(Object)2});
                        de.CommitChanges();
                        // 2 = Network Service account
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Failing setting application pool identity to NetworkService");
            }
            return false;
        }

        /// <summary>
        /// Switches the pool to a configured account and stores the user and password. The user
        /// name is always prefixed with this machine's name, so "svc" on machine HOST is stored as
        /// HOST\svc.
        /// </summary>
        public static Boolean SetApplicationPoolIdentity(string appPoolName, string userName, string password)
        {
            var path = String.Format(@"IIS://{0}/W3SVC/AppPools/{1}", "localhost", appPoolName);
            try
            {
                using (var de = new DirectoryEntry(path))
                {
                    if (de != null)
                    {
                        de.InvokeSet("AppPoolIdentityType", 3);
                        // Configurable. 
                        // For IIs6.0, CLR1.0 or CLR1.1 app is running in asp.net
                        // 'mode is trusted', must apply argument of 'mechine name'
                        // + username.
                        // Trusted_mode --> Machine Name + username.
                        // For IIS6.0, CLR2.0 app is runnung in sepated 'mode'
                        // which do not reqire host; however req' Virtual path
                        // in application configuration settings.
                        // Separated --> User name only.

                        // Use Host Name\username for IIS6.0 - 1.1
                        // For IIS7.0 always input username (without host)
                        de.InvokeSet("WAMUserName",
                                     new[] {Environment.MachineName + "\\" + userName});
                        de.InvokeSet("WAMUserPass", new[] {password});
                        // SetInfo writes the cached properties to the metabase, and CommitChanges
                        // follows it.
                        de.Invoke("SetInfo", null);
                        
                        de.CommitChanges();
                        return true;
                    }
                    m_nlog.Error("Application pool '{0}' not found", appPoolName);
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Error when setting app pool identity", ex);
            }
            return false;
        }

        /// <summary>
        /// Accepts any entry whose schema class ends in "VirtualDir". It creates an application in
        /// the named pool through AppCreate3 and sets AppIsolated to the pooled value.
        /// </summary>
        public static Boolean AssignVDirToAppPool(string metabasePath, string appPoolName)
        {
            m_nlog.Trace("AssignVDirToAppPool", "metabase path:", metabasePath, "pool name:", appPoolName);
            try
            {
                using (var de = new DirectoryEntry(metabasePath))
                {
                    if (de.SchemaClassName.EndsWith("VirtualDir"))
                    {
                        // First create app
                        de.Invoke("AppCreate3", new Object[] {0, appPoolName, true});
                        de.Properties["AppIsolated"][0] = @"2";
                        // 0 - in-process, 1 - out-of-process, 2 - pooled-process
                        return true;
                    }
                    m_nlog.Error("Failed in AssignVDirToAppPool; only virtual directories can be assigned to application pools");
                }
            } catch ( System.Exception ex ) {
                m_nlog.ErrorException( "AssignVDirToAppPool", ex);
            }
            return false;
        }

        /// <summary>
        /// Writes the command to the pool's AppPoolCommand property. The callers pass 1 to start
        /// and 2 to stop. It gives false when the entry is not a pool or any call fails, with
        /// nothing logged.
        /// </summary>
        private static Boolean m_StartStopAppPool(string hostName, string appPoolName, int startOrStop)
        {
            try
            {
                var path = String.Format(@"IIS://{0}/W3SVC/AppPools/{1}", hostName, appPoolName);
                using (var de = new DirectoryEntry(path))
                {
                    if ((de != null) && de.SchemaClassName == "IIsApplicationPool")
                    {
                        System.DirectoryServices.PropertyCollection pCollection = de.Properties;
                        pCollection["AppPoolCommand"].Value = startOrStop;
                        de.CommitChanges();
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public static Boolean StopAppPool(string hostName, string appPoolName)
        {
            return m_StartStopAppPool(hostName, appPoolName, 2);
        }

        public static Boolean StopAppPool(string appPoolName)
        {
            return StopAppPool("localhost", appPoolName);
        }

        public static Boolean StartAppPool(string hostName, string appPoolName)
        {
            return m_StartStopAppPool(hostName, appPoolName, 1);
        }

        public static Boolean StartAppPool(string appPoolName)
        {
            return StartAppPool("localhost", appPoolName);
        }

        /// <summary>
        /// Unlike the other pool methods, the schema class is compared ignoring case. Failures are
        /// swallowed and give false.
        /// </summary>
        public static Boolean RecycleAppPool(string hostName, string appPoolName)
        {
            try
            {
                var path = String.Format(@"IIS://{0}/W3SVC/AppPools/{1}", hostName, appPoolName);
                using (var de = new DirectoryEntry(path))
                {
                    if ((de != null) && de.SchemaClassName.ToLowerInvariant() == "iisapplicationpool")
                    {
                        de.Invoke("Recycle", null);
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public static Boolean RecycleAppPool(string appPoolName)
        {
            return RecycleAppPool("localhost", appPoolName);
        }

        /// <summary>
        /// Reads the named DWORD under InetStp\Components with no version check or prefix
        /// stripping, unlike IsIISComponentInstalled. Only a value of 1 counts as installed; a
        /// missing key or value gives false.
        /// </summary>
        public static Boolean _IsIISComponentInstalled(string name)
        {
            // Get information from registry, return if detection is successful else
            // continue with mappings table detection
            m_nlog.Trace("start IIS registry component detection: '{0}'", name);
            try
            {
                using (RegistryKey bkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp\Components"))
                {
                    if (bkey != null)
                    {
                        return ((int)bkey.GetValue(name, -1) == 1);
                    }
                    else
                    {
                        m_nlog.Info("IIS component key not found: '{0}'", name);
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException("Error when accessing HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\InetStp\\Components: " + name,ex);
            }
            return false;
        }

        public static Boolean IsIIS7MetabaseAndConfigurationCompatibilityInstalled()
        {
            // Get information from registry, return if detection is successful else
            // continue with mappings table detection
            m_nlog.Trace("start \"IIS7 Metabase Configuration Compatibility\" detect");
            // Both components must be present; if the first check fails the second one is not run.
            return _IsIISComponentInstalled("Metabase") && _IsIISComponentInstalled("ADSICompatibility");
        }  
       
        /**
         * Is static content enabled?
         */
        public static Boolean IsStaticContentEnabled()
        {
            // Checks the StaticContent component under InetStp\Components.
            return _IsIISComponentInstalled("StaticContent");
        }

        /// <summary>
        /// Sets the application current asp.net version to 2.0.50727 from old versions.
        /// </summary>
        /// <param name="siteDE"> directoryentry to modify </param>
        public static void SetASPNetVersion(DirectoryEntry siteDE)
        {
            // Each ScriptMaps entry has every occurrence of the older version strings replaced by
            // 2.0.50727, so a path containing v1.1.4322 ends up with v2.0.50727. All entries are
            // changed in memory and committed once at the end.
            string oldvalue1 = "1.0.3705";
            string oldvalue2 = "1.1.4322";
            string oldvalue3 = "2.0.50727";
            string newvalue = "2.0.50727";
            for (int i = 0; i < siteDE.Properties["ScriptMaps"].Count; i++)
            {
                siteDE.Properties["ScriptMaps"][i] = siteDE.Properties["ScriptMaps"][i].ToString().Replace(oldvalue1, newvalue);
                siteDE.Properties["ScriptMaps"][i] = siteDE.Properties["ScriptMaps"][i].ToString().Replace(oldvalue2, newvalue);
                siteDE.Properties["ScriptMaps"][i] = siteDE.Properties["ScriptMaps"][i].ToString().Replace(oldvalue3, newvalue);
            }
            siteDE.CommitChanges();
        }
    }
}
