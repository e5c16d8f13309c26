/*
 * Holds a fixed description of one script file: its URL, language, load order and version, plus a
 * check for whether the URL is local. All values are set by a constructor and the properties have
 * no setters.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Serialization;

namespace Privitix.Web.Script.Plugin
{
    [Serialize]
    public class ScriptFileBag
    {
        [Obsolete("Obsoleted: 2011-03-24 Note: Use constructor including version")]
        public ScriptFileBag(string strUrl, string strLanguage, int iLoadOrder)
            :this(strUrl,strLanguage,iLoadOrder,"0.0.0.0")
        {
        }

        private string m_strUrl = null;
        private string m_strLanguage = null;
        private int m_iLoadOrder = 0;
        private string m_strVersion = null;

        public ScriptFileBag(string strUrl, string strLanguage, int iLoadOrder, string strVersion)
        {
            m_strUrl = strUrl;
            m_strLanguage = strLanguage;
            m_iLoadOrder = iLoadOrder;
            m_strVersion = string.IsNullOrEmpty(strVersion) ? "0.0.0.0" : strVersion;
        }

        /// <summary>
        /// Of the properties, only Url and LoadOrder carry [Serialize].
        /// </summary>
        [Serialize]
        public string Url
        {
            get { return m_strUrl; }
        }

        public bool IsLocalUrl
        {
            get { return !m_strUrl.Contains("://"); }
        }

        public string Language
        {
            get { return m_strLanguage; }
        }

        [Serialize]
        public int LoadOrder
        {
            get { return m_iLoadOrder; }
        }

        public string Version
        {
            get { return m_strVersion; }
        }
    }
}
