/*
 * Fills a summary for one directory application. It sets a type label by matching the
 * application's business-object type name, and shows an impersonation link only when the tagged
 * privilege check passes. It also sets a login link built from the current request's host, scheme
 * and port. InitControl drives it all and calls ResolveLoginURL, which returns an empty string
 * when no URL can be built, so the link keeps its declared state.
 */
using System;
using System.Web.UI.HtmlControls;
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
    public class ApplicationSummaryControl : UserControlBase
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected LoginImpersonateControl ImpersonateLogin;
        protected Label LabelApplicationType;
        protected HtmlAnchor ImpersonateLink;
        protected HyperLink LinkApplicationURL;

        /// <summary>
        /// Does nothing when app is null; otherwise each part is set on its own, so an unknown type
        /// still gets its impersonation and login links.
        /// </summary>
        public void InitControl(Privitix.Directory.Application app)
        {
            if (app != null)
            {
                if (app.BOType == typeof(WelmeRel.VehicleTracker.VehicleTrackerApplication).FullName)
                {
                    LabelApplicationType.Text = "VehicleTracker";
                }
                else if (app.BOType == typeof(WelmeRel.SiteAdminApplication.SiteAdminApplication).FullName)
                {
                    LabelApplicationType.Text = "SiteAdmin";
                }
                else
                {
                    // The label keeps its declared text in this case.
                    m_nlog.Warn("Unknown application type = {0}", app.BOType);
                }

				if (ApplicationTagManager.CheckTaggedApplicationPrivilege("_UseImpersonatedLogin", app.ID, app.BOType))
				{
					// Add app id to anchor
					this.ImpersonateLink.Attributes["data-impersonate"] = app.ID.ToString();
				}
				else
				{
					// Hidden rather than left without a data-impersonate id.
					this.ImpersonateLink.Visible = false;
				}

				string strURL = ResolveLoginURL(app);
                if(!String.IsNullOrEmpty(strURL))
				{
                    LinkApplicationURL.NavigateUrl = strURL;
                    LinkApplicationURL.Text = strURL;
				}
            }
        }

        /// <summary>
        /// Only IWebApplication instances get a URL; for others, and on any exception while
        /// building it, the result is an empty string, which InitControl skips.
        /// </summary>
        protected virtual string ResolveLoginURL(Privitix.Directory.Application app)
        {            
			string strURL = string.Empty;
			

			try 
            {
				if (app is IWebApplication)
                {
					IWebApplication theApp = app as IWebApplication;
                    string path = Request.ApplicationPath + "/" + theApp.GetApplicationPath(WebApplicationType.Main);
                    path += "/Index.aspx";
                    
                    UriBuilder uriBuilder = new UriBuilder();
                    uriBuilder.Host = Request.Url.Host;         // add the host
                    uriBuilder.Scheme = Request.Url.Scheme;     // add scheme (http/https)
                    // Example: ApplicationPath "/" and main path "Tracker" give
                    // "//Tracker/Index.aspx", collapsed here to "/Tracker/Index.aspx"; with app id
                    // 7 the query becomes appid=7.
                    uriBuilder.Path = path.Replace("//", "/");        // add path
                    uriBuilder.Query = "appid=" + app.ID.ToString();
					int port = Request.Url.Port;
					// Port 80 is not copied onto the builder, while any other port, such as 8080,
					// is set explicitly.
					if (port != 80)
					{
						uriBuilder.Port = port;
					}

					strURL = uriBuilder.ToString();
				}
			}
			catch (Exception ex)
			{
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error resolving application url for app: {0}", app);
			}
            
			return strURL;
        }  
    }
}
