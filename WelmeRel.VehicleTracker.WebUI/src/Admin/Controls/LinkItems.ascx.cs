/*
 * Exposes the Administration language module of the current web context's locale through Lang,
 * looking it up on every access with no caching.
 */
using static Privitix.Localization.Language;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Web.UI;
using Privitix.DAO;
using Privitix.Directory;
using WelmeRel.VehicleTracker.WebUI;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
    public class LinkItems : PageBase
    {
        public Module Lang
        {
            get
            {
                return WebContext.Locale.Lang["Administration"];
            }
        }
    }
}
