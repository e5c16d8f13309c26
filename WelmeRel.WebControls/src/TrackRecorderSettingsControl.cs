/*
 * A user control whose only member returns the TrackRecorderSettings value for ServiceIncludes.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WelmeRel.Presentation;
using Privitix.Web;
using Privitix.Web.UI;

namespace WelmeRel.WebControls
{
    public class TrackRecorderSettingsControl : UserControlBase
    {

        protected override ServiceIncludes ServiceIncludes
        {
            get
            {
                return ServiceIncludes.TrackRecorderSettings;
            }
        }
    }
}
