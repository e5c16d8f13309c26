/*
 * Code-behind for a user control whose only behaviour is to report ServiceIncludes.Charts as the
 * service includes it needs; it adds no page-load work of its own.
 */
using System.Web;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.Text;
using Privitix.Web;
using Privitix.Web.UI;

using WelmeRel.Online;
using WelmeRel.Online.Directory;



namespace WelmeRel.WebControls
{
    public partial class StyleSettingsControl : UserControlBase
    {

        protected override ServiceIncludes ServiceIncludes
        {
            get
            {
                return ServiceIncludes.Charts;
            }
        }

    }
}
