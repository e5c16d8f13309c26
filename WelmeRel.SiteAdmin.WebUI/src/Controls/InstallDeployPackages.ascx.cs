/*
 * Rejects the deploy-packages page with AuthenticationException unless the session cookie's
 * application is the site admin application. Only after that check does it run the base Page_Load.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Install.DB;
using Privitix.Web;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
	/// <summary>
	///		Summary description for InstallDeployPackages.
	/// </summary>
	public class InstallDeployPackages : Privitix.Web.UI.UserControlBase
	{
		protected WelmeRel.SiteAdmin.WebUI.Content.DeployStatus DeployStatus;

		#region Event Handlers

		protected override void Page_Load(object sender, System.EventArgs e)
		{
			SessionCookie sessionCookie = SessionCookie.Get(System.Web.HttpContext.Current);
			if (sessionCookie.ApplicationID != InstallUtils.GetSiteAdminApplication().ID)
				throw new AuthenticationException("Not logged in to SiteAdmin application. Can not install plugins.");

			base.Page_Load(sender, e);
		}
		#endregion

	}
}
