#region

using WelmeRel.SiteAdminApplication;

#endregion

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
	public partial class SiteAdminApplicationsControl : WelmeRel.WebControls.ApplicationsListControl
	{
	}
}
