/*
 * Sets up the embedded UserActions control when the page loads, limiting it to the current
 * application with ten rows per page, then calls AddClientContextScript.
 */
using System;

using Privitix.DAO;
using Privitix.Web.UI;

namespace WelmeRel.Terminal.Web
{
	public class UserActionsWindow : PageBase
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.UserControl UserActions1;

		#region Events

		protected void Page_Load(object sender, EventArgs e)
		{
			// The control must be a UserActions instance; otherwise ua is null and the next line
			// throws.
			UserActions ua = UserActions1 as UserActions;
			ua.ApplicationID = WebContext.Application.ID;
			ua.PageSize = 10;
			AddClientContextScript();
		}

		#endregion
	}
}
