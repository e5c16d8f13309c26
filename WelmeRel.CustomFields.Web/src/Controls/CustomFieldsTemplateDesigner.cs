/*
 * Page base that gives its pages the "VehicleTracker" module of the current locale's language
 * texts through Lang.
 */
using static Privitix.Localization.Language;
using System.Web;

using Privitix.DAO;
using Privitix.Web.UI;

using ASP = System.Web.UI.WebControls;

namespace WelmeRel.CustomFields.Web.Controls
{
    public class CustomFieldsTemplateDesigner : PageBase
    {
        public Module Lang
        {
            get
            {
                // Each access repeats the lookup against the current locale.
                return WebContext.Locale.Lang["VehicleTracker"];
            }
        }
    }
}
