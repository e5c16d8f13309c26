/*
 * Provides the common base for SignUp web pages on top of the Privitix PageBase. Page_Load runs
 * the derived page's OnPageLoad and turns any exception into log entries plus a call to the
 * derived OnError. Locale, session, application and the SignUp language module are read from the
 * current WebContext on each access. On a session exception the user is logged out and redirected
 * to the index page, keeping the application ID in the URL.
 */
using static Privitix.Localization.Language;
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using NLog;

using Privitix.Directory;
using Privitix.DAO;
using Privitix.Web.UI;
using Privitix.Localization;

using WelmeRel.SignUp.Application;


namespace WelmeRel.SignUp.Web
{
    public abstract class SignUpWebApplication : PageBase
    {
        #region LogHandling

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        private Locale m_locale;
        private int m_iAppID;

        #region Event Handling
        /// <summary>
        /// Catches every exception from OnPageLoad so none escapes Page_Load. Each one is logged
        /// with its type name and message, and OnError decides what the user sees.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                OnPageLoad(sender, e);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                m_nlog.Error("Exception during page_Load. Message = {0}", ex.Message);

                OnError(ex.Message, ex);
            }
        }

        protected abstract void OnPageLoad(object sender, EventArgs e);

        //Handles errors
        protected abstract void OnError(string strDetailsMessage, Exception ex);

        //Used to set the language module this class should use
        public override void OnUserControlRequestContext(UserControlBase ctrl, out Privitix.ApplicationContext context, out string strLanguageModuleName)
        {
            // Every user control on these pages gets the page's WebContext and the SignUp language
            // module.
            context = this.WebContext;
            strLanguageModuleName = "SignUp";
        }

        /// <summary>
        /// Runs the base handling first, then logs the user out and redirects. This method always
        /// returns true.
        /// </summary>
        public override bool OnSessionException(Exception ex)
        {
            base.OnSessionException(ex);
            LogOut();
            return true;
        }
        #endregion

        #region Properties
        protected Language.Module Lang
        {
            get
            {
                Language.Module lang = null;
                // On failure the error is logged and passed to OnError, and null is returned, so
                // callers must cope with a null module.
                try
                {
                    lang = this.Locale.Lang["SignUp"];
                }
                catch (Exception e)
                {
                    m_nlog.ErrorException(e.GetType().FullName, e);
                    m_nlog.Error("Error loading SignUp language. Exception = {0}", e.Message);
                    this.OnError("Error loading language. Details: " + e.Message, e);
                }
                return lang;
            }
        }

        protected Locale Locale
        {
            get
            {
                return this.WebContext.Locale;
            }
        }

        protected Session PrivitixSession
        {
            get
            {
                return this.WebContext.Session;
            }
        }

        protected SignUpApplication PrivitixApplication
        {
            get
            {
                // The as cast yields null when the context holds an application of another type.
                return this.WebContext.Application as SignUpApplication;
            }
        }

        private Privitix.Directory.Application m_PrivitixApplication = null;

        private Privitix.Directory.Session m_PrivitixSession = null;

        #endregion
        #region Private Methods
        // Called when user should be logged out from webapp due to missing session.
        protected void LogOut()
        {
            // Go to index or application login page
            int iApplicationID = Privitix.Web.SessionCookie.Get(this.Context).ApplicationID;
            // The ID is read before the cookie is cleared below, since clearing first would lose
            // it. For example, ApplicationID 7 gives Index.aspx?appid=7, while zero or a negative
            // ID leaves plain Index.aspx.
            String strUrl = "Index.aspx";
            if (iApplicationID > 0)
            {
                strUrl += "?appid=" + iApplicationID;
            }

            // Clear cookie on session end
            Privitix.Web.SessionCookie.Get(this.Context).Clear();

            // Redirect to login URL
            this.Response.Redirect(strUrl);  
        }

        protected abstract bool CheckAccess{get;}
        #endregion
    }
}
