using static Privitix.Localization.Language;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Privitix.Web.UI;
using WelmeRel.IconLibrary.Import;

namespace WelmeRel.IconLibrary.Controls {
	/// <summary>
	/// Page for importing icons into a category.
	/// </summary>
	public class IconImport : PageBase {
		#region << CONTROLS ON THIS PAGE >>
		protected Label IconImport_LabelStatus;
		protected HtmlForm IconImport_form1;
		protected ImportControl IconImport_ImportControl1;
		protected Panel IconImport_PanelStatus;
		#endregion
		
		#region << PAGE LOAD >>
		/// <summary>
		/// Page load event
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event args</param>
		protected void Page_Load(object sender, EventArgs e)	{		
			// These values are set on every load, including postbacks, so the control always gets
			// the current application and category.
			ImportControl icCurrentControl 	= this.IconImport_ImportControl1;
			icCurrentControl.ApplicationID 	= this.WebContext.Application.ID;
			icCurrentControl.UpdateSession	= true;
			// Convert.ToInt32 returns 0 when "categoryID" is absent, and throws FormatException or
			// OverflowException when it is not a valid int.
			icCurrentControl.IconCategoryID = Convert.ToInt32( HttpContext.Current.Request.QueryString[ "categoryID" ] );			
		}// page

		#endregion

		#region << LOCALIZATION LANG >>
		/// <summary>
		/// This module contains localized strings in the specific culturecode region language.
		/// </summary>
		public Module Lang
		{
			get
			{
				return this.WebContext.Locale.Lang["VehicleTracker"];
			}
		}// Lang
		#endregion
	}// IconImport
}
