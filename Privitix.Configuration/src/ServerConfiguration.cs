/*
 * Holds the absolute directory paths a server installation uses and hands them out through static
 * getters guarded by a lock. On first use, the static constructor takes the parent of the
 * application domain's base directory as the installation root and builds every other path from it
 * with a fixed relative suffix. ReadConfigurationFile can replace these paths: it clears all
 * fields, then fills them from matching XML elements. Each path getter returns its stored value
 * or, when that is null, the current root joined to its default suffix, so an unset path still
 * follows the root. Every read and write of the path fields goes through one shared lock object,
 * taken with a 15-second wait.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using NLog;

namespace Privitix.Configuration
{
  /// <summary>
  /// The class is static, so one set of paths is shared by the whole application domain and there
  /// is no instance to configure separately.
  /// </summary>
  public static class ServerConfiguration
  {
    /// <summary>
    /// Shared NLog logger. The static constructor and ReadConfigurationFile report path and file
    /// errors here instead of passing them to the caller.
    /// </summary>
    private static Logger m_nlog = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// This one monitor guards all the path fields. Each method here takes it with Monitor.TryEnter
    /// and a 15000 ms wait, and throws an Exception when the wait runs out, so a caller blocked
    /// longer than 15 seconds gets an error instead of waiting forever.
    /// </summary>
    private static object s_lockObject = new object();

    // Absolute paths read from xml config file
    private static string s_strInstallationRootAbsolutePath = null;
    /// <summary>
    /// Null in any of these path fields means not set. Its getter then builds the path from the
    /// installation root and the matching default suffix below.
    /// </summary>
    private static string s_strResourcesAbsolutePath = null;
    private static string s_strLanguagesAbsolutePath = null;
    private static string s_strScriptPluginsAbsolutePath = null;
    private static string s_strDeployPackagesAbsolutePath = null;
    private static string s_strUpgradeDeployPackagesAbsolutePath = null;
    private static string s_strWebControlsAbsolutePath = null;
    private static string s_strIISBinAbsolutePath = null;
    private static string s_strNMEAServiceAbsolutePath = null;
    private static string s_strServicesAbsolutePath = null;
    private static string s_strTempDownloadsAbsolutePath = null;
    private static string s_strPackagesAbsolutePath = null;
    private static string s_strBackupsAbsolutePath = null;
    private static string s_strDeployAbsolutePath = null;

    // Default relative paths from InstallationRootAbsolutePath
    private const string s_strResourcesDefaultRelativePath = @"IIS\Resources";
    /// <summary>
    /// The suffixes nest: Languages and ScriptPlugins sit under the Resources suffix, so a root of
    /// C:\Srv gives C:\Srv\IIS\Resources\Languages.
    /// </summary>
    private const string s_strLanguagesDefaultRelativePath = @"IIS\Resources\Languages";
    private const string s_strScriptPluginsDefaultRelativePath = @"IIS\Resources\ScriptPlugins";
    private const string s_strDeployPackagesDefaultRelativePath = @"Deploy\DeployPackages";
    private const string s_strUpgradeDeployPackagesDefaultRelativePath = @"Deploy\UpgradeDeployPackages";
    private const string s_strWebControlsDefaultRelativePath = @"IIS\WebControls";
    private const string s_strServicesDefaultRelativePath = @"IIS\Services";
    private const string s_strNMEAServiceDefaultRelativePath = @"Privitix NMEA Service";
    private const string s_strPackagesDefaultRelativePath = @"IIS\Packages";
    /// <summary>
    /// This constant has no Default in its name, but it is used like the other defaults, by the
    /// constructor and by TempDownloadsAbsolutePath.
    /// </summary>
    private const string s_strTempDownloadsRelativePath = @"Deploy\TempDownloads";
    private const string s_strBackupsDefaultRelativePath = @"Deploy\Backups";
    /// <summary>
    /// The Deploy suffix is also the first segment of the TempDownloads, Backups, DeployPackages
    /// and UpgradeDeployPackages defaults. Those defaults are therefore subfolders of
    /// DeployAbsolutePath's default.
    /// </summary>
    private const string s_strDeployDefaultRelativePath = @"Deploy";
    private const string s_strIISBinDefaultRelativePath = @"IIS\bin";

    /// <summary>
    /// The runtime runs this once per application domain, before the class is first used. Failures
    /// while finding the root are logged, not rethrown, and the path fields stay null.
    /// </summary>
    static ServerConfiguration()
    {
      // First do single time determination of installation root path (once per application domain)
      try
      {
        try
        {
          // Wait up to 15 seconds for the shared lock. If it is not granted, the else branch
          // throws and the outer catch turns that into a log entry.
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            // BaseDirectory is the folder the application domain loads its assemblies from. The
            // installation root is taken to be one level above it.
            string strAppDomainBaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            m_nlog.Info(string.Format("AppDomain.CurrentDomain.BaseDir was: {0}", AppDomain.CurrentDomain.BaseDirectory));
            // RelativeSearchPath is only logged, for diagnosis; it plays no part in the computed
            // paths.
            if (AppDomain.CurrentDomain.RelativeSearchPath != null)
            {
              m_nlog.Info(string.Format("RelativeSearchPath was: {0}", AppDomain.CurrentDomain.RelativeSearchPath));
            }
            // Remove one subdirectory from the install path to get the absolute installation root path
            DirectoryInfo di = new DirectoryInfo(strAppDomainBaseDirectory);
            // Example: a base directory of C:\Srv\IIS gives the parent C:\Srv, which becomes the
            // root. A base directory at a drive root such as C:\ has no parent, so the code throws
            // and the catch below logs it.
            DirectoryInfo diParent = di.Parent;
            if (diParent == null)
            {
              throw new Exception("Did not find WelmeRelServer installation root directory");
            }
            // FullName gives the parent as an absolute path, and every other path below is built
            // from it.
            s_strInstallationRootAbsolutePath = diParent.FullName;

            // now we can set the remaining directories, which normally are relative to the installation root path
            s_strIISBinAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strIISBinDefaultRelativePath;
            s_strNMEAServiceAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strNMEAServiceDefaultRelativePath;
            s_strResourcesAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strResourcesDefaultRelativePath;
            s_strLanguagesAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strLanguagesDefaultRelativePath;
            s_strScriptPluginsAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strScriptPluginsDefaultRelativePath;
            s_strDeployPackagesAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strDeployPackagesDefaultRelativePath;
            s_strUpgradeDeployPackagesAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strUpgradeDeployPackagesDefaultRelativePath;
            s_strWebControlsAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strWebControlsDefaultRelativePath;
            s_strServicesAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strServicesDefaultRelativePath;
            s_strPackagesAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strPackagesDefaultRelativePath;
            s_strTempDownloadsAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strTempDownloadsRelativePath;
            s_strBackupsAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strBackupsDefaultRelativePath;
            s_strDeployAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strDeployDefaultRelativePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
      catch (Exception e)
      {
        // Only the message is logged. The exception is swallowed, so type initialisation goes on
        // to the logging call below.
        m_nlog.Error("Error while determining server paths. Error message: {0}.", e.Message);
      }

      // Logs the paths through the public getters, so the log shows the effective values, defaults
      // included.
      LogServerConfiguration();

    }

    /// <summary>
    /// Replaces the current paths with values from an XML file. Every field is cleared first, the
    /// root included, so an element missing from the file leaves that path to its getter's
    /// fallback. A file without InstallationRootAbsolutePath makes that getter throw. Values come
    /// from element text, and when an element appears more than once the last one read wins.
    /// </summary>
    public static void ReadConfigurationFile(string strFilePath)
    {
      // Clearing takes and releases the lock on its own, before this method takes the lock again
      // for the read.
      ClearServerConfiguration();

      m_nlog.Info("Reading server configuration values from file path {0}.", strFilePath);
      try
      {
        // Uses the same 15-second wait as elsewhere. On timeout the else branch throws to the
        // caller, because no catch surrounds this level.
        bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
        if (gotLock)
        {
          XmlReader xmlReader = null;

          try
          {
            // XmlReader.Create opens the file at the given path. A missing or malformed file
            // throws here or during Read, and the catch below handles it. Fields read before the
            // error keep their values; the rest stay null after the clear.
            xmlReader = XmlReader.Create(strFilePath);
            while (xmlReader.Read())
            {
              // Only start elements are matched, by local name, so a namespace prefix or the
              // nesting depth of an element makes no difference.
              if (xmlReader.NodeType == XmlNodeType.Element)
              {
                if (xmlReader.LocalName == "InstallationRootAbsolutePath")
                {
                  // ReadString returns the element's text content and moves the reader on. An
                  // empty element yields an empty string, not null, so the getter does not fall
                  // back for that path.
                  s_strInstallationRootAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "ResourcesAbsolutePath")
                {
                  s_strResourcesAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "LanguagesAbsolutePath")
                {
                  s_strLanguagesAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "ScriptPluginsAbsolutePath")
                {
                  s_strScriptPluginsAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "DeployPackagesAbsolutePath")
                {
                  s_strDeployPackagesAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "UpgradeDeployPackagesAbsolutePath")
                {
                  s_strUpgradeDeployPackagesAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "TempDownloadsAbsolutePath")
                {
                  s_strTempDownloadsAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "WebControlsAbsolutePath")
                {
                  s_strWebControlsAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "ServicesAbsolutePath")
                {
                  s_strServicesAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "PackagesAbsolutePath")
                {
                  s_strPackagesAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "BackupsAbsolutePath")
                {
                  s_strBackupsAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "IISBinAbsolutePath")
                {
                  s_strIISBinAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "NMEAServiceAbsolutePath")
                {
                  s_strNMEAServiceAbsolutePath = xmlReader.ReadString();
                }
                else if (xmlReader.LocalName == "Deploy")
                {
                  // This element is matched by the name Deploy, without the AbsolutePath ending
                  // the other element names use.
                  s_strDeployAbsolutePath = xmlReader.ReadString();
                }
              }
            } // while
          }
          catch (Exception e)
          {
            // The error is logged, with the inner exception's message when there is one, and not
            // rethrown, so a bad file leaves a partial configuration in place.
            m_nlog.Error("Error reading absolute paths from local config file : {0} inner exception {1}", e.Message, e.InnerException == null ? "" : e.InnerException.Message);
          }
          finally
          {
            if (xmlReader != null)
            {
              // Close releases the file whether the read finished or failed.
              xmlReader.Close();
            }
          }
        }
        else
        {
          throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
        }
      } // try
      finally
      {
        Monitor.Exit(s_lockObject);
      }

    } // ReadConfigurationFile (string strFilePath)

    /// <summary>
    /// Writes every effective path, one line each. Each line calls a public getter, which takes and
    /// releases the lock by itself, so the lines are separate reads and not one snapshot. The root
    /// line throws when no root is set, which stops the remaining lines.
    /// </summary>
    public static void LogServerConfiguration()
    {
      m_nlog.Info("ServerConfiguration settings.");
      m_nlog.Info("InstallationRootAbsolutePath: {0}", ServerConfiguration.InstallationRootAbsolutePath);
      m_nlog.Info("ResourcesAbsolutePath: {0}", ServerConfiguration.ResourcesAbsolutePath);
      m_nlog.Info("LanguagesAbsolutePath: {0}", ServerConfiguration.LanguagesAbsolutePath);
      m_nlog.Info("ScriptPluginsAbsolutePath: {0}", ServerConfiguration.ScriptPluginsAbsolutePath);
      m_nlog.Info("DeployPackagesAbsolutePath: {0}", ServerConfiguration.DeployPackagesAbsolutePath);
      m_nlog.Info("UpgradeDeployPackagesAbsolutePath: {0}", ServerConfiguration.UpgradeDeployPackagesAbsolutePath);
      m_nlog.Info("WebControlsAbsolutePath: {0}", ServerConfiguration.WebControlsAbsolutePath);
      m_nlog.Info("ServicesAbsolutePath: {0}", ServerConfiguration.ServicesAbsolutePath);
      m_nlog.Info("PackagesAbsolutePath: {0}", ServerConfiguration.PackagesAbsolutePath);
      m_nlog.Info("TempDownloadsAbsolutePath: {0}", ServerConfiguration.TempDownloadsAbsolutePath);
      m_nlog.Info("BackupsAbsolutePath: {0}", ServerConfiguration.BackupsAbsolutePath);
      m_nlog.Info("IISBinAbsolutePath: {0}", ServerConfiguration.IISBinAbsolutePath);
      m_nlog.Info("NMEAServiceAbsolutePath: {0}", ServerConfiguration.NMEAServiceAbsolutePath);
      m_nlog.Info("DeployAbsolutePath: {0}", ServerConfiguration.DeployAbsolutePath);
    } // LogServerConfiguration()

    /// <summary>
    /// Sets every path field, the root included, to null under the lock. After this,
    /// InstallationRootAbsolutePath throws until a root is set again, for example by
    /// ReadConfigurationFile.
    /// </summary>
    public static void ClearServerConfiguration()
    {
      m_nlog.Info("Clearing server configuration values.");
      try
      {
        bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
        if (gotLock)
        {
          s_strInstallationRootAbsolutePath = null;
          s_strResourcesAbsolutePath = null;
          s_strLanguagesAbsolutePath = null;
          s_strScriptPluginsAbsolutePath = null;
          s_strDeployPackagesAbsolutePath = null;
          s_strUpgradeDeployPackagesAbsolutePath = null;
          s_strWebControlsAbsolutePath = null;
          s_strServicesAbsolutePath = null;
          s_strPackagesAbsolutePath = null;
          s_strTempDownloadsAbsolutePath = null;
          s_strBackupsAbsolutePath = null;
          s_strIISBinAbsolutePath = null;
          s_strNMEAServiceAbsolutePath = null;
          s_strDeployAbsolutePath = null;
        }
        else
        {
          throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
        }
      }
      finally
      {
        Monitor.Exit(s_lockObject);
      }
    } // ClearServerConfiguration()

    /// <summary>
    /// This getter has no fallback, unlike the others. It logs and throws when the root is null,
    /// for example after ClearServerConfiguration or after reading a config file without that
    /// element.
    /// </summary>
    public static string InstallationRootAbsolutePath
    {
      get 
      {
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            if (s_strInstallationRootAbsolutePath == null)
            {
              m_nlog.Error("Installation root path is null.");
              throw new Exception("Installation root path is null.");
            }
            return s_strInstallationRootAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Returns the stored path, or the root plus \IIS\bin when the stored path is null; root C:\Srv
    /// gives C:\Srv\IIS\bin. The fallback is built on each call and not stored, so it follows a
    /// later change of the root.
    /// </summary>
    public static string IISBinAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strIISBinAbsolutePath;
            if (strAbsolutePath == null)
            {
              // Reads the root field directly, so the root getter's null check and exception do
              // not apply here.
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strIISBinDefaultRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Same lookup as the other path getters. The default folder sits directly under the root, not
    /// under IIS or Deploy.
    /// </summary>
    public static string NMEAServiceAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strNMEAServiceAbsolutePath;
            if (strAbsolutePath == null)
            {
              // Example: root C:\Srv gives "C:\Srv\Privitix NMEA Service". The space is part of
              // the folder name.
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strNMEAServiceDefaultRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Falls back to the root plus IIS\Resources; root C:\Srv gives C:\Srv\IIS\Resources. The
    /// Languages and ScriptPlugins defaults build on that folder.
    /// </summary>
    public static string ResourcesAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strResourcesAbsolutePath;
            if (strAbsolutePath == null)
            {
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strResourcesDefaultRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Falls back to the root plus IIS\Resources\Languages, built from the root itself and not from
    /// ResourcesAbsolutePath. A Resources path set in the file therefore does not move this
    /// default.
    /// </summary>
    public static string LanguagesAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strLanguagesAbsolutePath;
            if (strAbsolutePath == null)
            {
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strLanguagesDefaultRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Falls back to the root plus IIS\Resources\ScriptPlugins; root C:\Srv gives
    /// C:\Srv\IIS\Resources\ScriptPlugins. Like Languages, it ignores any configured Resources
    /// path.
    /// </summary>
    public static string ScriptPluginsAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strScriptPluginsAbsolutePath;
            if (strAbsolutePath == null)
            {
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strScriptPluginsDefaultRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Falls back to the root plus Deploy\DeployPackages; root C:\Srv gives
    /// C:\Srv\Deploy\DeployPackages, whatever DeployAbsolutePath holds.
    /// </summary>
    public static string DeployPackagesAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strDeployPackagesAbsolutePath;
            if (strAbsolutePath == null)
            {
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strDeployPackagesDefaultRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Falls back to the root plus Deploy\UpgradeDeployPackages, a sibling of the DeployPackages
    /// default under the same Deploy folder.
    /// </summary>
    public static string UpgradeDeployPackagesAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strUpgradeDeployPackagesAbsolutePath;
            if (strAbsolutePath == null)
            {
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strUpgradeDeployPackagesDefaultRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Falls back to the root plus IIS\WebControls; root C:\Srv gives C:\Srv\IIS\WebControls.
    /// </summary>
    public static string WebControlsAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strWebControlsAbsolutePath;
            if (strAbsolutePath == null)
            {
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strWebControlsDefaultRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Falls back to the root plus IIS\Services; root C:\Srv gives C:\Srv\IIS\Services.
    /// </summary>
    public static string ServicesAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strServicesAbsolutePath;
            if (strAbsolutePath == null)
            {
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strServicesDefaultRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Falls back to the root plus IIS\Packages. This is a different folder from
    /// DeployPackagesAbsolutePath, which defaults under Deploy.
    /// </summary>
    public static string PackagesAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strPackagesAbsolutePath;
            if (strAbsolutePath == null)
            {
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strPackagesDefaultRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Falls back to the root plus Deploy\TempDownloads, using the constant whose name lacks
    /// Default; root C:\Srv gives C:\Srv\Deploy\TempDownloads.
    /// </summary>
    public static string TempDownloadsAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strTempDownloadsAbsolutePath;
            if (strAbsolutePath == null)
            {
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strTempDownloadsRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Falls back to the root plus Deploy\Backups; root C:\Srv gives C:\Srv\Deploy\Backups.
    /// </summary>
    public static string BackupsAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strBackupsAbsolutePath;
            if (strAbsolutePath == null)
            {
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strBackupsDefaultRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      }
    }
    /// <summary>
    /// Falls back to the root plus Deploy; root C:\Srv gives C:\Srv\Deploy. In the config file this
    /// value comes from the element named Deploy.
    /// </summary>
    public static string DeployAbsolutePath
    {
      get
      {
        string strAbsolutePath;
        try
        {
          bool gotLock = Monitor.TryEnter(s_lockObject, 15000);
          if (gotLock)
          {
            strAbsolutePath = s_strDeployAbsolutePath;
            if (strAbsolutePath == null)
            {
              strAbsolutePath = s_strInstallationRootAbsolutePath + @"\" + s_strDeployDefaultRelativePath;
            }
            return strAbsolutePath;
          }
          else
          {
            throw new Exception("Could not aquire exclusive lock for accessing server configuration value.");
          }
        }
        finally
        {
          Monitor.Exit(s_lockObject);
        }
      } // get
    }

    /// <summary>
    /// The product version the server reports, e.g. "3.0.0.2583": the version of this assembly,
    /// which is built with the product's version.
    /// </summary>
    public static string ProductVersionStr
    {
      // Version.ToString joins, with dots, the components the assembly version defines. The value
      // comes from assembly metadata, not the path fields, so this getter takes no lock.
      get { return typeof(ServerConfiguration).Assembly.GetName().Version.ToString(); }
    }
  } // class ServerConfiguration
} // namespace Privitix.Configuration
