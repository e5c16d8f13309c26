namespace WelmeRel.Deploy
{
    /// <summary>
    /// Pairs a server version string with the URL of the package list offered for that version.
    /// </summary>
    public class RepositoryServerVersionBag
    {
        private string m_strVersion = null;
        private string m_strDeployPackagesUrl = null;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="strServerVersion"></param>
        /// <param name="strDeployPackagesUrl"></param>
        public RepositoryServerVersionBag(string strDeployPackagesUrl, string strServerVersion)
        {
            m_strDeployPackagesUrl = strDeployPackagesUrl;
            m_strVersion = strServerVersion;
        }

        /// <summary>
        /// Gets the URL to the (master) list of packages.
        /// </summary>
        public string DeployPackagesUrl
        {
            get { return m_strDeployPackagesUrl; }
            private set { m_strDeployPackagesUrl = value; }
        }

        /// <summary>
        /// Gets the version as a string (example 1.0, 3.5.1.2).
        /// </summary>
        public string VersionString
        {
            get { return m_strVersion; }
            private set { m_strVersion = value; }
        }
    }
}
