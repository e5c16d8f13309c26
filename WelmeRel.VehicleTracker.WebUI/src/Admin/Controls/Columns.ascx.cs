/*
 * Empty code-behind class; all of its behavior comes from the VehicleTrackerPage base.
 */
using Privitix.Web.UI;
using WelmeRel.VehicleTracker.WebUI;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
    public class Columns : VehicleTrackerPage
    {
    }
}
