/*
 * Keeps the application id for a validatable user control; InitializeControl stores it in a public
 * field, which stays 0 until that call is made.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.Directory;
using WelmeRel.VehicleTracker;
using WelmeRel.SiteAdminApplication;
using Privitix.Web.UI;
using WelmeRel.SiteAdmin.WebUI;
using Privitix.Web.Application;
using WelmeRel.SiteAdmin.WebUI.Controls;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
	public class ApplicationTagsControl : Privitix.Web.UI.UserControlBase, Privitix.Validation.IValidatable
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public int m_iApplicationId = 0;

		public void InitializeControl(int iApplicationId)
		{
			m_iApplicationId = iApplicationId;
		}
	}
}
