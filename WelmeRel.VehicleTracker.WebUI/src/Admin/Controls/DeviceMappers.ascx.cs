/*
 * On each load, after the base load, shows or hides the divDevMapperAdd section. The choice
 * follows the "AddDeviceMapperVisible" site setting in the "welmerelserver" namespace.
 */
using Privitix.Directory;
using WelmeRel.VehicleTracker.WebUI;
using System;
using System.Web.UI.HtmlControls;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
	public class DeviceMappers : VehicleTrackerPage
	{
		protected HtmlGenericControl divDevMapperAdd;
		
		protected override void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender, e);

			SiteSettings settings = new SiteSettings();
			settings.LoadByValueNameAndNamespace("AddDeviceMapperVisible", "welmerelserver");
			object o = settings.GetValue("AddDeviceMapperVisible");
			// A missing setting returns null, which hides the section without calling
			// Convert.ToBoolean.
			bool visible = o != null && Convert.ToBoolean(o);
			divDevMapperAdd.Visible = visible;

		}
	}
}
