/*
 * Layout content control holding a DeployStatus child, with nothing to do on load.
 */
using Privitix.Web.UI;

namespace WelmeRel.SiteAdmin.WebUI.Content
{
	public class DeployPackageDownload : UserControlBase, ILayoutContent
	{
		#region Protected members
		protected DeployStatus DeployStatus;
		#endregion

		#region Public methods
		public void OnLoaded(bool bIsPostBack)
		{
			
		}
		#endregion
	}
}
