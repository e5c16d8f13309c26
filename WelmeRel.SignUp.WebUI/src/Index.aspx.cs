/*
 * Serves the login page. Its WebContext is built lazily from the "appid" query string, so it
 * carries that application and its locale when one is found, and the default locale otherwise.
 * Errors are only logged; nothing is shown on the page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Localization;
using Privitix.DAO;
using Privitix.Directory;
using WelmeRel.SignUp.Application;
using Privitix.Configuration;
using WelmeRel.SignUp.Web;

namespace WelmeRel.SignUp.WebUI
{
    public class Index : SignUpWebApplication
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created once per page instance by WebContext and returned on every later read.
        /// </summary>
        Privitix.ApplicationContext m_Context = null;

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected WelmeRel.WebControls.LoginControl LoginControl;

        protected override void OnPageLoad(object sender, EventArgs e)
        {
            // Gives the login control the language section named "GenericComponents".
            LoginControl.Lang = base.Locale.Lang["GenericComponents"];
        }
    
        protected override void OnError(string strDetailsMessage, Exception ex)
        {
            if (ex != null)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                m_nlog.Error("Error in base web app. Message: {0}", ex.Message);
            }

            if (strDetailsMessage != null)
            {
                m_nlog.Error("Error in base web app. strDetailsMessage: {0}", strDetailsMessage);
            }
        }

        protected override bool CheckAccess
        {
            get
            {
                return false;  // Since this is the login page.
            }
        }

        public override Privitix.ApplicationContext WebContext
        {
            get
            {
                if (m_Context == null)
                {
                    SignUpApplication app = null;
                    Locale lctMatch = null;
                    int parsedAppID = 0;
                    // For example, "?appid=12" loads application 12 and its locale. A missing or
                    // non-numeric value such as "abc" skips this block and leaves app null.
                    if( (Request.QueryString["appid"] != null) && int.TryParse(Request.QueryString["appid"], out parsedAppID))
                    {
                        app = new SignUpApplication();
                        app.LoadByID(parsedAppID);
                        lctMatch = LocaleFactory.CreateLocale(app, ServerConfiguration.LanguagesAbsolutePath);
                    }

                    // This also covers an application whose locale could not be created: the
                    // default locale is used, and the loaded app is kept.
                    if (lctMatch == null)
                    {
                        lctMatch = LocaleFactory.CreateLocale(ServerConfiguration.LanguagesAbsolutePath);
                    }
                    
                    m_Context = new Privitix.ApplicationContext(null, app, lctMatch);
                }

                return m_Context;
            }
        }
    }
}
