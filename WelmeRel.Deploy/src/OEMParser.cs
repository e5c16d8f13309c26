/*
 * Finds an OEM configuration among the XML files in a directory and reads the deploy package name
 * and namespace pairs from it. GetOEMDeployPackagesFromDirectory opens each top-level .xml file
 * and asks IsOEM whether its root element has the expected name and namespace. It stops at the
 * first match, then reopens that file for GetOEMDeployPackages. Both parsers load the whole
 * document with XmlResolver set to null, so external resources are not resolved. A directory that
 * doesn't exist, or one with no matching file, gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using NLog;

namespace WelmeRel.Deploy
{
    public class OEMParser
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        public OEMParser()
        { }

        /// <summary>
        /// Searches the given directory, for a OEM configuration file. If any OEM configuration file is found, it is imported. 
        /// </summary>
        /// <param name="strOEMDirectoryPath">Gets the path to a directory with OEM files to import</param>
        /// <returns></returns>
        public List<OEMDeployPackage> GetOEMDeployPackagesFromDirectory(string strOEMDirectoryPath)
        {
            List<OEMDeployPackage> lstOemDeployPackages = new List<OEMDeployPackage>();

            // A null or empty path throws before any disk access, but a path that doesn't exist is
            // not an error and returns the empty list.
            if (string.IsNullOrEmpty(strOEMDirectoryPath))
            {
                throw new ArgumentException("strOEMDirectoryPath can not be null or empty");
            }

            m_nlog.Info("Searching directory {0} for an OEM XML file {0}", strOEMDirectoryPath);

            DirectoryInfo di = new DirectoryInfo(strOEMDirectoryPath);

            if (di.Exists)
            {
                string strFoundFilePath = null;

                // Only the top directory is searched, and the array is not sorted here. If several
                // OEM files exist, the one imported depends on the order the file system returns
                // them in.
                FileInfo[] files = di.GetFiles("*.xml", SearchOption.TopDirectoryOnly);

                foreach (FileInfo file in files)
                {
                    using (FileStream fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                    {
                        if (IsOEM(fileStream))
                        {
                            strFoundFilePath = file.FullName;
                            // Only the first match is used. The using block closes this stream
                            // before the file is opened again below.
                            break;
                        }
                    }
                }

                if (strFoundFilePath != null)
                {
                    m_nlog.Info("Importing OEM XML file {0}", strFoundFilePath);

                    using (FileStream fileStream = new FileStream(strFoundFilePath, FileMode.Open, FileAccess.Read))
                    {
                        lstOemDeployPackages.AddRange(GetOEMDeployPackages(fileStream));
                    }
                }
            }

            return lstOemDeployPackages;
        }

        /// <summary>
        /// Determines it the file is an OEM configuration file
        /// </summary>
        /// <param name="stream">The file</param>
        /// <returns>true if the file is an OEM configuration file, other false</returns>
        public bool IsOEM(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentException("stream can not be null or empty");
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(stream);
            // The comparison uses the qualified Name, so the root must carry no prefix as well as
            // being in the expected namespace URI.
            return doc.DocumentElement.Name == "DeployOEM" && doc.DocumentElement.NamespaceURI == "http://welmerel.com/xml/oem";
        }

        /// <summary>
        /// Import OEM deploy packages from a stream
        /// </summary>
        /// <param name="stream">The stream to import from</param>
        /// <returns>List of OEM deploy packages</returns>
        public List<OEMDeployPackage> GetOEMDeployPackages(Stream stream)
        {
            List<OEMDeployPackage> lstOemDeployPackage = new List<OEMDeployPackage>();

            if (stream == null)
            {
                throw new ArgumentException("stream can not be null or empty");
            }

            // load the file
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(stream);
            XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(doc.NameTable);
            // The "oem" prefix exists only for these XPath queries. Nodes match by namespace URI,
            // so the prefixes used inside the file don't matter.
            xmlNamespaceManager.AddNamespace("oem", "http://welmerel.com/xml/oem");

            // The path is relative to the root: DeployPackages children, then their DeployPackage
            // children. Unlike IsOEM, this method does not check the root element's name.
            XmlNodeList xmlNodeList = doc.DocumentElement.SelectNodes("oem:DeployPackages/oem:DeployPackage", xmlNamespaceManager);
            if (xmlNodeList != null)
            {
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    string name = null;
                    string namespaze = null;
                    XmlNode xmlNodeName = xmlNode.SelectSingleNode("oem:Name", xmlNamespaceManager);
                    XmlNode xmlNodeNamespace = xmlNode.SelectSingleNode("oem:Namespace", xmlNamespaceManager);

                    if (xmlNodeName != null && xmlNodeNamespace != null)
                    {
                        name = xmlNodeName.InnerText;
                        namespaze = xmlNodeNamespace.InnerText;

                        // An entry missing either child, or with empty text in either, is skipped
                        // without error. Duplicate entries are all added.
                        if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(namespaze))
                        {
                            lstOemDeployPackage.Add(new OEMDeployPackage(name, namespaze));
                        }
                    }
                }
            }

            return lstOemDeployPackage;
        }
    }
}
