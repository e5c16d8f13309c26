/*
 * Lists the applications a session's user may open and sends the browser to one of them. On the
 * first load the session is loaded from the cookie's session ID, and the user's applications
 * become absolute URLs in the drop-down list. A list with exactly one entry redirects at once;
 * otherwise the button's click handler redirects to the selected URL. Any failure while loading
 * expires the session cookie and returns the user to Index.aspx. Localized text comes from a
 * locale that is created on first use and cached for the page instance.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Privitix.Directory;
using Privitix.Localization;
using System.Text;
using Privitix.Configuration;

namespace WelmeRel.ServerPortal.WebUI
{

    using LanguageClass = Privitix.Localization.Language;

    public partial class AppGateway : System.Web.UI.Page
    {
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        #region events

        protected void Page_Load(object sender, EventArgs e)
        {
            // Set on every request, postbacks included; reading Lang is what first creates the
            // cached Locale.
            Page.Title = Lang.Server["GC_PAGE_TITLE_APPGATEWAY"];
            btnGoToApp.Text = Lang.Server["GC_PAGE_APPGATEWAY_GOTOAPP_BUTTONTEXT"];

            // Only the first request loads the session and fills the list; a postback comes from
            // the button and is handled by btnGoToApp_Click.
            if (!IsPostBack)
            {
                try
                {
                    Session session = new Session();
                    session.Load(this.m_iGetSessionID());

                    m_bindDropDownListApps(session.UserID);
                    
                    // if theres only one application available, go there automatically
                    if (ddlApplications.Items.Count == 1)
                    {
                        String redirectTo = ddlApplications.Items[0].Value;
                        m_nlog.Info("Redirecting User = {0} to URL = {1}", session.UserID, redirectTo);
                        // Passing false does not end the response, so the rest of the page
                        // lifecycle still runs after the redirect is set.
                        Response.Redirect(redirectTo, false);
                    }
                }
                catch (SessionExpiredException)
                {
                    // Invalid the cookie.
                    Response.Cookies["PrivitixSessionID"].Expires = DateTime.Now.AddHours(-24.0);
                    Response.Redirect("Index.aspx", false);
                }
                catch (SessionDoesNotExistException)
                {
                    // Invalid the cookie.
                    Response.Cookies["PrivitixSessionID"].Expires = DateTime.Now.AddHours(-24.0);
                    Response.Redirect("Index.aspx", false);
                }
                catch(Exception ex)
                {
					// Unexpected errors are logged and then get the same cookie expiry and
					// redirect as the two session failures.
					m_nlog.ErrorException("Exception in Page_Load", ex);
                    // Invalid the cookie.
                    Response.Cookies["PrivitixSessionID"].Expires = DateTime.Now.AddHours(-24.0);
                    Response.Redirect("Index.aspx", false);
                }
            }
        }
        #endregion

        #region Control events

        protected void btnGoToApp_Click(object sender, EventArgs e)
        {
            m_nlog.Info("Redirecting to = {0}", ddlApplications.SelectedValue);

            // Passing true ends the response here; the selected value is the full URL built in
            // m_bindDropDownListApps.
            Response.Redirect(ddlApplications.SelectedValue, true);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds one item per application for which the user holds _WebLogin, sorted by name
        /// ignoring case; each item's value is an absolute URL to that application's Index.aspx
        /// with its ID in the query.
        /// </summary>
        private void m_bindDropDownListApps( int iUserID)
        {
            List<ApplicationBag> apps = new List<ApplicationBag>(
                new ApplicationReader().GetApplicationsByUserWithPrivileges(iUserID, "_WebLogin")
            );

            apps.Sort(delegate(ApplicationBag a, ApplicationBag b)
            {
                return
                    (String.Compare(a.Name, b.Name,
                                   StringComparison.InvariantCultureIgnoreCase));
            });

            foreach (ApplicationBag app in apps)
            {
                String sAppBoType = app.BOType;
                String sApplicationFolder = String.Empty;
                int iAppID = app.ID;

                UriBuilder uriBuilder = new UriBuilder();
                uriBuilder.Host = this.Request.Url.Host;
                uriBuilder.Scheme = this.Request.Url.Scheme;
                // On port 80 the port is left unset, so the URL shows no port; any other port,
                // such as 8080, is copied in.
                if (Request.Url.Port != 80)
                {
                    uriBuilder.Port = Request.Url.Port;
                }

                // Known application types map to a subfolder; any other type keeps the empty
                // folder, so its link points to the Index.aspx beside this page.
                if (sAppBoType == "WelmeRel.BuddyTracker.BuddyTrackerApplication")
                {
                    sApplicationFolder = "/BuddyTracker";
                }
                else if (sAppBoType == "WelmeRel.VehicleTracker.VehicleTrackerApplication")
                {
                    sApplicationFolder = "/VehicleTracker";
                }
                else if (sAppBoType == "WelmeRel.SiteAdminApplication.SiteAdminApplication")
                {
                    sApplicationFolder = "/SiteAdmin";
                }
                else if (sAppBoType == "WelmeRel.SignUp.Application.SignUpApplication")
                {
                    sApplicationFolder = "/SignUp";
                }

                string curPath = this.Request.Url.AbsolutePath;
                // Drops the page name to get the current directory. For example,
                // /Portal/AppGateway.aspx gives /Portal, so a VehicleTracker application with ID 7
                // gets /Portal/VehicleTracker/Index.aspx?appid=7.
                string absolutePath = curPath.Substring(0, curPath.LastIndexOf('/'));

                StringBuilder path = new StringBuilder();
                path.Append(absolutePath);
                path.Append(sApplicationFolder);
                path.Append("/Index.aspx");

                uriBuilder.Path = path.ToString();
                uriBuilder.Query = String.Format("appid={0}", iAppID);

                // add the new item
                ListItem item = new ListItem();
                item.Text = app.Name;
                item.Value = uriBuilder.ToString();

                this.ddlApplications.Items.Add(item);
            }
        }

		private int m_iGetSessionID()
        {
            return Privitix.Web.SessionCookie.Get(this.Context).SessionID;
		}

		#endregion

        #region Private properties

        private Privitix.Localization.Locale Locale
        {
            get
            {
                // Created on first use and reused for the rest of this page instance.
                if (this.m_locale == null)
                {
                    m_locale = LocaleFactory.CreateLocale(ServerConfiguration.LanguagesAbsolutePath);
                }
                return m_locale;
            }
        }

        public Privitix.Localization.Language.Module Lang
        {
            get
            {
                return Locale.Lang["GenericComponents"];
            }
        }

        #endregion

        #region Instance variables

        private Privitix.Localization.Locale m_locale = null;
        #endregion
    }
}
