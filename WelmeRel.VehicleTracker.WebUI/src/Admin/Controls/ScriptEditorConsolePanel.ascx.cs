/*
 * Makes the Administration language module of the current web context's locale available as Lang,
 * re-reading it on each access.
 */
using static Privitix.Localization.Language;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Web.UI;
using WelmeRel.VehicleTracker.WebUI;
using Privitix.Directory;
using Privitix.DAO;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
    public class ScriptEditorConsolePanel : PageBase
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
