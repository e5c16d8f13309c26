/*
 * On each load, after the base load, adds a client validation control to the page. It binds the
 * form "webServiceScript_form" to the nested WebServiceScriptSaveBag type, using the "default"
 * validator. Unlike the other form controls, this one takes the type name from typeof.
 */
using WelmeRel.VehicleTracker.WebUI;
using Language_Module = Privitix.Localization.Language.Module;
using Language = Privitix.Localization.Language;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web;
using WelmeRel.WebControls;
using WelmeRel.WebServiceScript.Service;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
	public class WebServiceScriptForm : VehicleTrackerPage
	{
		#region event handling methods

		protected override void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender, e);

			// The assembly name is still a literal and must name the assembly that holds
			// WebServiceScriptSaveBag.
			const string assemblyName = "WelmeRel.WebServiceScript";
			// Because this uses typeof, the name follows renames. FullName gives the CLR form,
			// with a '+' between WebServiceScriptFacade and the nested class name.
			string typeName = typeof(WelmeRel.WebServiceScript.Service.WebServiceScriptFacade.WebServiceScriptSaveBag).FullName;

			WelmeRel.WebControls.ClientValidationControl validationControl =
				new ClientValidationControl();
			validationControl.FormID = "webServiceScript_form";
			validationControl.ValidatorID = "default";
			validationControl.Assembly = assemblyName;
			validationControl.Type = typeName;
			Page.Controls.Add(validationControl);
		}
		#endregion
	}
}
