/*
 * Base page that queues a report render instead of rendering it on the spot. DoRenderReport only
 * stores the queue item ID in a hidden field and in view state, shows the in-progress panel and
 * disables the render button. A later ButtonComplete postback reads either an error text or a temp
 * file path from hidden fields. RenderReportFromFile then puts HTML output into LiteralHTML, or
 * streams any other format as a download. ButtonAbortRendering uses the stored queue item ID to
 * send an abort command to the server, and the renderer comes from the privilege-filtered
 * drop-down.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using NLog;

using WelmeRel.Client;
using WelmeRel.Reporting.v3;
using WelmeRel.Reporting.v3.Job;
using WelmeRel.Reporting.v3.Rendering;
using WelmeRel.Reporting.v3.Views;
using WelmeRel.Online;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Directory;

using Privitix.Nmea.Command;
using Privitix.Nmea;

using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;

using WelmeRel.Reporting.Web.v3.Controls;

namespace WelmeRel.Reporting.Web.v3.Rendering
{
	public abstract class ReportAsyncRenderPage : ReportRenderPage
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger ();

		protected System.Web.UI.WebControls.Button ButtonRender;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderError;
		protected System.Web.UI.WebControls.Label LabelErrorMessage;
		protected WelmeRel.Reporting.Web.v3.Controls.ReportParameterSelectorControl ParameterSelector;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderRenderingInProgress;
		protected System.Web.UI.WebControls.HiddenField HiddenTmpFilePath;
		protected System.Web.UI.WebControls.HiddenField HiddenCmdError;
		protected System.Web.UI.WebControls.HiddenField HiddenQueueItemID;
		protected System.Web.UI.WebControls.Literal LiteralHTML;
		protected System.Web.UI.WebControls.DropDownList DropDownListRenderers;
		protected System.Web.UI.WebControls.Button ButtonComplete;
		protected System.Web.UI.WebControls.Button ButtonAbortRendering;
		protected System.Web.UI.WebControls.Label LabelRenderingInProgress;

		protected override void Page_Load (object sender, EventArgs e)
		{
			{
				base.Page_Load (sender, e);
			}
		}


		protected void ShowError(Exception ex)
		{
			ShowError(ex.Message);
		}

		protected void ShowError(string strError)
		{
			PlaceHolderError.Visible = true;
			LabelErrorMessage.Text = strError;
		}


		
		/// <summary>
		/// Bind Renderers DropDownList. Preselect last used or default rendering method
		/// </summary>
		protected void BindRendererDropDownList (Report report)
		{
			// The preselected renderer is the render info's RendererID when it is positive; for
			// example, 0 falls back to the report's default renderer ID.
			int preselectedRenderID = 0;
			if (GetRenderInfo().RendererID > 0) 
			{
				preselectedRenderID = GetRenderInfo().RendererID;
			}
			else
			{
				preselectedRenderID = report.Options.Renderer.ID;
			}

			DropDownListRenderers.Items.Clear ();

			ReportRendererReader renderReader = new ReportRendererReader ();
			foreach (WelmeRel.Reporting.v3.Rendering.ReportRenderer renderer in renderReader.GetAll())
			{
				// Renderers the session lacks "_UseFormat" privilege for are left out, so the
				// preselected one may not appear at all.
				if (!Privitix.Directory.Session.CurrentSession.CheckApplicationPrivilege("_UseFormat", renderer.ID))
					continue;

				DropDownListRenderers.Items.Add (new ListItem (renderer.Name, renderer.ID.ToString ()) {Selected=(preselectedRenderID == renderer.ID)});
			}
		}

		
		protected IReportRenderer SelectedRenderer ()
		{
			// The fallback is used when no renderer ID, compared as a string, equals the selected
			// value, for example when the list is empty.
			IReportRenderer renderer = new BasicHtmlRenderer ();

			ReportRendererReader reader = new ReportRendererReader ();
			foreach (ReportRenderer o in reader.GetAll())
			{
				if (o.ID.ToString () == DropDownListRenderers.SelectedValue)
				{
					renderer = o;
					break;
				}
			}

			return renderer;
		}
		

		protected void ButtonComplete_Click (object sender, EventArgs e)
		{
			// Clearing the queue state first means a later abort cannot target a finished item,
			// and rendering can start again.
			HiddenQueueItemID.Value = "0";
			ViewState.Remove("QueueItemID");
			ButtonRender.Enabled = true;

			// An error text takes precedence over a file path when both are set.
			if (!String.IsNullOrEmpty(HiddenCmdError.Value))
			{
				string error = HiddenCmdError.Value;
				m_nlog.Error("Error rendering report: " + error);
				ShowError (error);
			}
			else if (!String.IsNullOrEmpty(HiddenTmpFilePath.Value))
			{
				// The download path ends with Response.End, which raises ThreadAbortException; the
				// empty catch keeps that normal ending out of the log and the error label.
				try
				{
					RenderReportFromFile ();
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					m_nlog.ErrorException (ex.GetType().ToString(), ex);
					m_nlog.Error ("Error rendering report. Message = {0}", ex);
					ShowError (ex);
				}
			}

			// Cleared in every case, so a later postback does not read the same file again.
			HiddenTmpFilePath.Value = "";
		}


		protected void ButtonAbortRendering_Click (object sender, EventArgs e)
		{
			// The queue item to abort is the one this page queued itself.
			string strQueueItemID = ViewState["QueueItemID"] as string;
			// With nothing queued by this page, there is nothing to abort.
			if (String.IsNullOrEmpty(strQueueItemID))
			{
				return;
			}

			// Create abort command.
			GateUser cmdUser = new GateUser();
			// The abort is addressed through the command user's "_RENDERCMDDEVICE" device,
			// together with the queued item's ID.
			cmdUser.LoadByUsernameAndPassword(Privitix.Directory.User.CMD_USERNAME, Privitix.Directory.User.CMD_PWD);

			Device cmdDevice = new Device();
			cmdDevice.LoadByNameAndOwner("_RENDERCMDDEVICE", cmdUser);

			CmdQueueCmdAbortCmdBuilder abortCmd = new CmdQueueCmdAbortCmdBuilder(cmdDevice.ID, int.Parse(strQueueItemID));

			WelmeRelClientCmd client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
			// The finally block disconnects even when Connect or CmdToServer throws.
			try
			{
				client.Connect(Privitix.Directory.User.SYSTEM_USERNAME, Privitix.Directory.User.SYSTEM_PWD);
				client.CmdToServer(abortCmd);
			}
			finally
			{
				client.Disconnect();
			}
		}



		/// <summary>
		/// No output is produced here; the result arrives later through ButtonComplete_Click.
		/// </summary>
		public override void DoRenderReport (Report report, IReportRenderer renderer, Literal htmlOutputContainer)
		{
			HiddenQueueItemID.Value = report.QueueItemID.ToString ();
			ViewState["QueueItemID"] = report.QueueItemID.ToString ();
			PlaceHolderRenderingInProgress.Visible = true;
			ButtonRender.Enabled = false;
		}


		protected virtual void RenderReportFromFile ()
		{
			// The hidden-field path is resolved against the tmp folder and must stay inside it.
			// For example, "..\x" resolves outside the folder, so the method returns silently, as
			// it does for a missing file.
			string prefix = Path.GetFullPath (GetPathPrefix ());
			FileInfo fileInfo = new FileInfo (GetPathPrefix () + HiddenTmpFilePath.Value);
			if (!fileInfo.FullName.StartsWith (prefix, StringComparison.OrdinalIgnoreCase) || !fileInfo.Exists)
			{
				return;
			}
		
			Report report = this.GetReport();

			IReportRenderer renderer = SelectedRenderer();

			// check access rights
			if (report.ApplicationID != Privitix.Directory.Session.CurrentSession.ApplicationID) 
			{
				Application application = Privitix.DAO.BOItem.CreateBoItem("applications", "application_id", report.ApplicationID) as Application;
				throw new Privitix.Directory.Security.AuthorizationException("Insufficient rights. Report is owned by another application: (" + application.Name + ")");
			}

			// HTML output is inlined into the page; every other MIME type is sent as a file
			// download.
			if (renderer.OutputInfo.MimeType.Contains ("text/html"))
			{
				// Must use stream close, otherwise we cannot open stream/file in next request.
				using (FileStream fs = new FileStream (fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
				using (StreamReader sr = new StreamReader (fs))
				{
					LiteralHTML.Text = sr.ReadToEnd ();
				}
			}
			else
			{
				// Download export files
				Response.Clear ();
				Response.ContentType = renderer.OutputInfo.MimeType;
				if (renderer.OutputInfo.FileExtension != null)
				{
					// The file name is built from the report name and the extension, for example
					// "Trips" and "xlsx" give Trips.xlsx.
					Response.AppendHeader ("Content-Disposition", string.Format("attachment; filename=\"{0}.{1}\"", report.Name, renderer.OutputInfo.FileExtension));
				}

				using (System.IO.FileStream fsReport = new System.IO.FileStream (fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					// The file is copied to the response in 32 KB chunks rather than loaded whole.
					byte[] buffer = new byte[32*1024];

					int nBytesRead;
					while ((nBytesRead = fsReport.Read (buffer, 0, buffer.Length)) > 0)
					{
						Response.OutputStream.Write (buffer, 0, nBytesRead);
					}
				}

				// Ends the response so no page markup follows the file bytes.
				Response.End ();
			}
		}


		protected string GetPathPrefix ()
		{
			 string path = HttpContext.Current.Request.PhysicalApplicationPath;
			 // The trailing backslash lets RenderReportFromFile append a relative name directly.
			 return System.IO.Path.Combine(path, @"Reporting\tmp\");
		}


		protected void CheckErrors (int iLogID)
		{
			JobLogView view = new JobLogReader().GetByID (iLogID);
			// Throws only when the log data is ready and holds an error; otherwise it returns
			// quietly.
			if (view.IsDataReady && !String.IsNullOrEmpty (view.LatestError))
			{
				throw new ReportingException (view.LatestError);
			}
		}
	}
}
