/*
 * Page for designing custom fields; its Lang property looks up the VehicleTracker language module
 * from the current WebContext locale on every read.
 */
using static Privitix.Localization.Language;
using Privitix.Web.UI;
using System.Web;
using WelmeRel.CustomFields;
using WelmeRel.CustomFields.Controls;

namespace WelmeRel.CustomFields.Controls
{
    public class CustomFieldsDesignForm : PageBase
    {
        #region Properties
        public Privitix.Localization.Language.Module Lang {
            get { return WebContext.Locale.Lang["VehicleTracker"]; }
        }
        #endregion

    }
}
