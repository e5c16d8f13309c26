/*
 * Admin page type that adds nothing to VehicleTrackerPage; its constructor is empty.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WelmeRel.VehicleTracker;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
	public class UserForm : VehicleTrackerPage
	{
		public UserForm()
		{
		}
	}
}
