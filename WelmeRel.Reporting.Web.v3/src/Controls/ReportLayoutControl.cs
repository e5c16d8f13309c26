/*
 * Prepares the report layout editor page. It registers a startup script that builds the
 * client-side layout control for a definition, and it fills the custom-field namespace dropdown
 * with a fixed "User" entry plus one entry per recognized plugin that is installed.
 */
using System;
using System.Collections.Generic;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using WelmeRel.Reporting.v3;
using Privitix.Web.UI;
using Privitix.Web.Script.Plugin;
using Privitix.Web.Script;

namespace WelmeRel.Reporting.Web.v3.Controls
{
	public class ReportLayoutControl : UserControlBase
	{
		protected HtmlSelect selCFNamespace;

		#region ILayoutContent Members

		public void Initialize(ReportDefinition reportDefinition, string strScope)
		{
			// The script is built by concatenation: the ID goes in as a number and ReadOnly as a
			// JavaScript boolean literal. Example: ID 42, not read-only, gives "new
			// Reporting.LayoutControl(42,false, document.getElementById('btnUndo'), ...)". Every
			// listed element id must exist in the page markup.
			String strStartupScript = "var layoutCtrl = new Reporting.LayoutControl(" + reportDefinition.ID + ","+ (reportDefinition.ReadOnly? "true, ":"false, ")+
				"document.getElementById('btnUndo'), " +
				" document.getElementById('btnPreviewReport'), " +
				"document.getElementById('tableContainer'), " +
				"document.getElementById('expressionBar'), " +
				"document.getElementById('styleBar'), " +
				"document.getElementById('groupSettings'), " +
				"document.getElementById('rowSettings'), " +
                "document.getElementById('colSettings') " +
				");";

			// Registered under the control's type and the key "initLayoutControl". ASP.NET emits a
			// given type/key pair only once per page, and the final true wraps the code in script
			// tags.
			Page.ClientScript.RegisterStartupScript(this.GetType(), "initLayoutControl", strStartupScript, true);
		}
		#endregion

        /// <summary>
        /// The list is cleared first, so repeated calls do not duplicate entries. Plugins are
        /// matched by exact name and added in a fixed order. Example: with only "Maintenance"
        /// installed, the list is User then Maintenance.
        /// </summary>
        protected void CustomFields(object sender, EventArgs e)
        {
            selCFNamespace.Items.Clear();

            // Add general user fields
            selCFNamespace.Items.Add(new ListItem("User", "[user]"));

            // Get plugins
            List<ScriptPluginBag> plugins = new List<ScriptPluginBag>( new PluginManager().GetPlugins() );

            ScriptPluginBag plugin = plugins.Find(delegate(ScriptPluginBag script) { return script.Name == "PointsOfInterest"; });

            if(plugin != null)
            {
                selCFNamespace.Items.Add(new ListItem("POI", "[POI]"));
            }

            plugin = plugins.Find(delegate(ScriptPluginBag script) { return script.Name == "Fuel Consumption"; });
            if (plugin != null)
            {
                selCFNamespace.Items.Add(new ListItem("Fuel Consumption", "[Fuel Consumption]"));
            }

			plugin = plugins.Find(delegate(ScriptPluginBag script) { return script.Name == "Maintenance"; });
			if (plugin != null)
			{
				selCFNamespace.Items.Add(new ListItem("Maintenance", "[Maintenance]"));
			}

            selCFNamespace.DataBind();
        }
	}
}
