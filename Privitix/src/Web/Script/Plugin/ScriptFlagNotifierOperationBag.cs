/*
 * Wraps one operation name, which the constructor sets and the public setter can change later,
 * with no check for null or empty names.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Privitix.Web.Script.Plugin
{
    public class ScriptFlagNotifierOperationBag
    {
        private string m_strName = null;

        public ScriptFlagNotifierOperationBag(string strName)
        {
            m_strName = strName;
        }

        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }
    }
}
