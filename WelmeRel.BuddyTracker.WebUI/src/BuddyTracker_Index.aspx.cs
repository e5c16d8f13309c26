/*
 * Serves an entry page that holds a login control and a register button. Page_Load hands the
 * language module to the login control and sets the button text. A DatabaseException raised there
 * sends the user to the site admin page. Other exceptions are only logged. The language module
 * comes from a locale built on first use. That locale is tied to the application whose id is taken
 * from the "appid" query value or the login control. If there is no such id, or loading the
 * application fails, a default locale is used.
 */
using static Privitix.Localization.Language;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Privitix.Web.UI;
using Privitix.Localization;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Configuration;
using NLog;

namespace WelmeRel.BuddyTracker.WebUI
{
    public class BuddyTracker_Index : PageBase
    {
        #region Controls
        protected HtmlForm form1;
        protected WelmeRel.WebControls.LoginControl LoginControl;
        protected Button ButtonRegister;
        #endregion Controls

        #region Local vars
        private Locale m_locale = null;
        /// <summary>
        /// -1 means "not yet resolved"; while no source gives an id it stays -1, so m_AppId tries
        /// both sources again on every read.
        /// </summary>
        private int m_iAppId = -1;
		
		private static Logger m_logger = LogManager.GetCurrentClassLogger();
		#endregion Local vars

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                this.LoginControl.Lang = this.Lang;
                
                this.m_SetTexts();
            }
            catch (DatabaseException ex)
            {
                m_logger.ErrorException("Database error in login control, redirecting to SiteAdmin", ex);
                // The one-argument Redirect also ends the response, so no further page processing
                // runs after this.
                Response.Redirect("~/SiteAdmin/Index.aspx");
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Database error in login control", ex);
            }

        }

        private void m_SetTexts()
        {
            this.ButtonRegister.Text = this.Lang.Server["BT_INDEX_REGBUDDYTRACKER_REGBUTTONTEXT"];    
        }

        protected void ButtonRegister_Click(object sender, EventArgs e)
        {
            String strAppId = String.Empty;
            if (this.LoginControl.ApplicationId > 0)
            {
                // Only positive ids are passed on, e.g. id 7 gives "Register.aspx?appid=7".
                strAppId = "?appid=" + this.LoginControl.ApplicationId;
            }
            
            // Passing false lets the page lifecycle finish instead of ending the response at this
            // point.
            Response.Redirect("Register.aspx" + strAppId, false);
        }

        public Privitix.Localization.Language.Module Lang { get { return this.Locale.Lang["BuddyTracker"]; } }

        private Locale Locale
        {
            get
            {
                // The locale is built once per page instance and then reused by every later read
                // of Lang.
                if (this.m_locale == null)
                {
                    if (this.m_AppId > 0)
                    {
                        try
                        {
                            Privitix.Directory.Application objApp = new Privitix.Directory.Application();
                            objApp.LoadByID(this.m_AppId);
                            m_locale = LocaleFactory.CreateLocale(objApp, ServerConfiguration.LanguagesAbsolutePath);
                        }
                        catch { }
                    }
                    // This covers both a missing id and a failed load, so the property never
                    // returns null from this path.
                    if (this.m_locale == null)
                    {
                        m_locale = LocaleFactory.CreateLocale(ServerConfiguration.LanguagesAbsolutePath);
                    }
                }
                return this.m_locale;
            }
        }

        private int m_AppId
        {
            get
            {
                if (m_iAppId == -1)
                {
                    // The query string takes precedence over the login control.
                    if (Request.QueryString["appid"] != null)
                    {
                        m_iAppId = int.Parse(Request.QueryString["appid"]);
                    }
                    else if (this.LoginControl != null)
                    {
                        if (this.LoginControl.ApplicationId > 0)
                        {
                            m_iAppId = this.LoginControl.ApplicationId;
                        }
                    }
                }
                return m_iAppId;
            }
        }
    }
}
