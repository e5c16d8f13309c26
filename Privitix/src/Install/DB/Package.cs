/*
 * Reads one package XML file, which names a package and lists its module files, and installs those
 * modules in an order that respects their dependencies. GetPackageModules parses the file once and
 * caches the Module array. Name, CheckDependencies, Install and IsInstalled all go through it, so
 * whichever runs first may throw PackageException or PackageNotFoundException. CheckDependencies
 * and IsInstalled cache only a true result, so a false result is worked out again on the next
 * call.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;


namespace Privitix.Install.DB
{
   public class Package
   {
      private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

      private string m_strPackageFileName;
      private string m_strPkgName;
      private string m_strTargetDB;
      private string m_strPath = "";

      private bool m_bDependenciesOK = false;

      private Module[] m_arrModules = null;

      private string m_strDescription;

      public string Description
      {
         get
         {
            return m_strDescription;
         }
      }

      private bool m_bIsInstalled = false;

      /// <summary>
      /// For example, "C:\pkgs\core.xml" gives the base path "C:\pkgs". strTargetDB is only stored
      /// here and is later passed to each Module.
      /// </summary>
      public Package(string strPackageFileName, string strTargetDB)
      {
         m_bIsInstalled = false;

         if (string.IsNullOrEmpty(strPackageFileName))
            throw new ArgumentException("strPackageFileName is null or empty.", "strPackageFileName");

         m_strPackageFileName = strPackageFileName;

         // A backslash or a slash is a separator. A path with neither leaves the base
         // path empty, so module paths stay relative.
         int nslash = m_strPackageFileName.LastIndexOfAny(new char[] { '\\', '/' });
         if ((nslash >= 0) == true)
         {
            m_strPath = m_strPackageFileName.Substring(0, nslash);
         }

         m_strTargetDB = strTargetDB;
      }


      /// <summary>
      /// Reading Name parses the file on first use. If the Package element has no Name attribute,
      /// the name stays null, and later reads return null without parsing again because the modules
      /// are cached.
      /// </summary>
      public string Name
      {
         get
         {
            if (m_strPkgName is null == true)
            {
               GetPackageModules();
            }
            return m_strPkgName;
         }
      }

      /// <summary>
      /// Works in two passes. The first collects the modules whose CheckDependencies passes against
      /// an empty set and gathers their versions. The second requires every module in the package
      /// to pass against those versions and stops at the first failure. A ModuleException while
      /// reading a version becomes a PackageException.
      /// </summary>
      public bool CheckDependencies()
      {
         if (m_bDependenciesOK == false)
         {
            Module[] arrModules = GetPackageModules();
            ArrayList listModules = new ArrayList();

            ModuleVersion[] arrReady = new ModuleVersion[0];

            // Seeds every module whose dependencies are met with nothing installed.
            foreach (var module in arrModules)
            {
               if (module.CheckDependencies(arrReady) == true)
               {
                  listModules.Add(module);
               }
            }
            Module[] availModules = (Module[])listModules.ToArray(typeof(Module));

            ModuleVersion[] arIsReady = new ModuleVersion[availModules.Length];
            for (int k = 0, n = arIsReady.Length - 1; k <= n; k++)
            {
               try
               {
                  arIsReady[k] = availModules[k].Version;
               }
               catch (ModuleException ex)
               {
                  var err = new PackageException(string.Format("Unable to load package. One depending module reported an error: {0}", ex.Message));
                  m_nlog.ErrorException(err.Message, err);
                  throw err;
               }
            }

            // all moduler i arrModules klarade kolla beroende med
            // alla som ska-installeras i denna omgången, kolla alla moduler
            m_bDependenciesOK = true;
            foreach (Module module in arrModules)
            {
               if (module.CheckDependencies(arIsReady) == false)
               {
                  m_bDependenciesOK = false;
                  break;
               }
            }
         }
         return m_bDependenciesOK;
      }

      /// <summary>
      /// A Privitix.Install.Package element must appear somewhere in the file. The first Package
      /// element supplies the Name attribute, a description child and module children, and each
      /// filepath child of a module names a module file. Element names under Package are matched
      /// case-insensitively; the two tag lookups and the attribute name are not.
      /// </summary>
      public Module[] GetPackageModules()
      {
         if (m_arrModules is null == true)
         {
            XmlDocument xmlPkg = new XmlDocument();
            // With no resolver set, loading does not fetch external DTDs or entities.
            xmlPkg.XmlResolver = null;

            try
            {
               xmlPkg.Load(m_strPackageFileName);
            }
            catch (FileNotFoundException)
            {
               var error = new PackageNotFoundException(string.Format("Unable to find package file {0}", m_strPackageFileName));
               m_nlog.ErrorException(error.Message, error);
               throw error;
            }
            catch (DirectoryNotFoundException)
            {
               var error = new PackageNotFoundException(string.Format("Unable to find package file {0}", m_strPackageFileName));
               m_nlog.ErrorException(error.Message, error);
               throw error;
            }
            catch (Exception ex)
            {
               var err = new PackageException(string.Format("Unable to open package file {0}", m_strPackageFileName), ex);
               m_nlog.ErrorException(err.Message, err);
               throw err;
            }

            XmlNodeList nodeList_tag = null;

            nodeList_tag = xmlPkg.GetElementsByTagName("Privitix.Install.Package");

            if ((nodeList_tag.Count == 0) == true)
            {
               var err = new PackageException("Not an Package File. No <Privitix.Install.Package> element found.");
               m_nlog.ErrorException(err.Message, err);
               throw err;
            }

            nodeList_tag = xmlPkg.GetElementsByTagName("Package");
            if (nodeList_tag.Count < 1)
            {
               var err = new PackageException("No package elements found.");
               m_nlog.ErrorException(err.Message, err);
               throw err;
            }

            // Only the first Package element in the document is read; any others are ignored.
            XmlNode nodePkg = nodeList_tag[0];
            foreach (XmlAttribute attribute in nodePkg.Attributes)
            {
               if (attribute.Name == "Name")
               {
                  m_strPkgName = attribute.InnerText;
               }
            }

            ArrayList listModules = new ArrayList();

            foreach (XmlNode node in nodePkg.ChildNodes)
            {
               if (node.Name.ToLower() == "description")
               {
                  m_strDescription = node.InnerText;
               }

               if (node.Name.ToLower() == "module")
               {
                  foreach (XmlNode nodeModule in node.ChildNodes)
                  {
                     if (nodeModule.Name.ToLower() == "filepath")
                     {
                        Module module = null;
                        try
                        {
                           // Path.Combine returns the filepath unchanged when it is rooted, so
                           // module paths may be absolute or relative to the package's folder. An
                           // empty m_strPath leaves them as written.
                           module = new Module(Path.Combine(m_strPath, nodeModule.InnerText), false, m_strTargetDB);
                        }
                        catch (ModuleException ex)
                        {
                           var err = new PackageException(string.Format("Unable to open a module in the package. The module reported an error: {0}", ex.Message));
                           m_nlog.ErrorException(err.Message, err);
                           throw err;
                        }
                        listModules.Add(module);
                     }
                  }
               }
            }

            m_arrModules = (Module[])listModules.ToArray(typeof(Module));
         }

         return m_arrModules;
      }

      public void Install()
      {
         this.Install(false);
      }

      /// <summary>
      /// bDoNotCreate is only passed on to each Module.Install. Nothing runs when the package
      /// already counts as installed, and a failed CheckDependencies stops the install before any
      /// module is installed.
      /// </summary>
      public void Install(bool bDoNotCreate)
      {
         if (IsInstalled == false)
         {
            if (CheckDependencies() == false)
            {
               var err = new PackageException("This package cannot be installed since somedependent modules are not installed or included in this package.");
               m_nlog.ErrorException(err.Message, err);
               throw err;
            }

            Module[] arrModules = GetPackageModules();
            ArrayList listLeft = new ArrayList();
            foreach (Module module in arrModules)
            {
               listLeft.Add(module.Version.ModuleName);
            }

            int nInstalled = 0;

            // Runs up to one pass per module. Each pass installs, in document order, every
            // remaining module whose own CheckDependencies passes, and drops it from listLeft. For
            // example, with modules [B, A] where B's check passes only once A is installed, pass
            // one installs A and pass two installs B.
            for (int k = 0, n = arrModules.Length - 1; k <= n; k++)
            {
               foreach (Module module in arrModules)
               {
                  if (listLeft.Contains(module.Version.ModuleName) == true && module.CheckDependencies() == true)
                  {
                     module.Install(bDoNotCreate);
                     // The count grows each time a module is installed. Modules installed in an
                     // earlier pass are skipped, so each module is counted once.
                     nInstalled++;
                     listLeft.Remove(module.Version.ModuleName);
                  }
               }
            }

            // Whatever is still in listLeft never passed its check, and each name is quoted, e.g.
            // " 'X'  'Y' ". Nothing here undoes the modules already installed before the
            // exception.
            string[] arrLeft = (string[])listLeft.ToArray(typeof(string));

            string sLeft = "";
            foreach (string s in arrLeft)
            {
               sLeft += string.Format(" '{0}' ", s);
            }

            if (nInstalled < arrModules.Length)
            {
               var err = new PackageException(string.Format("Error installing the package. The module(s) {0} requires dependencies that are available but not referenced in the package-file.", sLeft));
               m_nlog.ErrorException(err.Message, err);
               throw err;
            }
         }
      }

      /// <summary>
      /// Starts from true and clears it at the first module that is not installed. A true result is
      /// kept, so later reads skip the modules. A false result is checked again on each read, which
      /// lets the package report installed after Install runs.
      /// </summary>
      public bool IsInstalled
      {
         get
         {
            if (m_bIsInstalled == false)
            {
               m_bIsInstalled = true;
               Module[] arrModules = GetPackageModules();
               foreach (Module module in arrModules)
               {
                  if (module.IsInstalled == false)
                  {
                     m_bIsInstalled = false;
                     break;
                  }
               }
            }
            return m_bIsInstalled;
         }
      }

      /// <summary>
      /// Returns Name, so this may parse the file and throw.
      /// </summary>
      public override string ToString()
      {
         return Name;
      }
   }
}
