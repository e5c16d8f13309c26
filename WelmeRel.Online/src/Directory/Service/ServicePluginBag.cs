namespace WelmeRel.Online.Directory.Service
{
    /// <summary>
    /// Lightweight description of a <see cref="ServicePlugin"/>
    /// </summary>
    public class ServicePluginBag
    {
        /// <summary>
        /// Immutable once constructed. No property has a setter.
        /// </summary>
        private int m_iID = 0;
        /// <summary>
        /// Description is stored as passed, so it may be null.
        /// </summary>
        private string m_strDescription = null;
        private bool m_bEnabled = false;

        /// <summary>
        /// Instantiates a new ServicePluginBag
        /// </summary>
        /// <param name="iID">ID of the service plugin</param>
        /// <param name="strDescription">Description of the service plugin</param>
        /// <param name="bEnabled">Whether the service plugin is enabled</param>
        public ServicePluginBag(int iID, string strDescription, bool bEnabled)
        {
            m_iID = iID;
            m_strDescription = strDescription;
            m_bEnabled = bEnabled;
        }

        /// <summary>
        /// Gets the ID of the service plugin
        /// </summary>
        public int ID
        {
            get
            {
                return m_iID;
            }
        }

        /// <summary>
        /// Gets the description of the service plugin
        /// </summary>
        public string Description
        {
            get
            {
                return m_strDescription;
            }
        }

        /// <summary>
        /// Gets whether the service plugin is enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return m_bEnabled;
            }
        }
    }
}
