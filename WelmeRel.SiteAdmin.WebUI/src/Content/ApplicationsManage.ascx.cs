/*
 * Hosts an application search view and an edit view in one MultiView and switches between them. On
 * first load it opens an application given by the appid query string or the page's SwitchState,
 * and otherwise shows the search list. Selecting an application opens the edit view, unless the ID
 * belongs to a read-only template that is not an original. Cancel, delete and save each return to
 * a re-initialised search view, and handler exceptions are only logged.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Privitix.Directory;
using WelmeRel.SiteAdmin.WebUI.Controls;
using Privitix.Web.UI;
using Privitix.DAO;
using NLog;
using Privitix.Templating;
using WelmeRel.VehicleTracker;

namespace WelmeRel.SiteAdmin.WebUI.Content
{
	/// <summary>
	/// Switches between the application search and edit views.
	/// </summary>
	public class ApplicationsManage : UserControlBase, ILayoutContent
	{
		protected MultiView MultiViewApplicationManagement;
		protected View ViewSearchApplicatins;
		protected SiteAdminApplicationsControl ApplicationSearch;
		protected View ViewManageApplication;
		protected ApplicationEditControl ApplicationEdit;
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		
		public void OnLoaded(bool bIsPostBack)
		{
			// On postbacks nothing is chosen here, so the MultiView keeps the view it already had.
			if(!bIsPostBack)
			{
				int iApplicationID = -1;

				// An appid in the query string takes precedence over SwitchState set by the create
				// wizard.
				if (int.TryParse(Request.QueryString["appid"], out iApplicationID))
				{
					// The selection handler is called directly with a placeholder sender, which it
					// never reads.
					ApplicationSearch_ApplicationSelected(new object(), iApplicationID);
				}
				else if (this.Page is SiteAdmin && int.TryParse(((SiteAdmin)this.Page).SwitchState, out iApplicationID))
				{
					ApplicationSearch_ApplicationSelected(new object(), iApplicationID);
				}
				else
				{
					MultiViewApplicationManagement.SetActiveView(ViewSearchApplicatins);
					ApplicationSearch.InitControl();
				}
			}
		}

		protected void ApplicationSearch_ApplicationSelected(object sender, int iApplicationID)
		{
			try
			{
				// IDs of 0 or less skip the template check and open the edit view directly.
				if (iApplicationID > 0)
				{
					TemplateManager manager = new TemplateManager();
					// A null result counts as an ordinary application and goes on to the edit
					// view.
					TemplateBag template = manager.GetTemplateByObject(iApplicationID, typeof(VehicleTrackerApplication).FullName);

					// Read-only templates that are not originals cannot be edited, so the search
					// view is shown instead.
					if (template != null && !template.Original && template.ReadOnly)
					{
						MultiViewApplicationManagement.SetActiveView(ViewSearchApplicatins);
						ApplicationSearch.InitControl();
						return;
					}
				}

				MultiViewApplicationManagement.SetActiveView(ViewManageApplication);
				ApplicationEdit.InitControl(iApplicationID);
			}
			catch(Exception e)
			{			
				// Failures are logged without any message to the user.
				m_nlog.ErrorException(e.GetType().ToString(), e);
			}			
		}

		protected void ApplicationEdit_Cancel(object sender, int iApplicationID)
		{
			try
			{
				MultiViewApplicationManagement.SetActiveView(ViewSearchApplicatins);
				ApplicationSearch.InitControl();
			}
			catch(Exception e)
			{			
				m_nlog.ErrorException(e.GetType().ToString(), e);
			}
		}

		protected void ApplicationEdit_Delete(object sender, int iApplicationID)
		{
			try
			{
				// Like cancel and save, a delete returns to the search view and calls InitControl
				// on it again.
				MultiViewApplicationManagement.SetActiveView(ViewSearchApplicatins);
				ApplicationSearch.InitControl();
			}
			catch(Exception e)
			{			
				m_nlog.ErrorException(e.GetType().ToString(), e);
			}
		}

		protected void ApplicationEdit_Save(object sender, int iApplicationID)
		{
			try
			{
				MultiViewApplicationManagement.SetActiveView(ViewSearchApplicatins);
				ApplicationSearch.InitControl();
			}
			catch(Exception e)
			{			
				m_nlog.ErrorException(e.GetType().ToString(), e);
			}
		}
	}
}
