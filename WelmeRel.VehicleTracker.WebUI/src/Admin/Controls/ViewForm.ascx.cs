/*
 * On each load, after the base load, adds a client validation control to the page. It binds the
 * form "winView_form" to ViewDetailsBag in the WelmeRel.WebService assembly, using the "default"
 * validator.
 */
using WelmeRel.VehicleTracker.WebUI;
using WelmeRel.WebControls;
namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
	public class ViewForm : VehicleTrackerPage
	{
		protected override void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender, e);
			string assembly = "WelmeRel.WebService";

			ClientValidationControl validationControl = new ClientValidationControl();
			validationControl.FormID = "winView_form";
			validationControl.ValidatorID = "default";
			validationControl.Assembly = assembly;
			// This type name is a string literal, so a rename of the bag class is not caught at
			// compile time.
			validationControl.Type = "WelmeRel.Admin.Service.ViewBags.ViewDetailsBag";
			Page.Controls.Add(validationControl);
		}
	}
}
