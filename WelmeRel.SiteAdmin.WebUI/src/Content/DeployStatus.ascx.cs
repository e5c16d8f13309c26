/*
 * User control with no behaviour beyond what its base class provides.
 */
using Privitix.Web.UI;

namespace WelmeRel.SiteAdmin.WebUI.Content
{
	public class DeployStatus : UserControlBase 
	{

		public DeployStatus()
		{
		}
	}
}
