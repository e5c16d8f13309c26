/*
 * Links a ScriptPluginBag to one application by recording the application's ID, its name and
 * whether the plugin is enabled for it. The class and all four properties carry [Serialize].
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Serialization;

namespace Privitix.Web.Script.Plugin
{
    [Serialize]
    public class ScriptPluginApplicationBag
    {
        private ScriptPluginBag m_pluginBag = null;
        private int m_iAppID = 0;
        private string m_strAppName = null;
        private bool m_bEnabled = false;

        /// <summary>
        /// Leaves the plugin bag and name null, the ID at 0 and Enabled false. After that, only the
        /// private setters can change them, and code outside this class cannot call those.
        /// </summary>
        public ScriptPluginApplicationBag()
        {
        }

        /// <summary>
        /// Sets all four values at once, with no check on the bag, the ID or the name.
        /// </summary>
        public ScriptPluginApplicationBag(ScriptPluginBag pluginBag, int iAppID, string strAppName, bool bEnabled)
        {
            m_pluginBag = pluginBag;
            m_iAppID = iAppID;
            m_strAppName = strAppName;
            m_bEnabled = bEnabled;
        }

        /// <summary>
        /// Each property has a public getter and a private setter.
        /// </summary>
        [Serialize]
        public ScriptPluginBag ScriptPluginBag
        {
            get { return m_pluginBag; }
            private set { m_pluginBag = value; }
        }

        [Serialize]
        public int ApplicationID
        {
            get { return m_iAppID; }
            private set { m_iAppID = value; }
        }

        [Serialize]
        public string ApplicationName
        {
            get { return m_strAppName; }
            private set { m_strAppName = value; }
        }

        [Serialize]
        public bool Enabled
        {
            get { return m_bEnabled; }
            private set { m_bEnabled = value; }
        }
    }
}
