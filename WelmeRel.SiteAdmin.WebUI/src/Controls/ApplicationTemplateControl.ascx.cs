/*
 * Lets an administrator mark an application as a template (read-only) or back, copy it into a new
 * template or application, download it as XML, or merge a chosen template into it. InitControl
 * must run first: it stores the application ID and type in ViewState, and each button handler
 * reads them back on a later postback. Copy and import work by sending a merge command over a
 * trusted client connection to a server. After a successful action, the handler sets the page's
 * SwitchState to the affected application ID and navigates to the application search page.
 * Failures are logged and shown as a page error, and no navigation happens.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Privitix.DAO;
using Privitix.Nmea;
using Privitix.Templating;
using Privitix.Directory;
using Privitix.Web;
using WelmeRel.Client;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Directory.Command;
using WelmeRel.VehicleTracker;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
	/// <summary>
	///		Summary description for ApplicationTemplateControl.
	/// </summary>
	public class ApplicationTemplateControl : Privitix.Web.UI.UserControlBase
	{
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderTemplate;
		protected System.Web.UI.WebControls.Button ButtonConvertToTemplate;
		protected System.Web.UI.WebControls.Button ButtonSaveAsTemplate;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderApplication;
		protected System.Web.UI.WebControls.Button ButtonConvertToApplication;
		protected System.Web.UI.WebControls.Button ButtonSaveAsApplication;
		protected System.Web.UI.HtmlControls.HtmlGenericControl PlaceHolderExport;
		protected System.Web.UI.WebControls.Button ButtonExport;
		protected System.Web.UI.HtmlControls.HtmlGenericControl PlaceHolderImport;
		protected System.Web.UI.WebControls.DropDownList DropDownListTemplates;
		protected System.Web.UI.WebControls.Button ButtonImport;

		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The ViewState key includes the control ID, so two instances on one page keep separate
		/// values. When the entry is missing, Convert.ToInt32 of null returns 0.
		/// </summary>
		private int ApplicationID
		{
			get
			{
				return Convert.ToInt32(ViewState[this.ID + "_AppId"]);
			}
			set
			{
				ViewState[this.ID + "_AppId"] = value;
			}
		}

		/// <summary>
		/// Stored in ViewState under a key built from the control ID, like ApplicationID.
		/// </summary>
		private string ApplicationType
		{
			get
			{
				return ViewState[this.ID + "_AppType"].ToString();
			}
			set
			{
				ViewState[this.ID + "_AppType"] = value;
			}
		}
		
		/// <summary>
		/// Decides which panels show and fills the template list. It must run before a button
		/// postback, because the handlers rely on the ViewState values saved here.
		/// </summary>
		public void InitControl(int iApplicationID, string strApplicationType)
		{
			ApplicationID = iApplicationID;
			ApplicationType = strApplicationType;
			TemplateManager tM = new TemplateManager();
			TemplateBag bag = tM.GetTemplateByObject(ApplicationID, ApplicationType);
			// A read-only template bag means the application is a template, so converting back and
			// export are offered. When there is no bag, or it is writable, converting to a
			// template and import are offered instead.
			if (bag != null && bag.ReadOnly)
			{
				PlaceHolderTemplate.Visible = false;
				PlaceHolderApplication.Visible = true;
				PlaceHolderExport.Visible = true;
				PlaceHolderImport.Visible = false;
			}
			else
			{
				PlaceHolderTemplate.Visible = true;
				PlaceHolderApplication.Visible = false;
				PlaceHolderExport.Visible = false;
				PlaceHolderImport.Visible = true;
			}
			
			// Clearing first keeps repeated calls from adding duplicate entries.
			DropDownListTemplates.Items.Clear();
			ApplicationReader rdrApp = new ApplicationReader();
			foreach (ApplicationBag appBag in rdrApp.GetTemplates(ApplicationType))
			{
				DropDownListTemplates.Items.Add(new ListItem(appBag.Name, appBag.ID.ToString()));
			}
			// The blank entry at index 0 means "nothing chosen", which ButtonImport_Click checks
			// for. With no templates at all, the import panel is hidden even for a normal
			// application.
			if (DropDownListTemplates.Items.Count > 0)
			{
				DropDownListTemplates.Items.Insert(0, "");
			}
			else
			{
				PlaceHolderImport.Visible = false;
			}
		}

		protected void ButtonConvertToTemplate_Click(object sender, System.EventArgs e)
		{
			m_nlog.Info("Convert to Template");
			try
			{
				// m_SetReadOnly also reads ApplicationType from ViewState, so both stored values
				// are needed here.
				m_SetReadOnly(ApplicationID, true);
				((SiteAdmin)Page).TriggerInfo("The application is now marked as a template.");
				((SiteAdmin)Page).SwitchState = ApplicationID.ToString();
				((SiteAdmin)Page).NavigateTo("Applications","Search and Manage");
			}
			catch (Exception ex)
			{
				// The exception type is used as the log message, and the exception text is shown
				// to the user.
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				((SiteAdmin)Page).TriggerError("An error occurred: " + ex.Message);
			}
		}

		protected void ButtonConvertToApplication_Click(object sender, System.EventArgs e)
		{
			m_nlog.Info("Convert to Application");
			try
			{
				m_SetReadOnly(ApplicationID, false);
				((SiteAdmin)Page).TriggerInfo("The application is no longer marked as a template.");
				((SiteAdmin)Page).SwitchState = ApplicationID.ToString();
				((SiteAdmin)Page).NavigateTo("Applications","Search and Manage");				
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				((SiteAdmin)Page).TriggerError("An error occurred: " + ex.Message);
			}
		}

		/// <summary>
		/// The bag is looked up by the passed ID but by the ViewState ApplicationType, not by a
		/// passed type.
		/// </summary>
		private void m_SetReadOnly(int iApplicationID, bool bState)
		{
			TemplateManager tM = new TemplateManager();
			TemplateBag bag = tM.GetTemplateByObject(iApplicationID, ApplicationType);
			tM.SetReadOnly(bag, bState);
		}

		protected void ButtonSaveAsTemplate_Click(object sender, System.EventArgs e)
		{
			m_nlog.Info("Save As Template");
			try
			{
				// The source is loaded by its ID, and a new application is created with the same
				// description and a suffixed name; for example, "Fleet" becomes "Fleet
				// (Template)". IsMerging is set before the first Update.
				Application copyApp = (Application)BOItem.CreateBoItem("applications", "application_id", ApplicationID);
				Application newApp = new VehicleTrackerApplication();
				newApp.Name = copyApp.Name + " (Template)";
				newApp.Description = copyApp.Description;
				newApp.IsMerging = true;
				// Update must run before the template lookup, because the lookup needs the new
				// application's ID.
				newApp.Update();

				TemplateManager tM = new TemplateManager();
				// The bag is found by the new application's own BOType, which is not necessarily
				// the ViewState ApplicationType.
				TemplateBag bag = tM.GetTemplateByObject(newApp.ID, newApp.BOType);
				tM.SetReadOnly(bag, true);

				// Replace removes every occurrence of "SiteAdmin" from the resolved base URL, not
				// only the last path segment.
				String strSiteBaseURL = Url.ResolveApplicationBaseUrl(HttpContext.Current).Replace("SiteAdmin", "");
				WelmeRelClientTrust client = new WelmeRelClientTrust();
				client.ConnectTrusted();
				// The server is asked to merge the source application's content into the new one
				// in Full mode.
				client.CmdToServer(new MergeApplicationCmdBuilder(copyApp.ID, newApp.ID, strSiteBaseURL, TemplateMode.Full));
				client.Disconnect();
				
				((SiteAdmin)Page).SwitchState = newApp.ID.ToString();
				((SiteAdmin)Page).NavigateTo("Applications","Search and Manage");

			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				((SiteAdmin)Page).TriggerError("An error occurred: " + ex.Message);
			}
		}

		/// <summary>
		/// Same steps as ButtonSaveAsTemplate_Click, except the copy is marked writable and its
		/// name gets the " (Application)" suffix.
		/// </summary>
		protected void ButtonSaveAsApplication_Click(object sender, System.EventArgs e)
		{
			m_nlog.Info("Save As Application");
			try
			{
				Application copyApp = (Application)BOItem.CreateBoItem("applications", "application_id", ApplicationID);
				Application newApp = new VehicleTrackerApplication();
				newApp.Name = copyApp.Name + " (Application)";
				newApp.Description = copyApp.Description;
				newApp.IsMerging = true;
				newApp.Update();

				TemplateManager tM = new TemplateManager();
				TemplateBag bag = tM.GetTemplateByObject(newApp.ID, newApp.BOType);
				tM.SetReadOnly(bag, false);

				String strSiteBaseURL = Url.ResolveApplicationBaseUrl(HttpContext.Current).Replace("SiteAdmin", "");
				WelmeRelClientTrust client = new WelmeRelClientTrust();
				client.ConnectTrusted();
				client.CmdToServer(new MergeApplicationCmdBuilder(copyApp.ID, newApp.ID, strSiteBaseURL, TemplateMode.Full));
				client.Disconnect();
				
				((SiteAdmin)Page).SwitchState = newApp.ID.ToString();
				((SiteAdmin)Page).NavigateTo("Applications","Search and Manage");
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				((SiteAdmin)Page).TriggerError("An error occurred: " + ex.Message);
			}
		}

		protected void ButtonExport_Click(object sender, System.EventArgs e)
		{
			m_nlog.Info("Export");
			try
			{
				// The export is written to memory first, so the response is cleared and given
				// download headers only after Export has finished.
				using(MemoryStream stream = new MemoryStream())
				{
					Application app = (Application)BOItem.CreateBoItem("applications", "application_id", ApplicationID);
					TemplateExporter exporter = new TemplateExporter(app);
					exporter.Export(stream);

					Response.Clear();
					Response.ClearHeaders();
					Response.ClearContent();
					Response.ContentType = "application/octet-stream";
					// The download is named after the application, with ".xml" appended.
					Response.AppendHeader("Content-Disposition", "attachment;filename=\"" + app.Name + ".xml\"");
					stream.WriteTo(Response.OutputStream);
					Response.Flush();
					// Response.End stops the request by throwing ThreadAbortException. The catch
					// below swallows it, so a finished download is not reported as an error.
					Response.End();
				}
			}
			catch (System.Threading.ThreadAbortException)
			{
				// ignore
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				((SiteAdmin)Page).TriggerError("An error occurred: " + ex.Message);
			}
		}

		protected void ButtonImport_Click(object sender, System.EventArgs e)
		{
			m_nlog.Info("Import");
			// Index 0 is the blank entry added by InitControl, so a real template must be chosen.
			if (DropDownListTemplates.SelectedIndex > 0)
			{
				try
				{
					Int32 iTemplateID = Convert.ToInt32(DropDownListTemplates.SelectedValue);
					Int32 iApplicationID = ApplicationID;
					String strSiteBaseURL = Url.ResolveApplicationBaseUrl(HttpContext.Current).Replace("SiteAdmin", "");
					WelmeRelClientTrust client = new WelmeRelClientTrust();
					client.ConnectTrusted();
					// The selected template is merged into the current application. No
					// TemplateMode argument is passed here, unlike the copy handlers.
					client.CmdToServer(new MergeApplicationCmdBuilder(iTemplateID, iApplicationID, strSiteBaseURL));
					client.Disconnect();

					((SiteAdmin)Page).SwitchState = ApplicationID.ToString();
					((SiteAdmin)Page).NavigateTo("Applications","Search and Manage");
				}
				catch (Exception ex)
				{
					m_nlog.ErrorException(ex.GetType().ToString(), ex);
					((SiteAdmin)Page).TriggerError("An error occurred: " + ex.Message);
				}
			}
			else
			{
				((SiteAdmin)Page).TriggerError("An error occurred: You need to select a template to synchronize with.");
			}
		}
	}
}
