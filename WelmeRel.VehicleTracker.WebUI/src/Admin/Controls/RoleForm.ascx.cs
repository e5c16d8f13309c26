/*
 * On each load, after the base load, adds a client validation control to the page. It binds the
 * form "winRole_form" to the RoleSaveBag type in the WelmeRel.WebService assembly, using the
 * "default" validator.
 */
using WelmeRel.VehicleTracker.WebUI;
using WelmeRel.WebControls;
namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
	public class RoleForm : VehicleTrackerPage
	{
		protected override void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender, e);
			string assembly = "WelmeRel.WebService";

			ClientValidationControl validationControl = new ClientValidationControl();
            validationControl.FormID = "winRole_form";
            validationControl.ValidatorID = "default";
            validationControl.Assembly = assembly;
            // The assembly and type are given as plain strings, so a renamed type is not caught at
            // compile time.
            validationControl.Type = "WelmeRel.Admin.Service.ViewBags.RoleSaveBag";
			Page.Controls.Add(validationControl);
		}
	}
}
