using System;
using System.Collections.Generic;
using Privitix.Serialization;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Serialized by the Privitix serializer; the private setters below exist so it can restore
    /// values on load.
    /// </summary>
    [SerializeAttribute]
    public class RepositoryDeployPackageBag : DeployPackageBase
    {
        private string m_strDownloadUrl = null;
        private string m_strIconUrl = null;
        private string m_strHomepageUrl = null;
        private bool m_bRequiresValidSupport = false;
        private string m_strTargetFramework = null;

        /// <summary>
        /// Default constructor("virtual")
        /// </summary>
        public RepositoryDeployPackageBag()
        { }

        /// <summary>
        /// Constructor with all values
        /// </summary>
        /// <param name="strRepositoryUrl">Url to where the deploy package is downloaded from for install or upgrade</param>
        /// <param name="strName">The name</param>
        /// <param name="strNamespace">The namespace to uniquely identify the deploy package</param>
        /// <param name="strDescription">(Short) description</param>
        /// <param name="strCategory">The name of an category</param>
        /// <param name="lstDeployPackageDependencies">List of dependencies, other deploy packages it relies on.</param>
        /// <param name="strPackageVersion">The version, for example 1.2, 1.0, 3.5.6</param>
        /// <param name="strServerVersion">The version of the server, the lowest version that will install this package, for example 1.2, 1.0, 3.5.6</param>
        /// <param name="strDownloadUrl">Gets the URL to the file to downlaod and install to deploy a package</param>
        /// <param name="strIconUrl">Gets an URL to an icon (.png) to downlaod and to "brand" this plugin</param>
        /// <param name="strHomepageUrl">Gets a URL to a web page with detailed information about this package</param>
        public RepositoryDeployPackageBag(string strRepositoryUrl, string strName, string strNamespace, string strDescription,
                                            string strCategory, string strPackageVersion, string strServerVersion,
                                            string strDownloadUrl, string strIconUrl, string strHomepageUrl,
                                            List<DeployPackageDependency> lstDeployPackageDependencies)
            : this(strRepositoryUrl, strName, strNamespace, strDescription,
                strCategory, strPackageVersion, strServerVersion,
                strDownloadUrl, strIconUrl, strHomepageUrl,
                lstDeployPackageDependencies, false, null, null)
        { 
        }

        /// <summary>
        /// Constructor with all values
        /// </summary>
        /// <param name="strRepositoryUrl">Url to where the deploy package is downloaded from for install or upgrade</param>
        /// <param name="strName">The name</param>
        /// <param name="strNamespace">The namespace to uniquely identify the deploy package</param>
        /// <param name="strDescription">(Short) description</param>
        /// <param name="strCategory">The name of an category</param>
        /// <param name="lstDeployPackageDependencies">List of dependencies, other deploy packages it relies on.</param>
        /// <param name="strPackageVersion">The version, for example 1.2, 1.0, 3.5.6</param>
        /// <param name="strServerVersion">The version of the server, the lowest version that will install this package, for example 1.2, 1.0, 3.5.6</param>
        /// <param name="strDownloadUrl">Gets the URL to the file to downlaod and install to deploy a package</param>
        /// <param name="strIconUrl">Gets an URL to an icon (.png) to downlaod and to "brand" this plugin</param>
        /// <param name="strHomepageUrl">Gets a URL to a web page with detailed information about this package</param>
        /// <param name="bRequiresValidSupport">If an active software maintenance agreement is required</param>
        /// <param name="strTargetFramework">The .Net version required to run the product (locked to server process only, this does not affects the client)</param>
        /// <param name="strPlatformDependencies">The current platform on the server machine (Windows XP)</param>
        public RepositoryDeployPackageBag(string strRepositoryUrl, string strName, string strNamespace, string strDescription,
                                           string strCategory, string strPackageVersion, string strServerVersion,
                                           string strDownloadUrl, string strIconUrl, string strHomepageUrl,
                                           List<DeployPackageDependency> lstDeployPackageDependencies,
                                           bool bRequiresValidSupport, string strTargetFramework, string strPlatformDependencies)
            : base(strName, strNamespace, strDescription, strCategory, strPackageVersion, strServerVersion, lstDeployPackageDependencies, strRepositoryUrl)
        {
            m_strDownloadUrl = strDownloadUrl;
            m_strIconUrl = strIconUrl;            
            m_strHomepageUrl = strHomepageUrl;
            m_bRequiresValidSupport = bRequiresValidSupport;
            m_strTargetFramework = strTargetFramework;
            PlatformDependencies = strPlatformDependencies;
        }

        /// <summary>
        /// Gets the URL to the file to downlaod and install to deploy a package
        /// </summary>
        [SerializeAttribute]
        public string DownloadUrl
        {
            get { return m_strDownloadUrl; }
            private set { m_strDownloadUrl = value; }
        }

        /// <summary>
        /// Gets an URL to an icon (.png) to downlaod and to "brand" this plugin
        /// </summary>
        [SerializeAttribute]
        public string IconUrl
        {
            get { return m_strIconUrl; }
            private set { m_strIconUrl = value; }
        }

        /// <summary>
        /// Gets a URL to a web page with detailed information about this package
        /// </summary>
        [SerializeAttribute]
        public string HomepageUrl
        {
            get { return m_strHomepageUrl; }
            private set { m_strHomepageUrl = value; }
        }

        /// <summary>
        /// Check if a valid support agreement is needed for this plugin
        /// </summary>
        [SerializeAttribute]
        public bool RequiresValidSupport
        {
            get { return m_bRequiresValidSupport; }
            private set { m_bRequiresValidSupport = value; }
        }

        /// <summary>
        /// Gets the .Net version required to use the product (or null if not .Net related)
        /// </summary>
        [SerializeAttribute]
        public String TargetFramework
        {
            get { return m_strTargetFramework; }
            private set{ m_strTargetFramework = value; }        
        }

        /// <summary>
        /// Stored through the auto-property, unlike the other values, which use backing fields.
        /// </summary>
        [SerializeAttribute]
        public string PlatformDependencies { get; private set; }
    }
}
