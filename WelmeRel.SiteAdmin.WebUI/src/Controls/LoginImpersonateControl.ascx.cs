/*
 * Lets an administrator sign in as another user of an application. On the button click it reads
 * the application and user IDs from two hidden fields and asserts a tagged privilege for that
 * application. It then creates a directory session for the user, records a login activity, stores
 * the session in the session cookie and redirects to the site page that matches the application's
 * type. Authorization failures are ignored silently and other errors are only logged, so the user
 * sees no message.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public class LoginImpersonateControl : Privitix.Web.UI.UserControlBase
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected System.Web.UI.HtmlControls.HtmlInputHidden hfUID;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfAID;
        protected System.Web.UI.WebControls.Button LoginImpersonated;

        protected void LoginImpersonated_Clicked(object sender, EventArgs e)
        {
            try
            {
                int applicationID = 0;
                int userId = 0;

                // TryParse leaves 0 when the value is empty or not numeric, for example "abc", and
                // the check below then skips all work.
                int.TryParse(hfAID.Value, out applicationID); // Application Id
                int.TryParse(hfUID.Value, out userId); // User Id

                if (applicationID > 0 && userId > 0)
                {
                    // Check if the administrator user is able to impersonate
                    Privitix.Directory.Application app = new Privitix.Directory.Application();
                    app.LoadByID(applicationID);

                    // An AuthorizationException from here is caught by the first catch and
                    // ignored, so no session is created and no redirect happens.
                    Privitix.Directory.ApplicationTagManager.AssertTaggedApplicationPrivilege("_UseImpersonatedLogin", applicationID, app.BOType);

                    // Create session for user
                    Privitix.Directory.Session session = new Privitix.Directory.AuthenticationManager().CreateSession(userId, HttpContext.Current.Request.UserHostAddress, applicationID);
                    // The activity is recorded before the target page is chosen, so a login is
                    // logged even when no redirect follows.
                    new Privitix.Directory.Activity.ActivityManager().Register(Privitix.Directory.Activity.InterfaceType.Desktop, Privitix.Directory.Activity.ActivityOptions.Login, session);

                    string siteUrl = "";

                    // Matching uses the end of the type name; a type matching none of the three
                    // leaves siteUrl empty, so the session exists but no redirect happens.
                    if (session.Application.BOType != null && (session.Application.BOType.EndsWith("VehicleTrackerApplication")))
                    {
                        siteUrl = "../VehicleTracker/Index.aspx?appid=" + applicationID;
                    }
                    else if (session.Application.BOType != null && (session.Application.BOType.EndsWith("BuddyTrackerApplication")))
                    {
                        siteUrl = "../BuddyTracker/index.aspx?appid=" + applicationID;
                    }
                    else if (session.Application.BOType != null && (session.Application.BOType.EndsWith("SiteAdminApplication")))
                    {
                        siteUrl = "../SiteAdmin/index.aspx?appid=" + applicationID;
                    }

                    if (!string.IsNullOrEmpty(siteUrl))
                    {
                        // The cookie is updated before redirecting so the target page picks up the
                        // impersonated session.
                        Privitix.Web.SessionCookie sessionCookie = Privitix.Web.SessionCookie.Get(HttpContext.Current);
                        sessionCookie.SessionID = session.ID;
                        sessionCookie.ApplicationID = session.ApplicationID;
                        
                        // Redirect ends the request by throwing ThreadAbortException, which the
                        // second catch absorbs so it is not logged as an error.
                        Response.Redirect(siteUrl);
                    }
                }
            }
            catch (Privitix.Directory.Security.AuthorizationException)
            {
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Used in redirect
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error impersonating user. Message {0}", ex.Message);
            }
        }
    }
}
