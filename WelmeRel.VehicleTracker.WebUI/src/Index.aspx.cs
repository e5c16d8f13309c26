/*
 * Login page. It builds its own application context from the optional appid query parameter
 * instead of from a session. It gives the LoginControl the VehicleTracker language module and
 * vetoes a finished login when the new session lacks _WebLogin. Errors during setup are logged and
 * shown in LabelMainErrorMessage instead of being thrown.
 */
using static Privitix.Localization.Language;
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Localization;
using Privitix.Web.Script.Plugin;
using WelmeRel.VehicleTracker.WebUI;
using WelmeRel.WebControls;
using Privitix.Web;
using Privitix.Web.Application;

namespace WelmeRel.VehicleTracker.WebUI
{
    public class Index : VehicleTrackerPage
    {      
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected Label LabelMainErrorMessage;
        protected LoginControl LoginControl;
        protected Label LabelLoginError;

        protected override void Page_Load(object sender, EventArgs e)
        {
			LabelMainErrorMessage.Text = String.Empty;
			LabelLoginError.Text = String.Empty;
		
			try
			{

				LoginControl.Lang = Lang;
                // The handler is attached on every load, postbacks included. It cancels the login
                // through e2.Cancel and shows the localized error text.
                LoginControl.LogedIn += delegate(object sender2, LoginEventArgs e2)
                {
                    // Check that the user has
                    if (!e2.Session.CheckApplicationPrivilege("_WebLogin"))
                    {
                        e2.Cancel = true;
                        LabelLoginError.Text = Lang.Server["VT_AUTH_ERROR_NO_WEBLOGIN"];
                    }
                };
			
				Page.Title = Lang.Server["VT_PAGE_TITLE_INDEX"];
			}
			catch(Exception err)
			{
				m_nlog.ErrorException(err.GetType().FullName, err);
				m_nlog.Error("Error Loading VehicleTracker Index = {0}", err.Message);
				LabelMainErrorMessage.Text = "Error loading Vehicle tracker Index. Details: " + err.Message;
			}
        }
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// User controls on this page receive this page's context and the VehicleTracker language
        /// module.
        /// </summary>
        public override void OnUserControlRequestContext(Privitix.Web.UI.UserControlBase ctrl, out Privitix.ApplicationContext context, out String strLanguageModuleName)
        {
            // We are asumming that it is the language module of the root application that is to be used as the language of the WelmeRel.Admin application
            context = this.WebContext;
            strLanguageModuleName = "VehicleTracker";
        }

        /// <summary>
        /// Looked up on each access with no caching. It goes through WebContext, so a failed
        /// context build triggers that getter's redirect.
        /// </summary>
        public Module Lang
        {
            get
            {
                return WebContext.Locale.Lang["VehicleTracker"];
            }
        }

        private Privitix.ApplicationContext m_Context = null;
        /// <summary>
        /// Built once per page instance, without a session. When appid parses, the locale comes
        /// from that application; for example, appid=5 loads application 5. Otherwise the locale
        /// uses the default languages path and the application stays null.
        /// </summary>
        public override Privitix.ApplicationContext WebContext
        {
            get
            {
                try
                {
                    if (m_Context == null)
                    {
                        VehicleTrackerApplication app = null;
                        Locale locale = null;
                        int iApplicationID = 0;
                        if (Request.QueryString["appid"] != null && int.TryParse(Request.QueryString["appid"], out iApplicationID))
                        {
                            app = new VehicleTrackerApplication();
                            app.LoadByID(iApplicationID);
                            locale = Privitix.Localization.LocaleFactory.CreateLocale(app, Privitix.Configuration.ServerConfiguration.LanguagesAbsolutePath);
                        }
                        if (locale == null)
                        {
                            locale = Privitix.Localization.LocaleFactory.CreateLocale(Privitix.Configuration.ServerConfiguration.LanguagesAbsolutePath);
                        }
                        m_Context = new Privitix.ApplicationContext(null, app, locale);
                    }
                }
                catch (Exception exception)
                {
                    m_nlog.ErrorException(exception.GetType().FullName, exception);
                    m_nlog.Error("Error creating web context. {0}", exception.Message);

                    // On failure the session cookie is cleared and the browser is sent to
                    // Index.aspx. This Redirect overload also ends the response.
                    SessionCookie sc = SessionCookie.Get(Context);
                    sc.Clear();
                    Response.Redirect("Index.aspx");
                }
                return m_Context;
            }
        } 
    }
}
