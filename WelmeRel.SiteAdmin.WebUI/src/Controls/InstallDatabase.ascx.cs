/*
 * Installs database packages one at a time through ASP.NET client callbacks. Page_Load registers a
 * script function, installNextPkg, which sends a "count;left" argument. RaiseCallbackEvent parses
 * that argument into CallbackPkg, and GetCallbackResult then installs the next package and returns
 * progress as JSON. The first call, sent with an empty or malformed argument, only reports the
 * total package count. A normal postback whose event target is "InstallDone" raises the
 * InstallDone event.
 */
using System;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Install.DB;
using Jayrock.Json;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
	/// <summary>
	///		Summary description for InstallDatabase.
	/// </summary>
	public class InstallDatabase : System.Web.UI.UserControl, System.Web.UI.ICallbackEventHandler
	{
		protected System.Web.UI.WebControls.Label LabelError;

		private PkgCallback CallbackPkg = null;

		public event EventHandler InstallDone;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Callbacks are also postbacks, so they are excluded here to keep InstallDone from
			// firing during package steps.
			if (IsPostBack && !Page.IsCallback)
			{
				String target = (Request["__EVENTTARGET"] == null) ? string.Empty : Request["__EVENTTARGET"];
				String argument = (Request["__EVENTARGUMENT"] == null) ? string.Empty : Request["__EVENTARGUMENT"];
				if (target == "InstallDone")
				{
					if (InstallDone != null)
						InstallDone(this, EventArgs.Empty);
				}
			}
			
			// The check keeps the script from being registered more than once on a page.
			if (!this.Page.ClientScript.IsClientScriptBlockRegistered("installNextPkg"))
			{
				String strEvent = this.Page.ClientScript.GetCallbackEventReference(this, "arg", "callback", null);
				String strEventJs = "function installNextPkg(arg, context) {" + strEvent + "; }";
				this.Page.ClientScript.RegisterStartupScript(this.GetType(), "installNextPkg", strEventJs, true);
			}
		}

		public string GetCallbackResult()
		{
			String strJson = null;
			bool bSuccess = true;
			// A PkgCount of -1 comes from Parse when no valid "count;left" pair was sent, which
			// marks the first call: nothing is installed yet.
			if (CallbackPkg.PkgCount == -1)
			{
				CallbackPkg.PkgCount = InstallUtils.DatabaseSetup.TotalPkgCount();
				CallbackPkg.PkgLeft = CallbackPkg.PkgCount;
				strJson = BuildResultJSON(CallbackPkg.PkgCount, CallbackPkg.PkgLeft, "", "", bSuccess);
			}
			else
			{
				String strMsg = String.Empty;
				Package pkg = null;
				try
				{
					pkg = InstallUtils.DatabaseSetup.InstallNext();
				}
				catch (Exception ex)
				{
					bSuccess = false;
					strMsg = BuildHTMLError(ex);
				}
				// The count drops even when installation throws. For example, the argument "5;5"
				// returns pkgLeft 4.
				CallbackPkg.PkgLeft--;
				// A null package with no error means none are left, so orphan cleanup runs. A null
				// package after an exception returns the error message instead.
				if (pkg != null)
				{
					strJson = BuildResultJSON(CallbackPkg.PkgCount, CallbackPkg.PkgLeft, pkg.Name, "", bSuccess);
				}
				else
				{
					if (bSuccess)
					{
						strJson = BuildResultJSON(CallbackPkg.PkgCount, CallbackPkg.PkgLeft, "", "", bSuccess);
						InstallUtils.CleanUpOrphanApplications();
					}
					else
					{
						strJson = BuildResultJSON(CallbackPkg.PkgCount, CallbackPkg.PkgLeft, "", strMsg, bSuccess);
					}
				}
			}
			return strJson;
		}

		public void RaiseCallbackEvent(String eventArgument)
		{
			// ASP.NET calls this before GetCallbackResult in the same request, which is why
			// CallbackPkg is set by the time it is read.
			CallbackPkg = PkgCallback.Parse(eventArgument);
		}

		private String BuildResultJSON(Int32 iPkgCount, Int32 iPkgLeft, String strName, string strMsg, bool bSuccess)
		{
			JsonObject jsonObject = new JsonObject(new String[] { "pkgCount", "pkgLeft", "name", "message", "success" }, new Object[] { iPkgCount, iPkgLeft, strName, strMsg, bSuccess });
			StringBuilder sb = new StringBuilder();
			using (TextWriter tw = new StringWriter(sb))
			{
				using (JsonWriter jsonWrite = new JsonTextWriter(tw))
				{
					jsonObject.Export(jsonWrite);
				}
			}
			return sb.ToString();
		}

		protected String BuildHTMLError(Exception ex)
		{
			String message = ex.Message;
			// The messages of the whole InnerException chain are joined with blank lines, and
			// those line breaks then become <br /> tags for HTML display.
			ex = ex.InnerException;
			while (null != ex)
			{
				message += Environment.NewLine + Environment.NewLine + ex.Message;
				ex = ex.InnerException;
			}
			return string.IsNullOrEmpty(message) ? string.Empty : message.Replace(Environment.NewLine, "<br />");
		}

		private class PkgCallback
		{
			public Int32 PkgCount = 0;
			public Int32 PkgLeft = 0;

			public static PkgCallback Parse(String str)
			{
				PkgCallback parsedCB = new PkgCallback();
				// The argument needs exactly two ';'-separated parts. Int32.Parse throws if either
				// part is not a number.
				if (!string.IsNullOrEmpty(str) && str.Split(';').Length == 2)
				{
					parsedCB.PkgCount = Int32.Parse(str.Split(';')[0]);
					parsedCB.PkgLeft  = Int32.Parse(str.Split(';')[1]);
				}
				else
				{
					parsedCB.PkgCount = -1;
					parsedCB.PkgLeft = -1;
				}
				return parsedCB;
			}
		}
	}
}
