/*
 * Loads the settings window by adding the client context script, running the base page load,
 * registering core script includes under the locale's culture, then adding client-side settings.
 * If the session is missing or expired, it writes a script that sends the parent window to the
 * index page and ends the response.
 */
using static Privitix.Localization.Language;
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Privitix.Web;
namespace WelmeRel.VehicleTracker.WebUI.Window
{
	public class Settings : VehicleTrackerPage
	{
		protected HtmlForm form1;
		protected WelmeRel.WebControls.ChangePasswordControl ChangePwdCtl;
		protected WelmeRel.WebControls.TrackSettingsControl TrackSettingsCtl;
		protected WelmeRel.WebControls.LocalizationSettingsControl LocalizationSettingsControl;
		protected WelmeRel.WebControls.StyleSettingsControl StyleSettingsCtl;

		protected override void Page_Load(object sender, System.EventArgs e)
		{
		    try
		    {
                AddClientContextScript();
			    base.Page_Load(sender, e);
			    
			    ScriptManager programManager = new ScriptManager();
			    programManager.DefaultCulture = WebContext.Locale.CultureInfo;
			    programManager.RegisterScriptIncludes(ScriptIncludes.Core, Page, UseCompressedScripts ? CompressMode.Compressed : CompressMode.Uncompressed);
			
                AddClientSideSettings();

            }
            catch (Privitix.Directory.SessionDoesNotExistException)
            {
                // Uses parent.window so the enclosing page, not only this frame, goes to the index
                // page; Response.End stops any further output.
                Response.Write("<script>parent.window.location.href='../Index.aspx';</script>");
                Response.End();
            }
            catch (Privitix.Directory.SessionExpiredException)
            {
                Response.Write("<script>parent.window.location.href='../Index.aspx';</script>");
                Response.End();
            }
		}
	}
}
