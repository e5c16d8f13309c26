/*
 * Declares a site admin user control that adds no behaviour of its own: all it does comes from
 * UserControlBase, and its constructor is empty.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using NLog;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Web.UI;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public class ApplicationTagManagement : UserControlBase
    {
        public ApplicationTagManagement()
        {
        }
    }
}
