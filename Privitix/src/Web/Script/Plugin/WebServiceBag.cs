using Privitix.Serialization;

namespace Privitix.Web.Script.Plugin
{
    /// <summary>
    /// A web service a script plugin calls (script_service).
    /// </summary>
    [Serialize]
    public class WebServiceBag
    {
        private string m_strUrl = null;
        private string m_strDebugUrl = null;
        private string m_strNamespace = null;
        private string m_strMethod = null;
        private string m_strVersion = null;

        public WebServiceBag(string strUrl, string strDebugUrl, string strNamespace, string strMethod)
            : this(strUrl, strDebugUrl, strNamespace, strMethod, "0.0.0.0")
        {
        }

        public WebServiceBag(string strUrl, string strDebugUrl, string strNamespace, string strMethod, string strVersion)
        {
            m_strUrl = strUrl;
            m_strDebugUrl = strDebugUrl;
            m_strNamespace = strNamespace;
            m_strMethod = strMethod;
            m_strVersion = string.IsNullOrEmpty(strVersion) ? "0.0.0.0" : strVersion;
        }

        [Serialize]
        public string Url
        {
            get { return m_strUrl; }
        }

        /// <summary>
        /// DebugUrl and Version carry no [Serialize] attribute, unlike Url, Namespace and Method.
        /// </summary>
        public string DebugUrl
        {
            get { return m_strDebugUrl; }
        }

        [Serialize]
        public string Namespace
        {
            get { return m_strNamespace; }
        }

        [Serialize]
        public string Method
        {
            get { return m_strMethod; }
        }

        public string Version
        {
            get { return m_strVersion; }
        }
    }
}
