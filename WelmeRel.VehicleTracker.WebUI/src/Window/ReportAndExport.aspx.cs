/*
 * Window page that adds the client context script and then runs the base Page_Load; if the session
 * is missing or expired, it shows an alert and sends the parent window to Index.aspx.
 */
using System;
using System.IO;

namespace WelmeRel.VehicleTracker.WebUI.Window
{
	public class ReportAndExport : WelmeRel.VehicleTracker.WebUI.VehicleTrackerPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1; 
		protected System.Web.UI.UserControl TrackExpCtl;


		protected override void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				AddClientContextScript();
				base.Page_Load(sender, e);
			}
			catch (Privitix.Directory.SessionDoesNotExistException)
			{
				Response.Write("<script>alert('Session expired'); parent.window.location.href='../Index.aspx';</script>");
				// Response.End stops the request here, so no page output follows the redirect
				// script.
				Response.End();
			}
			catch (Privitix.Directory.SessionExpiredException)
			{
				Response.Write("<script>alert('Session expired'); parent.window.location.href='../Index.aspx';</script>");
				Response.End();			
			}
		}
	}
}
