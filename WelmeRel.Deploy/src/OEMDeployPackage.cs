namespace WelmeRel.Deploy
{
    /// <summary>
    /// Immutable pair read from an OEM XML file: display name plus the namespace that identifies
    /// the package.
    /// </summary>
    public class OEMDeployPackage
    {
        private string m_strName;
        private string m_strNamespace;

        /// <summary>
        /// Private parameterless constructor; outside code must always supply both values.
        /// </summary>
        private OEMDeployPackage()
        {
        }

        public OEMDeployPackage(string strName, string strNamespace)
        {
            m_strName = strName;
            m_strNamespace = strNamespace;
        }

        /// <summary>
        /// Gets the (display) name of the deploy package
        /// </summary>
        public string Name
        {
            get { return m_strName; }
        }


        /// <summary>
        /// Gets a namespace uniquely indentyfing a deploy package
        /// </summary>
        public string Namespace
        {
            get { return m_strNamespace; }
        }
    }
}
