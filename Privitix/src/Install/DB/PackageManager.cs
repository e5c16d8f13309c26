/*
 * Finds the package XML files in one folder and splits them into packages that can be installed
 * now and packages that cannot. GetAvailablePackages scans the folder once, drops packages that
 * have a module without support for the target database type, and caches the rest. On every call
 * it then re-filters the cache by IsInstalled and CheckDependencies, and InstallPackages repeats
 * this until nothing is left to install.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;


namespace Privitix.Install.DB
{

   public class PackageManager
   {
      private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

      private string m_strPath;
      private string m_strTargetDB;

      private ArrayList m_listUnavailPkgs = null;
      private ArrayList m_listPackages = null;

      /// <summary>
      /// Path.Combine keeps strPath as given when it is rooted; otherwise the path is taken
      /// relative to the application's base directory.
      /// </summary>
      public PackageManager(string strPath, string strTargetDB)
      {
         m_strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strPath);
         m_strTargetDB = strTargetDB;
      }

      /// <summary>
      /// Each round installs every package that is not installed and whose dependencies pass, then
      /// asks again, because installing one package can let another pass. The loop ends when a
      /// round finds none, and an exception from any Install ends it with that exception.
      /// </summary>
      public static void InstallPackages(string strPath)
      {
         var pkgM = new PackageManager(strPath, Privitix.DAO.DAOFactory.DatabaseType);
         while (true)
         {
            var packages = pkgM.GetAvailablePackages();
            if (packages is null || packages.Length == 0)
            {
               return;
            }

            foreach (Package package in packages)
            {
               package.Install();
            }
         }
      }

      /// <summary>
      /// Calls GetAvailablePackages to fill the unavailable list, which holds packages skipped for
      /// an unsupported database type plus those that failed their dependency check on each call.
      /// </summary>
      public Package[] GetUnavailablePackages()
      {
         GetAvailablePackages();
         return (Package[])m_listUnavailPkgs.ToArray(typeof(Package));
      }

      public Package[] GetAvailablePackages()
      {
         if (m_listPackages is null == true)
         {
            m_listPackages = new ArrayList();
            m_listUnavailPkgs = new ArrayList();

            string[] arrFiles = null;

            try
            {
               arrFiles = System.IO.Directory.GetFiles(m_strPath, "*.xml");
            }
            catch (FileNotFoundException)
            {
               var error = new PackageNotFoundException(string.Format("Unable to find package file {0}", m_strPath));
               m_nlog.ErrorException(error.Message, error);
               throw error;
            }
            catch (DirectoryNotFoundException)
            {
               var error = new PackageNotFoundException(string.Format("Unable to open package. Directory {0} not found", m_strPath));
               m_nlog.ErrorException(error.Message, error);
               throw error;
            }
            catch (Exception ex)
            {
               var err = new PackageException(string.Format("Unable to open package file {0}", m_strPath), ex);
               m_nlog.ErrorException(err.Message, err);
               throw err;
            }

            // One XmlDocument is reused for every file; each Load replaces its contents.
            XmlDocument xmlPkg = new XmlDocument();
            xmlPkg.XmlResolver = null;

            foreach (string strFile in arrFiles)
            {
               // On Windows, a three-letter extension in the search pattern also matches longer
               // extensions, so "*.xml" returns "a.xmlx" as well. This check keeps only names that
               // really end in .xml, ignoring case.
               if ((strFile.EndsWith(".xml", true, System.Globalization.CultureInfo.InvariantCulture)) == false)
               {
                  continue;
               }

               try
               {
                  xmlPkg.Load(strFile);
               }
               catch (Exception ex)
               {
                  var err = new PackageException(string.Format("Unable to open .xml-file: {0}", strFile), ex);
                  throw err;
               }

               XmlNodeList nodes = xmlPkg.GetElementsByTagName("Privitix.Install.Package");
               // XML files without a Privitix.Install.Package element are skipped silently.
               // Building a package parses its modules at once, so a bad module file raises
               // PackageException here and stops the scan.
               if (nodes.Count > 0)
               {
                  var package = new Package(strFile, m_strTargetDB);

                  var bTargetOk = true;
                  var arrModules = package.GetPackageModules();

                  foreach (var module in arrModules)
                  {
                     if (module.Version.SupportsTargetDB(m_strTargetDB) == false)
                     {
                        bTargetOk = false;

                        m_nlog.Info("Not all modules of the database package {0} support the current database type {1}. Skipping this package.", package.Name, m_strTargetDB);

                        m_listUnavailPkgs.Add(package);
                        break;
                     }
                  }

                  if (bTargetOk == true)
                  {
                     m_listPackages.Add(package);
                  }
               }
            }
         }

         // This part runs on every call, cached or not, so the result reflects installs made since
         // the scan.
         var listAvail = new ArrayList();

         foreach (Package package in m_listPackages)
         {
            if (package.IsInstalled == false)
            {
               if (package.CheckDependencies())
               {
                  listAvail.Add(package);
               }
               else
               {
                  m_listUnavailPkgs.Add(package);
               }
            }
         }

         Package[] pkgRet = (Package[])listAvail.ToArray(typeof(Package));

         return pkgRet;
      }

   }
}
