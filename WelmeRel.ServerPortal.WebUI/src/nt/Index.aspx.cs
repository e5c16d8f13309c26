/*
 * Signs in the request's Windows identity. On load it authenticates that identity with the
 * client's address, stores the new session's ID and application ID in the session cookie, and
 * redirects to the application gateway. A user unknown to the server, or any other failure, is
 * logged with the client address and shown in the status panel. The panel's OK button leads back
 * to the portal's login page, and an authorization failure goes to that page directly.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Threading;

using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.Directory.Security;
using Privitix.Web;

using NLog;

namespace WelmeRel.ServerPortal.WebUI.nt
{
    public partial class Index : System.Web.UI.Page
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region Events
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every load, postbacks included, so a sign-in is attempted again before any
            // button handler runs.
            this.DoLogin();

        }

        /// <summary>
        /// Login using AD account.
        /// </summary>
        private void DoLogin()
        {
            String redirectTo;

            try
            {
                redirectTo = "../AppGateway.aspx";

                Privitix.Directory.AuthenticationManager AuthenticationMgr = new Privitix.Directory.AuthenticationManager();
                // The identity is the one set by the host's authentication for this request, and
                // the client address is passed with it.
                Privitix.Directory.Session session = AuthenticationMgr.AuthenticateActiveDirectory(HttpContext.Current.User.Identity, HttpContext.Current.Request.UserHostAddress);

                if (!String.IsNullOrEmpty(redirectTo))
                {
                    // Set session cookie
                    SessionCookie sessionCookie = SessionCookie.Get(HttpContext.Current);
                    sessionCookie.SessionID = session.ID;
                    sessionCookie.ApplicationID = session.ApplicationID;

                    // Passing false lets the request finish normally instead of ending it with a
                    // ThreadAbortException.
                    Response.Redirect(redirectTo, false);
                }
            }
            catch (UserNotFoundException ex)
            {
                m_nlog.ErrorException("Active directory user does not exists in WelmeRel Server. \nIP: " + HttpContext.Current.Request.UserHostAddress, ex);
                this.DisplayMessage("Active directory user does not exists in WelmeRel Server. IP: " + HttpContext.Current.Request.UserHostAddress);
            }
            catch (AuthorizationException ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString() + "\nIP: " + HttpContext.Current.Request.UserHostAddress, ex);
                // This redirect overload ends the request at once. The ThreadAbortException it
                // raises is not caught by the handlers below.
                Response.Redirect("../Index.aspx");
            }
            catch (ThreadAbortException)
            {
                //Do nothing
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString() + "\nIP: " + HttpContext.Current.Request.UserHostAddress, ex);
                this.DisplayMessage(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Button_Click Event, if user want to retry signing in
        /// </summary>
        protected void ButtonOK_Click(object sender, EventArgs e)
        {
            // Sends the user to the portal's login page rather than retrying the Windows sign-in
            // here.
            Response.Redirect("../Index.aspx");
        }

        private void DisplayMessage(string strMessage)
        {
            // The status panel is made visible only here, styled as an error.
            this.LabelStatus.Text = strMessage;
            this.PanelStatus.CssClass = "error";
            this.PanelStatus.Visible = true;
        }
        #endregion

    }
}
