/*
 * Empty code-behind class relying entirely on behavior inherited from the VehicleTrackerPage base.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Web.UI;
using WelmeRel.VehicleTracker.WebUI;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
    public class LinkReport : VehicleTrackerPage
    {
    }
}
