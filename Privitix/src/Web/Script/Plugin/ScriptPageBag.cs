using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Cache;
using Privitix.Serialization;

namespace Privitix.Web.Script.Plugin
{
    /// <summary>
    /// The class and both properties carry [Serialize].
    /// </summary>
    [Serialize]
    public class ScriptPageBag
    {
        /// <summary>
        /// Both fields are written only in the constructor, so an instance keeps the same values
        /// for its whole lifetime.
        /// </summary>
        private string m_strApplicationBoType = null;
        private string m_strPageName = null;

        /// <summary>
        /// Stores both strings as given, with no check for null or empty values.
        /// </summary>
        public ScriptPageBag(string strApplicationBoType, string strPageName)
        {
            m_strApplicationBoType = strApplicationBoType;
            m_strPageName = strPageName;
        }

        [Serialize]
        public string ApplicationBoType
        {
            get { return m_strApplicationBoType; }
        }

        [Serialize]
        public string PageName
        {
            get { return m_strPageName; }
        }
    }
}
