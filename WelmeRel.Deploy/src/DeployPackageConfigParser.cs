/*
 * Turns deploy package XML into information bags. A package's own XML file becomes one
 * DeployPackageBag, with its file list, install and uninstall steps and dependencies. A repository
 * stream becomes a list of RepositoryDeployPackageBags, and a server-versions stream becomes a
 * list of RepositoryServerVersionBags. Each parser walks a forward-only XmlReader with nested Read
 * loops; most inner loops consume one element's children up to that element's end tag, so the
 * enclosing loop carries on from there. Dependency blocks are read the same way in package and
 * repository XML, and version strings are checked with IsVersionStringValid. File parsing wraps
 * failures in InvalidDataException naming the file, while the stream parsers log and rethrow, and
 * they skip malformed entries rather than failing.
 */
using Privitix.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using WelmeRel;
using Privitix.Configuration;
using NLog;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Contains static methods which parses XML files related to a deploypackage to 
    /// information bags. 
    /// </summary>
    public class DeployPackageConfigParser
    {
        /// <summary>
        /// Shared by all the static parsers. Each catch block logs here before rethrowing or
        /// wrapping, and ParseServerVersionsXml reports dropped Server entries only through this
        /// log.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Parses the settings given in DeployPackage.xml
        /// </summary>
        /// <param name="strXmlFilePath">The configuration file to parse.</param>
        /// <returns>information bag</returns>
        public static DeployPackageBag ParseDeployPackage(String strXmlFilePath)
        {
            // Holds no data: it is replaced after parsing by the list that
            // CreateDeployPackageFileBags builds from the package directory.
            List<DeployPackageFileBag> lstDeployPackageFileBags = new List<DeployPackageFileBag>();
            // Each stays null unless its element appears inside DeployPackage, and a repeated
            // element overwrites the earlier value. Only Name is required afterwards and Namespace
            // gets a fallback, so the rest may reach the bag as null.
            string strName = null, 
                strNamespace = null,
                strCategory = null,
                strDescription = null, 
                strInstallNotes = null, 
                strDeployPackageVersion = null, 
                strServerVersion = null;
            // Set on the first DeployPackage start tag. A second one throws, and the flag still
            // being false after the read makes the method throw as well.
            bool bHasDeployPackageTag = false;
            // These stay null when the file has no Install or Uninstall section and are passed to
            // the bag that way, while an empty Install element gives an empty list instead.
            List<DeployStepBag> lstInstallOperations = null;
            List<DeployStepBag> lstUninstallOperations = null;
            // Starts empty rather than null, so a package without Dependency elements gets an
            // empty dependency list.
            List<DeployPackageDependency> lstDeployPackageDependencies = new List<Deploy.DeployPackageDependency>();

            // These are the same settings in every parser here: no validation, DTD processing not
            // prohibited, and no resolver, so external references are not fetched.
            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.XmlResolver = null;
            xmlSettings.ValidationType = ValidationType.None;
            xmlSettings.ProhibitDtd = false;

            // Created before the try block, so an error raised while creating it is not wrapped by
            // the catch below; once the try starts, the finally clause closes it.
            XmlReader r = XmlReader.Create(strXmlFilePath, xmlSettings);

            // Absolute directory of the xml file. After parsing, its subdirectories are scanned
            // for the package's files.
            string strAbsFileDirectory = new FileInfo(strXmlFilePath).DirectoryName;
            try
            {
                // The DeployPackage element may sit at any depth; nodes read before it, such as
                // the declaration or comments, have no effect.
                while (r.Read())
	            {
		            if (r.NodeType == XmlNodeType.Element && r.LocalName == "DeployPackage")
		            {
		                // A second DeployPackage is seen only after the inner loop has stopped at
		                // the first one's end tag. The exception thrown here is caught below and
		                // wrapped again with the file path.
		                if(bHasDeployPackageTag)
		                {
		                    throw new InvalidDataException(string.Format("Only one deploy package allowed in file {0}",strXmlFilePath));    
		                }

		                bHasDeployPackageTag = true;
		                // Reads the package's children until the DeployPackage end tag. Simple
		                // elements are matched by local name, but Deploy and Dependency blocks are
		                // consumed by their own loops, so the Name inside a Dependency or the
		                // Description of a step never overwrites the package's own values.
		                while (r.Read())
                        {
                            if (r.NodeType == XmlNodeType.Element)
                            {
                                // ReadString returns the element's text, trimmed here. An empty
                                // element gives an empty string, not null, and that still counts
                                // as present for the Name check after parsing.
                                if (r.LocalName == "Name")
                                    strName = r.ReadString().Trim();
                                else if (r.LocalName == "Namespace")
                                    strNamespace = r.ReadString().Trim();
                                else if (r.LocalName == "Category")
                                    strCategory = r.ReadString().Trim();
                                else if (r.LocalName == "Description")
                                    strDescription = r.ReadString().Trim();
                                else if (r.LocalName == "InstallNotes")
                                    strInstallNotes = r.ReadString().Trim();
                                else if (r.LocalName == "PackageVersion")
                                    strDeployPackageVersion = r.ReadString().Trim();
                                else if (r.LocalName == "ServerVersion")
                                    strServerVersion = r.ReadString().Trim();
                                else if (r.LocalName == "Deploy")
                                {
                                    // Consumes the Deploy block up to its end tag.
                                    // ParseDeploySteps reads each section through its own end tag,
                                    // and a repeated Install or Uninstall section replaces the
                                    // earlier list.
                                    while (r.Read())
                                    {
                                        if (r.NodeType == XmlNodeType.Element)
                                        {
                                            if (r.LocalName == "Install")
                                            {
                                                lstInstallOperations = ParseDeploySteps(r, r.LocalName);
                                            }
                                            else if (r.LocalName == "Uninstall")
                                            {
                                                lstUninstallOperations = ParseDeploySteps(r, r.LocalName);
                                            }
                                        }
                                        else if (r.NodeType == XmlNodeType.EndElement && r.LocalName == "Deploy")
                                        {
                                            break;
                                        }
                                    }

                                }
                                else if (r.LocalName == "Dependency")
                                {
                                    // Reset for each Dependency element, so values never carry
                                    // over from one dependency to the next.
                                    string strDependedOnNamespace = null, 
                                        strDependedOnPackageName = null, 
                                        strMinPackageVersion = null,
                                        strMaxPackageVersion = null;
                                    // Stays false when the OnlyIfExists element is missing.
                                    bool bOnlyIfExists = false;

                                    while (r.Read())
                                    {
                                        // Only the text true, in any letter case and after
                                        // trimming, sets OnlyIfExists: "True " gives true, while 1
                                        // or yes leave it false.
                                        if (r.NodeType == XmlNodeType.Element)
                                        {
                                           // Namespace and Name here belong to the depended-on
                                           // package and are read inside this loop, so they do not
                                           // touch the package's own fields.
                                           if (r.LocalName == "Namespace")
                                                strDependedOnNamespace = r.ReadString().Trim();
                                           else if (r.LocalName == "Name")
                                                strDependedOnPackageName = r.ReadString().Trim();
                                           else if (r.LocalName == "MinPackageVersion")
                                                strMinPackageVersion = r.ReadString().Trim();
                                           else if (r.LocalName == "MaxPackageVersion")
                                                strMaxPackageVersion = r.ReadString().Trim();
                                           else if (r.LocalName == "OnlyIfExists")
                                                bOnlyIfExists = r.ReadString().Trim().ToLower() == "true";
                                        }
                                        else if (r.NodeType == XmlNodeType.EndElement)
                                        {
                                            if (r.LocalName == "Dependency")
                                            {
                                                // Checked once the Dependency end tag is reached, so
                                                // element order inside Dependency does not matter.
                                                // Whitespace-only values are empty after Trim and
                                                // fail here, and MaxPackageVersion is optional. A
                                                // failure throws, and the catch below turns it into
                                                // the generic could-not-parse error with this one as
                                                // inner exception.
                                                if (!String.IsNullOrEmpty(strDependedOnNamespace) &&
                                                    !String.IsNullOrEmpty(strDependedOnPackageName) &&
                                                    !String.IsNullOrEmpty(strMinPackageVersion))
                                                {
                                                    // Checked here so that the message names the file;
                                                    // the DeployPackageDependency constructor would
                                                    // otherwise reject the same value with an
                                                    // ArgumentException.
                                                    if (!IsVersionStringValid(strMinPackageVersion))
                                                    {
                                                        throw new InvalidDataException(string.Format(
                                                            "A Dependency tag contained a MinPackageVersion element of wrong version format. Please use the format Major.Minor.Build.Revision, e.g 2.0.5.1418. File: {0}",
                                                            strXmlFilePath));
                                                    }
                                                    // MaxPackageVersion is checked only when given; null
                                                    // means the dependency has no upper bound.
                                                    if (strMaxPackageVersion != null && !IsVersionStringValid(strMaxPackageVersion))
                                                    {
                                                        throw new InvalidDataException(string.Format(
                                                            "A Dependency tag contained a MaxPackageVersion element of wrong version format. Please use the format Major.Minor.Build.Revision, e.g 2.0.5.1418. File: {0}",
                                                            strXmlFilePath));
                                                    }

                                                    // The bag only contains the values needed by the deploy controller, so no need for databaesIDs here. 
                                                    lstDeployPackageDependencies.Add(new DeployPackageDependency(0, 0, strDependedOnPackageName, strDependedOnNamespace, strMinPackageVersion, strMaxPackageVersion, bOnlyIfExists));
                                                }
                                                else
                                                {
                                                    // Reached when Namespace, Name or MinPackageVersion
                                                    // is missing or empty after trimming.
                                                    throw new InvalidDataException(string.Format(
                                                        "A Dependency tag does not contain data that can be parsed into a dependency in file in file {0}",
                                                            strXmlFilePath));
                                                }
                                                // Leaves the reader on the Dependency end tag, so
                                                // the package loop continues with the next sibling.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (r.NodeType == XmlNodeType.EndElement)
                            {
                                // Stops at the package's end tag. The outer loop then keeps
                                // reading, which is how a second DeployPackage element gets
                                // detected.
                                if (r.LocalName == "DeployPackage")
                                {
                                    break;
                                }
                            }
                        }                        
		            }
				}
            }
            catch (Exception ex)
            {
                // Every exception from the read, including the InvalidDataException values thrown
                // above, is logged with its message and inner message. It is then wrapped in a new
                // InvalidDataException that names the file and keeps the original as inner
                // exception.
                string innerMessage = "";
                if (ex.InnerException != null && ex.InnerException.Message != null)
                    innerMessage = ex.InnerException.Message;
                m_nlog.Error("Error when parsing xml file: {0}, InnerException: {1}", ex.Message == null ? "" : ex.Message, innerMessage);
                throw new InvalidDataException(String.Format(
                    "Could not parse xml file {0}", strXmlFilePath), ex);
            }
            finally
            {
                // Runs on success and failure alike, so the file is released before the checks
                // below throw.
                r.Close();
            }
            // These checks run after the reader is closed and outside the try block, so their
            // exceptions reach the caller unwrapped.
            if(!bHasDeployPackageTag)
            {
                throw new InvalidDataException(string.Format("No DeployPackage tag found in file {0}",strXmlFilePath));      
            }
            // Only a missing Name element fails; an empty one yields an empty string and passes.
            if(strName == null)
            {
                throw new InvalidDataException(string.Format("No Name tag found in deploy package file {0}",strXmlFilePath));
            }
            // Falls back to the folder layout for the namespace. For
            // Root\Core\MyPkg\DeployPackage.xml, Directory is MyPkg and its Parent is Core, so the
            // namespace becomes Core.
            if (strNamespace == null)
            {
                FileInfo fi = new FileInfo(strXmlFilePath);
                strNamespace = fi.Directory.Parent.Name;
                m_nlog.Warn("No namespace tag found in deploy package  {0}, using the containing directory's parent directory as namespace: {1}", strXmlFilePath, strNamespace);
            }


            // Needs both Name and Namespace, which is why it runs after the checks above.
            lstDeployPackageFileBags = CreateDeployPackageFileBags(strAbsFileDirectory, strNamespace, strName);

            // Strips the installation root and any slashes at either end. With root C:\Root and
            // file C:\Root\Core\MyPkg\DeployPackage.xml the result is
            // Core\MyPkg\DeployPackage.xml, file name included. A path without the root is kept
            // apart from the slash trimming.
            string strConfigFileDirectoryPath = strXmlFilePath.Replace(ServerConfiguration.InstallationRootAbsolutePath, "").Trim(new char[] { '\\', '/' });

            // The leading 0 and InstallStatus.Uninstalled are the same for every package parsed
            // from a file, and the step lists may be null as noted above.
            return new DeployPackageBag(
                 0,
                 strName,
                 strNamespace,
                 strCategory,
                 strDescription,
                 strInstallNotes,
                 strConfigFileDirectoryPath,
                 strDeployPackageVersion,
                 strServerVersion,
                 lstDeployPackageFileBags,
                 InstallStatus.Uninstalled,
                 null, // InstalledCoreVersion, there are no installed packages at this point. 
                 lstInstallOperations,
                 lstUninstallOperations,
                 lstDeployPackageDependencies);
        }

        /// <summary>
        /// Parses the repository xml data to an enumerable collection of repository information bags. 
        /// If no repository tag exists, the function throws an exception. 
        /// </summary>
        /// <param name="strRepositoryUrl">The url of the repository.</param>
        /// <param name="xmlStream">An stream containing an xml document containing the repository data</param>
        /// <returns>
        /// An enumerable collection of repository information bags which represent deploy packages offered by the repository. 
        /// </returns>
        public static List<RepositoryDeployPackageBag> ParseRepositoryXml(string strRepositoryUrl, Stream xmlStream)
        {
            m_nlog.Trace("Enter");
            // Collects only the packages that pass the mandatory-field check; malformed entries
            // are logged and left out.
            List<RepositoryDeployPackageBag> lstRepositoryDeployPackage = new List<RepositoryDeployPackageBag>();
            // Stays false when the stream has no DeployPackageRepository element, which makes the
            // method throw WelmeRelDeployException after reading.
            bool bHasRepositoryTag = false;
            try
            {
                // Settings and reader are created inside the try here, so errors from creating the
                // reader are also logged by the catch below.
                XmlReaderSettings xmlSettings = new XmlReaderSettings();
                xmlSettings.XmlResolver = null;
                xmlSettings.ValidationType = ValidationType.None;
                xmlSettings.ProhibitDtd = false;

                // With CloseInput left at its default, disposing the reader leaves the caller's
                // stream open.
                using (XmlReader r = XmlReader.Create(xmlStream, xmlSettings))
                {
                    while (r.Read())
                    {
                        if (r.NodeType == XmlNodeType.Element)
                        {
                            if (r.LocalName == "DeployPackageRepository")
                            {
                                if (bHasRepositoryTag)
                                {
                                    throw new InvalidDataException("Only one DeployPackageRepository tag allowed in repository xml");
                                }
                                bHasRepositoryTag = true;
                                // Scans the repository's children and acts only on DeployPackage
                                // start tags; every other node is read past.
                                while (r.Read())
                                {

                                    if (r.NodeType == XmlNodeType.Element && r.LocalName == "DeployPackage")
                                    {
                                        // Each package has its own try block, so a bad entry is
                                        // logged and skipped while the rest of the repository is
                                        // still parsed.
                                        try
                                        {
                                            // Reset for each DeployPackage element. A version or
                                            // DownloadUrl that fails its format check is set back
                                            // to null, so it later shows up as missing.
                                            string strName = null,
                                            strNamespace = null,
                                            strDescription = null,
                                            strCategory = null,
                                            strVersion = null,
                                            strServerVersion = null,
                                            strDownloadUrl = null,
                                            strIconUrl = null,
                                            strHomepageUrl = null,
                                            strTargetFramework = null,
                                            strPlatformDependency = null;
                                            // Stays false unless RequiresValidSupport parses as an
                                            // integer above zero.
                                            bool bRequiresValidSupport = false;
                                            // Per-package list; a package without Dependency
                                            // elements gets an empty list.
                                            List<DeployPackageDependency> lstDependencies = new List<DeployPackageDependency>();
                                            // The branches below test only LocalName, not
                                            // NodeType. Text and whitespace nodes have an empty
                                            // local name and match nothing, and only the
                                            // DeployPackage end tag ends the loop.
                                            while (r.Read())
                                            {
                                                    if (r.LocalName == "Name")
                                                    {
                                                        strName = r.ReadString().Trim();
                                                    }
                                                    else if (r.LocalName == "Namespace")
                                                    {
                                                        strNamespace = r.ReadString().Trim();
                                                    }
                                                    else if (r.LocalName == "Category")
                                                    {
                                                        strCategory = r.ReadString().Trim();
                                                    }
                                                    else if (r.LocalName == "Description")
                                                    {
                                                        strDescription = r.ReadString().Trim();
                                                    }
                                                    else if (r.LocalName == "RequiresValidSupport")
                                                    {
                                                        // Examples: 1 or 5 set the flag, 0 or -2 leave it
                                                        // false, and non-numeric text such as yes fails
                                                        // TryParse and also leaves it false.
                                                        int i = 0;
                                                        bool bSuccess = int.TryParse(r.ReadString().Trim(), out i);
                                                        if (bSuccess)
                                                        {
                                                            if (i > 0)
                                                            {
                                                                bRequiresValidSupport = true;
                                                            }
                                                        }
                                                    }
                                                    else if (r.LocalName == "TargetFramework")
                                                    {
                                                        // TargetFramework, PlatformDependencies, IconUrl and
                                                        // HomepageUrl are optional; each is passed on as
                                                        // read, or as null when absent.
                                                        strTargetFramework = r.ReadString().Trim();
                                                    }
                                                    else if (r.LocalName == "PlatformDependencies")
                                                    {
                                                        strPlatformDependency = r.ReadString().Trim();
                                                    }
                                                    else if (r.LocalName == "PackageVersion")
                                                    {
                                                        // An invalid PackageVersion is logged and nulled
                                                        // rather than thrown, so the mandatory check reports
                                                        // it as Version and the package is skipped. For
                                                        // example, 2.0 and 2.0.5.1418 pass, while 2 or 2.x
                                                        // fail.
                                                        strVersion = r.ReadString().Trim();
                                                        if (!IsVersionStringValid(strVersion))
                                                        {
                                                            m_nlog.Error("PackageVersion '{0}' must match format Major.Minor.Build.Revision, e.g 2.0.5.1418.", strVersion);
                                                            strVersion = null;
                                                        }
                                                    }
                                                    else if (r.LocalName == "ServerVersion")
                                                    {
                                                        strServerVersion = r.ReadString().Trim();
                                                        if (!IsVersionStringValid(strServerVersion))
                                                        {
                                                            m_nlog.Error("ServerVersion '{0}' must match format Major.Minor.Build.Revision, e.g 2.0.5.1418.", strServerVersion);
                                                            strServerVersion = null;
                                                        }
                                                    }
                                                    else if (r.LocalName == "DownloadUrl")
                                                    {
                                                        // Takes the text after the last slash, then the text
                                                        // after its last dot, and compares it with zip
                                                        // ignoring case. A URL ending in /A.ZIP is kept. One
                                                        // ending in /get?id=5 has no dot, so the whole
                                                        // segment is compared and fails; the URL is nulled
                                                        // and the package is later dropped.
                                                        strDownloadUrl = r.ReadString().Trim();
                                                        // Verify that DownloadUrl points to a zip file.. 
                                                        string[] arrUrlParts = strDownloadUrl.Split(new char[] { '/' });
                                                        if (arrUrlParts.Length > 0)
                                                        {
                                                            string strFileName = arrUrlParts[arrUrlParts.Length - 1];

                                                            string[] arrFileNameParts = strFileName.Split(new char[] { '.' });
                                                            if (String.Compare(arrFileNameParts[arrFileNameParts.Length - 1], "zip", true) != 0)
                                                            {
                                                                m_nlog.Error("RepositoryUrl '{0}' must point to a zip file.", strDownloadUrl);
                                                                strDownloadUrl = null;
                                                            }
                                                        }
                                                    }
                                                    else if (r.LocalName == "IconUrl")
                                                    {
                                                        strIconUrl = r.ReadString().Trim();
                                                    }
                                                    else if (r.LocalName == "HomepageUrl")
                                                    {
                                                        strHomepageUrl = r.ReadString().Trim();
                                                    }
                                                    else if (r.LocalName == "Dependency")
                                                    {
                                                        // Reset for each Dependency element of this package.
                                                        string strDependedOnNamespace = null,
                                                                        strDependedOnPackageName = null,
                                                                        strMinPackageVersion = null,
                                                                        strMaxPackageVersion = null;
                                                        bool bOnlyIfExists = false;

                                                        // Works the same way as in ParseDeployPackage, but
                                                        // the messages carry no file name, and any exception
                                                        // here only skips the current package.
                                                        while (r.Read())
                                                        {
                                                            if (r.NodeType == XmlNodeType.Element)
                                                            {
                                                                if (r.LocalName == "Namespace")
                                                                {
                                                                    strDependedOnNamespace = r.ReadString().Trim();
                                                                }
                                                                else if (r.LocalName == "Name")
                                                                {
                                                                    strDependedOnPackageName = r.ReadString().Trim();
                                                                }
                                                                else if (r.LocalName == "MinPackageVersion")
                                                                {
                                                                    strMinPackageVersion = r.ReadString().Trim();
                                                                }
                                                                else if (r.LocalName == "MaxPackageVersion")
                                                                {
                                                                    strMaxPackageVersion = r.ReadString().Trim();
                                                                }
                                                                else if (r.LocalName == "OnlyIfExists")
                                                                {
                                                                    // Only true, in any letter case and after trimming,
                                                                    // sets the flag.
                                                                    bOnlyIfExists = r.ReadString().Trim().ToLower() == "true";
                                                                }
                                                            }
                                                            else if (r.NodeType == XmlNodeType.EndElement)
                                                            {
                                                                if (r.LocalName == "Dependency")
                                                                {
                                                                    // Evaluated at the Dependency end tag. A missing
                                                                    // Namespace, Name or MinPackageVersion throws, and
                                                                    // the per-package catch turns that into a logged
                                                                    // skip of the whole package.
                                                                    if (!String.IsNullOrEmpty(strDependedOnNamespace) &&
                                                                        !String.IsNullOrEmpty(strDependedOnPackageName) &&
                                                                        !String.IsNullOrEmpty(strMinPackageVersion))
                                                                    {
                                                                        if (!IsVersionStringValid(strMinPackageVersion))
                                                                        {
                                                                            throw new InvalidDataException(
                                                                                "A Dependency tag contained a MinPackageVersion element of wrong version format. Please use the format Major.Minor.Build.Revision, e.g 2.0.5.1418");
                                                                        }
                                                                        if (strMaxPackageVersion != null && !IsVersionStringValid(strMaxPackageVersion))
                                                                        {
                                                                            throw new InvalidDataException(string.Format(
                                                                                "A Dependency tag contained a MaxPackageVersion element of wrong version format. Please use the format Major.Minor.Build.Revision, e.g 2.0.5.1418"));
                                                                        }

                                                                        // The bag only contains the values needed by the deploy controller, so no need for databaesIDs here. 
                                                                        lstDependencies.Add(new DeployPackageDependency(0, 0, strDependedOnPackageName, strDependedOnNamespace, strMinPackageVersion, strMaxPackageVersion, bOnlyIfExists));
                                                                    }
                                                                    else
                                                                    {
                                                                        throw new InvalidDataException(
                                                                            "A Dependency tag does not contain data that can be parsed into a dependency");
                                                                    }
                                                                    // Leaves the reader on the Dependency end tag, so
                                                                    // the package loop resumes with the next field.
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                // This causes the loop to break 
                                                else if (r.NodeType == XmlNodeType.EndElement)
                                                {
                                                    // The mandatory fields are Name, Namespace,
                                                    // Category, PackageVersion, ServerVersion and
                                                    // DownloadUrl; Description and IconUrl are optional
                                                    // as well.
                                                    if (r.LocalName == "DeployPackage")
                                                    {
                                                        // Check that mandatory tags were found (strHomepageUrl, strTargetFramework, strPlatformDependency and bRequiresValidSupport does not count as mandatory)
                                                        bool bAllMandatoryTagsFound = true;
                                                        // Collects the labels of missing fields. With Name
                                                        // and PackageVersion missing it builds
                                                        // "Name,Version,", and TrimEnd turns that into
                                                        // "Name,Version" for the exception message.
                                                        string strError = "";
                                                        if (strName == null)
                                                        {
                                                            bAllMandatoryTagsFound = false;
                                                            strError += "Name" + ",";
                                                        }
                                                        if (strNamespace == null)
                                                        {
                                                            bAllMandatoryTagsFound = false;
                                                            strError += "Namespace" + ",";
                                                        }
                                                        if (strCategory == null)
                                                        {
                                                            bAllMandatoryTagsFound = false;
                                                            strError += "Category" + ",";
                                                        }
                                                        if (strVersion == null)
                                                        {
                                                            bAllMandatoryTagsFound = false;
                                                            strError += "Version" + ",";
                                                        }
                                                        if (strServerVersion == null)
                                                        {
                                                            bAllMandatoryTagsFound = false;
                                                            strError += "ServerVersion" + ",";
                                                        }
                                                        if (strDownloadUrl == null)
                                                        {
                                                            bAllMandatoryTagsFound = false;
                                                            strError += "DownloadUrl" + ",";
                                                        }

                                                        if (bAllMandatoryTagsFound)
                                                        {
                                                            // Every package from this stream gets the same
                                                            // strRepositoryUrl that the caller passed in.
                                                            lstRepositoryDeployPackage.Add(new RepositoryDeployPackageBag(
                                                                strRepositoryUrl,
                                                                strName,
                                                                strNamespace,
                                                                strDescription,
                                                                strCategory,
                                                                strVersion,
                                                                strServerVersion,
                                                                strDownloadUrl,
                                                                strIconUrl,
                                                                strHomepageUrl,
                                                                lstDependencies,
                                                                bRequiresValidSupport,
                                                                strTargetFramework,
                                                                strPlatformDependency));
                                                        }
                                                        else
                                                        {
                                                            strError = strError.TrimEnd(new char[] { ',' });
                                                            // Caught by the per-package handler below, so the
                                                            // missing fields are logged and parsing continues
                                                            // with the next DeployPackage.
                                                            throw new InvalidDataException("Missing data or data not of required type: " + strError);
                                                        }
                                                        // Ends this package's loop on its end tag; the
                                                        // repository loop then looks for the next
                                                        // DeployPackage.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // When the exception comes from inside a Dependency
                                            // block, the reader is still within the package. The
                                            // repository loop then reads past the remaining
                                            // fields, because it reacts only to DeployPackage
                                            // start tags.
                                            m_nlog.Error("Exception while creating a deploy package from repository meta (skipping the deploy package): {0}", ex.ToString());
                                        }
                                    }
                                }
                            }
                        }
                        else if (r.NodeType == XmlNodeType.EndElement)
                        {
                            if (r.LocalName == "DeployPackageRepository")
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike ParseDeployPackage, the original exception is logged and rethrown rather
                // than wrapped; exceptions from single packages never reach this point.
                string innerMessage = "";
                if (ex.InnerException != null && ex.InnerException.Message != null)
                    innerMessage = ex.InnerException.Message;
                m_nlog.Error("Error when parsing xml stream: {0}, InnerException: {1}", ex.Message == null ? "" : ex.Message, innerMessage);
                throw ex;
            }

            // A stream that has the repository tag but no valid packages returns an empty list;
            // only a missing tag is an error.
            if (!bHasRepositoryTag)
            {
                m_nlog.Error("No DeployPackageRepository tag in xml stream");
                throw new WelmeRelDeployException("No DeployPackageRepository tag in xml stream");
            }

            return lstRepositoryDeployPackage;
        }


        /// <summary>
        /// Parses the server versions xml data to an enumerable collection of RepositoryServerVersionBags. 
        /// </summary>
        /// <param name="strRepositoryUrl">The URL of the repository.</param>
        /// <param name="xmlStream">An stream containing an xml document containing the server versions data</param>
        /// <returns>
        /// An enumerable collection of RepositoryServerVersionBag which represent information about server versions that can be updated to. 
        /// </returns>
        public static List<RepositoryServerVersionBag> ParseServerVersionsXml(string strRepositoryUrl, Stream xmlStream)
        {
            // Receives one bag per Server element that has both a valid ServerVersion and a
            // DeployPackagesUrl.
            List<RepositoryServerVersionBag> lstRepositoryServerVersion = new List<RepositoryServerVersionBag>();
            // Tracks the ServerVersions element, despite the name it shares with the repository
            // parser's flag.
            bool bHasRepositoryTag = false;
            try
            {
                XmlReaderSettings xmlSettings = new XmlReaderSettings();
                xmlSettings.XmlResolver = null;
                xmlSettings.ValidationType = ValidationType.None;
                xmlSettings.ProhibitDtd = false;

                // Disposing the reader leaves the caller's stream open, since CloseInput keeps its
                // default.
                using (XmlReader r = XmlReader.Create(xmlStream, xmlSettings))
                {
                    while (r.Read())
                    {
                        if (r.NodeType == XmlNodeType.Element)
                        {
                            if (r.LocalName == "ServerVersions")
                            {
                                if (bHasRepositoryTag)
                                {
                                    throw new InvalidDataException("Only one ServerVersions tag allowed in repository xml");
                                }
                                bHasRepositoryTag = true;
                                while (r.Read())
                                {

                                    if (r.NodeType == XmlNodeType.Element && r.LocalName == "Server")
                                    {
                                        // Reset for each Server element, so an entry never
                                        // inherits values from the one before it.
                                        string strServerVersion = null,
                                            strDeployPackagesDownloadUrl = null;

                                        // As in the repository parser, the branches test LocalName
                                        // alone, and only the Server end tag ends the loop.
                                        while (r.Read())
                                        {
                                            if (r.LocalName == "ServerVersion")
                                            {
                                                // An invalid version is logged and set to null, so
                                                // the entry is then dropped as incomplete.
                                                strServerVersion = r.ReadString().Trim();
                                                if (!IsVersionStringValid(strServerVersion))
                                                {
                                                    m_nlog.Error("ServerVersion '{0}' must match format Major.Minor.Build.Revision, e.g 2.0.5.1418.", strServerVersion);
                                                    strServerVersion = null;
                                                }
                                            }
                                            else if (r.LocalName == "DeployPackagesUrl")
                                            {
                                                // Taken as read, with no format check, unlike
                                                // DownloadUrl in repository packages.
                                                strDeployPackagesDownloadUrl = r.ReadString().Trim();
                                            }
                                                // This causes the loop to break 
                                            else if (r.NodeType == XmlNodeType.EndElement)
                                            {
                                                if (r.LocalName == "Server")
                                                {
                                                    // Check that mandatory tags were found
                                                    bool bAllMandatoryTagsFound = true;
                                                    // With both fields missing, the message lists
                                                    // ServerVersion,DeployPackagesUrl once the trailing
                                                    // comma is trimmed.
                                                    string strError = "";
                                                    if (strServerVersion == null)
                                                    {
                                                        bAllMandatoryTagsFound = false;
                                                        strError += "ServerVersion" + ",";
                                                    }
                                                    if (strDeployPackagesDownloadUrl == null)
                                                    {
                                                        bAllMandatoryTagsFound = false;
                                                        strError += "DeployPackagesUrl" + ",";
                                                    }

                                                    if (bAllMandatoryTagsFound)
                                                    {
                                                        lstRepositoryServerVersion.Add(new RepositoryServerVersionBag(
                                                            strDeployPackagesDownloadUrl,
                                                            strServerVersion));
                                                    }
                                                    else
                                                    {
                                                        strError = strError.TrimEnd(new char[] { ',' });
                                                        // An incomplete Server entry is only logged and
                                                        // skipped. There is no per-entry try block, so an
                                                        // exception inside an entry goes to the outer catch
                                                        // and ends the whole parse.
                                                        m_nlog.Error("Could not create server version bag because of missing data or data of wrong format. Missing data: " + strError);
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (r.NodeType == XmlNodeType.EndElement)
                        {
                            if (r.LocalName == "ServerVersions")
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string innerMessage = "";
                if (ex.InnerException != null && ex.InnerException.Message != null)
                    innerMessage = ex.InnerException.Message;
                m_nlog.Error("Error when parsing xml stream: {0}, InnerException: {1}", ex.Message == null ? "" : ex.Message, innerMessage);
                // Logs and rethrows the exception raised during the read.
                throw ex;
            }

            if (!bHasRepositoryTag)
            {
                m_nlog.Error("No ServerVersions tag in xml stream");
                // Throws a plain Exception here, not WelmeRelDeployException as the repository
                // parser does, so callers catching only that type miss this case.
                throw new Exception("No ServerVersions tag in xml stream");
            }

            // Empty when the ServerVersions element holds no complete Server entries.
            return lstRepositoryServerVersion;
        }


        /// <summary>
        /// Parses the install steps of the deploy package file.
        /// </summary>
        /// <param name="strXmlFilePath"></param>
        /// <returns></returns>
        public static List<DeployStepBag> ParseInstallSteps(String strXmlFilePath)
        {
            // Opens and reads the package file on its own, separately from ParseDeployPackage.
            return ParseDeploySteps(strXmlFilePath, "Install");
        }

        /// <summary>
        /// Parses the uninstall steps of the deploy package file.
        /// </summary>
        /// <param name="strXmlFilePath"></param>
        /// <returns></returns>
        public static List<DeployStepBag> ParseUninstallSteps(String strXmlFilePath)
        {
            // Reads the Uninstall section the same way, opening the file again.
            return ParseDeploySteps(strXmlFilePath, "Uninstall");
        }

        #region private static functions
        /// <summary>
        /// Finds the DeployPackage element and passes each element named strXmlElementName to the
        /// reader-based overload. When the name occurs more than once the last list wins, and with
        /// none the result is an empty list.
        /// </summary>
        private static List<DeployStepBag> ParseDeploySteps(String strXmlFilePath, string strXmlElementName)
        {
            List<DeployStepBag> lstOperations = new List<DeployStepBag>();
            bool bHasDeployPackageTag = false;

            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.XmlResolver = null;
            xmlSettings.ValidationType = ValidationType.None;
            xmlSettings.ProhibitDtd = false;

            // Opened before the try block and closed in the finally clause, as in
            // ParseDeployPackage.
            XmlReader r = XmlReader.Create(strXmlFilePath, xmlSettings);
            try
            {
                while (r.Read())
                {
                    if (r.NodeType == XmlNodeType.Element && r.LocalName == "DeployPackage")
                    {
                        if (bHasDeployPackageTag)
                        {
                            throw new InvalidDataException(string.Format("Only one deploy package allowed in file {0}", strXmlFilePath));
                        }
                        bHasDeployPackageTag = true;
                        // Walks the package's descendants and hands each matching section to the
                        // reader-based overload.
                        while (r.Read())
                        {
                            if (r.NodeType == XmlNodeType.Element)
                            {
                                if (r.LocalName == strXmlElementName)
                                    lstOperations = ParseDeploySteps(r, r.LocalName);
                            }
                            else if (r.NodeType == XmlNodeType.EndElement)
                            {
                                if (r.LocalName == strXmlElementName)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and wrapped in an InvalidDataException naming the file, the
                // same as in ParseDeployPackage.
                string innerMessage = "";
                if (ex.InnerException != null && ex.InnerException.Message != null)
                    innerMessage = ex.InnerException.Message;
                m_nlog.Error("Error when parsing xml file: {0}, InnerException: {1}", ex.Message == null ? "" : ex.Message, innerMessage);
                throw new InvalidDataException(String.Format(
                    "Could not parse xml file {0}", strXmlFilePath), ex);
            }
            finally
            {
                r.Close();
            }
            return lstOperations;
        }

        /// <summary>
        /// Expects the reader positioned on the start tag named strXmlNodeName and reads until its
        /// end tag; an empty element such as &lt;Install/&gt; has no end tag, so it gives an
        /// empty list.
        /// </summary>
        private static List<DeployStepBag> ParseDeploySteps(XmlReader xmlReader, string strXmlNodeName)
        {
            // Starts empty; steps are added in document order, one per Execute element.
            List<DeployStepBag> lstOperations = new List<DeployStepBag>();
            DeployStepBuilder builder = null;
            // Returning here keeps the read loop from consuming the siblings that follow the empty
            // element.
            if (xmlReader.IsEmptyElement)
                return lstOperations;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    // Only Execute children become steps; other elements inside the section are
                    // read past.
                    if (xmlReader.LocalName == "Execute")
                    {
                        // A fresh builder per step, so Description and Parameters never carry over
                        // to the next one.
                        builder = new DeployStepBuilder();

                        // The op attribute names the operation. If Execute has other attributes
                        // but no op, GetAttribute returns null and the name is set to null.
                        if (xmlReader.HasAttributes)
                        {
                            string strOperationName = xmlReader.GetAttribute("op");
                            builder.Name = strOperationName;
                        }
                        // A self-closing Execute element has no end tag, so it is completed at
                        // once with no description or parameters.
                        if (xmlReader.IsEmptyElement)
                        {
                            lstOperations.Add(builder.ToBag());
                        }
                        else
                        {
                            // Reads the step's children until the Execute end tag.
                            while (xmlReader.Read())
                            {
                                if (xmlReader.NodeType == XmlNodeType.Element)
                                {
                                    // This Description belongs to the step; a repeated one
                                    // replaces the earlier text.
                                    if (xmlReader.LocalName == "Description")
                                        builder.Description = xmlReader.ReadString().Trim();
                                    else if (xmlReader.LocalName == "Parameter")
                                    {
                                        // A Parameter element without attributes is skipped. When
                                        // only one of key or value is present, the missing one is
                                        // passed as null.
                                        if (xmlReader.HasAttributes)
                                        {
                                            string strKey = xmlReader.GetAttribute("key");
                                            string strValue = xmlReader.GetAttribute("value");
                                            builder.Parameters.Add(new WelmeRel.Deploy.Operation.DeployOperationParameter(strKey, strValue));
                                        }
                                    }

                                }
                                else if (xmlReader.NodeType == XmlNodeType.EndElement)
                                {
                                    // The step is added only on reaching the Execute end tag,
                                    // after all its Description and Parameter children are read.
                                    if (xmlReader.LocalName == "Execute")
                                    {
                                        lstOperations.Add(builder.ToBag());
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (xmlReader.NodeType == XmlNodeType.EndElement)
                {
                    // Stops on the section's end tag and leaves the reader there for the caller.
                    if (xmlReader.LocalName == strXmlNodeName)
                    {
                        break;
                    }
                }
            }
            return lstOperations;
        }

        /// <summary>
        /// The parameters are all assumed to be not null. 
        /// </summary>
        /// <param name="strConfigFileDirectoryPath"></param>
        /// <param name="strDeployPackageNamespace"></param>
        /// <param name="strDeployPackageName"></param>
        /// <returns></returns>
        private static List<DeployPackageFileBag> CreateDeployPackageFileBags(string strConfigFileDirectoryPath, string strDeployPackageNamespace, string strDeployPackageName)
        {
            // One bag per file found below the package directory.
            List<DeployPackageFileBag> lstDeployPackageFileInfoBags = new List<DeployPackageFileBag>();

            // Get all subdirectories: 
            DirectoryInfo deployPackageDirInfo = new DirectoryInfo(strConfigFileDirectoryPath);

            // Files lying directly in the package directory, such as the xml file itself, are not
            // added, because only its subdirectories are scanned.
            List<string> dirList = new List<string>();
            foreach (DirectoryInfo subDirInfo in deployPackageDirInfo.GetDirectories())
            {
                // Add all files recursively. 
                dirList.AddRange(FS.FindFiles(subDirInfo.FullName));
            }

            // Worked case with installation root C:\Root and package directory C:\Root\Core\MyPkg.
            // For C:\Root\Core\MyPkg\bin\x\f.dll the local directory is bin\x, the file name is
            // f.dll and the root-relative path is Core\MyPkg\bin\x\f.dll.
            foreach (string strFilePath in dirList)
            {
                string strFileDirectory = System.IO.Path.GetDirectoryName(strFilePath);
                string strFileName = System.IO.Path.GetFileName(strFilePath);
                // Replace removes every occurrence of the package directory, then slashes at both
                // ends are trimmed; a file one level down, in bin, gets bin.
                string strLocalPackageFileDirectoryPath = strFileDirectory.Replace(strConfigFileDirectoryPath, "").Trim(new char[] { '\\', '/' });
                string str = strFilePath.Replace(ServerConfiguration.InstallationRootAbsolutePath, "").Trim(new char[] { '\\', '/' });

                // The zero values and the two false flags are the same for every bag built here.
                DeployPackageFileBag deployFileBag = new DeployPackageFileBag(0,
                    str,
                    strLocalPackageFileDirectoryPath,
                    strFileName,
                    false,
                    false,
                    0);

                lstDeployPackageFileInfoBags.Add(deployFileBag);
            }
            return lstDeployPackageFileInfoBags;
        }

        /// <summary>
        /// Verifies that the version string was a valid. Supports both major.minor and major.minor.revision and major.minor.revision.build
        /// </summary>
        private static bool IsVersionStringValid(string strVersion)
        {
            // Checked with System.Version, which accepts two to four dot-separated non-negative
            // integers. A null, an empty string, a single number such as 2, or text such as 2.x
            // makes the constructor throw, and the method returns false.
            bool bVerValid = false;

            try
            {
                // The parsed Version is discarded; only whether construction succeeded matters.
                Version version = new Version(strVersion);
                bVerValid = true;
            }
            catch (Exception)
            {
                // Nothing.. Exception means verion in the file was not in the correct format
                bVerValid = false;
            }

            return bVerValid;
        }
        #endregion
    }
}
