using System.Collections.Generic;
using Privitix.Serialization;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Abstract class containing properties that are common for DeployPackageBag and RepositoryDeployPackageBag 
    /// </summary>
    [Serialize]
    public abstract class DeployPackageBase
    {
        #region JSON Serialized properties
        // Properties are part of BaseClass so that they can be shared between the clientbinaries and LocalDeployPackages. 
        [Serialize]
        public string Name
        {
            get { return m_strName; }
            protected set { m_strName = value; }
        }

        [Serialize]
        public string Namespace
        {
            get { return m_strNamespace; }
            protected set { m_strNamespace = value; }
        }

        [Serialize]
        public string Category
        {
            get { return m_strCategory; }
            protected set { m_strCategory = value; }
        }

        [Serialize]
        public string Description
        {
            get { return m_strDescription; }
            protected set { m_strDescription = value; }
        }

        [Serialize]
        public string PackageVersionString
        {
            get { return m_strPackageVersion; }
            protected set { m_strPackageVersion = value; }
        }

        [Serialize]
        public string ServerVersionString
        {
            get { return m_strServerVersion; }
            protected set { m_strServerVersion = value; }
        }

        [Serialize]
        public List<DeployPackageDependency> DeployPackageDependencies
        {
            get { return m_lstDeployPackageDependencies; }
            protected set { m_lstDeployPackageDependencies = value; }
        }

        [Serialize]
        public string RepositoryUrl
        {
            get { return m_strRepositoryUrl; }
            protected set { m_strRepositoryUrl = value; }
        }
        #endregion

        #region Variables
        private string m_strName = null;
        private string m_strNamespace = null;
        private string m_strDescription = null;
        private string m_strPackageVersion = null;
        private string m_strServerVersion = null;
        private string m_strCategory = null;
        private List<DeployPackageDependency> m_lstDeployPackageDependencies = null;
        private string m_strRepositoryUrl = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs an instance of the DeployPackageBase class. 
        /// </summary>
        public DeployPackageBase()
        {
        }

        /// <summary>
        /// Constructs an instance of the DeployPackageBase class. 
        /// </summary>
        public DeployPackageBase(string strName, string strNamespace, string strDescription, string strCategory, string strPackageVersion, string strServerVersion, List<DeployPackageDependency> lstDeployPackageDependencies, string strRepositoryUrl)
        {
            m_strName = strName;
            m_strNamespace = strNamespace;
            m_strDescription = strDescription;
            m_strCategory = strCategory;
            m_strPackageVersion = strPackageVersion != null ? strPackageVersion : "0.0.0.0";
            // Same default as the package version, so a package with no declared server version
            // still parses with new Version.
            m_strServerVersion = strServerVersion != null ? strServerVersion : "0.0.0.0";
            m_lstDeployPackageDependencies = lstDeployPackageDependencies;
            m_strRepositoryUrl = strRepositoryUrl;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The checksum returned can be used to check for changes to a package and the package's dependencies.
        /// </summary>
        /// <returns></returns>
        public virtual string CreateCheckSum()
        {
            // Dependencies are folded into one string first, so their order matters: the same
            // dependencies in a different order give a different checksum.
            int iDependencySum = 0;
            string moo = "";
            if(DeployPackageDependencies != null)
            {
                foreach (DeployPackageDependency dep in DeployPackageDependencies)
                {
                    moo += dep.ToString();
                }
            }
            // With no dependencies the hash of the empty string is still mixed in, so the result
            // is stable for packages without dependencies.
            iDependencySum += moo.GetHashCode();
            // Throws NullReferenceException if Name, Namespace, Category or Description is null;
            // the parameterless constructor leaves all of them null.
            int iCheckSum = (Name.GetHashCode() ^
                Namespace.GetHashCode() ^
                Category.GetHashCode() ^
                Description.GetHashCode() ^
                PackageVersionString.GetHashCode() ^
                ServerVersionString.GetHashCode() ^
                iDependencySum);
            // String.GetHashCode is not guaranteed stable across runtimes, so compare these checksums
            // only between processes on the same runtime (the site and the service it deploys to).
            return iCheckSum.ToString();
        }
        #endregion
    }
}
