using System;
using System.Web.UI.WebControls;

using Privitix.Directory;
using Privitix.Web.UI;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    /// <summary>
    /// Edits the automatic logout of an application, or of the site when the application is null: the
    /// number of idle minutes after which a session is logged out (setting AutoLogoutInterval; 0 or none
    /// means never). In batch mode (InitBatch) an "update" checkbox tells whether to apply it.
    /// </summary>
    public partial class AutoLogoutControl : UserControlBase
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raised when the value is changed, so the host can ask for a save.
        /// </summary>
        public event EventHandler RequiresSave;

        /// <summary>
        /// Shows the stored interval of the application (null: of the site).
        /// </summary>
        public void InitControl(Application app)
        {
            LabelAutoLogoutError.Text = string.Empty;
            int iMinutes = (int)m_GetSettings(app).GetValue(Privitix.Localization.SettingsKeys.AUTO_LOGOUT_INTERVAL, null, typeof(int), 0);
            CheckBoxEnableAutoLogout.Checked = iMinutes > 0;
            TextBoxAutoLogoutInterval.Enabled = iMinutes > 0;
            TextBoxAutoLogoutInterval.Text = iMinutes > 0 ? iMinutes.ToString() : string.Empty;
        }

        /// <summary>
        /// Shows the "update" checkbox used when several applications are edited at once.
        /// </summary>
        public void InitBatch()
        {
            cbUpdateAutoLogout.Visible = true;
        }

        /// <summary>
        /// Stores the interval for the application (null: for the site); a disabled or invalid interval
        /// clears it.
        /// </summary>
        public void Save(Application app)
        {
            Settings settings = m_GetSettings(app);
            int iMinutes = this.AutoLogoutInterval;
            settings.SetValue(Privitix.Localization.SettingsKeys.AUTO_LOGOUT_INTERVAL, iMinutes > 0 ? (object)iMinutes : null);
            settings.Update();
            if (app != null)
                SettingsManager.ResetApplicationCache(app.ID);
            else
                SettingsManager.ResetSiteSettingsCache();
            m_nlog.Info("Saved auto logout interval {0} of {1}", iMinutes, app != null ? "application " + app.ID : "the site");
        }

        /// <summary>
        /// The interval in minutes; 0 when disabled or not a positive number.
        /// </summary>
        public int AutoLogoutInterval
        {
            get
            {
                int iMinutes = 0;
                if (!CheckBoxEnableAutoLogout.Checked || !Int32.TryParse(TextBoxAutoLogoutInterval.Text.Trim(), out iMinutes) || iMinutes < 0)
                {
                    iMinutes = 0;
                }
                return iMinutes;
            }
        }

        public bool UpdateAutoLogout
        {
            get { return cbUpdateAutoLogout.Checked; }
        }

        /// <summary>
        /// The checkbox and the text box report their change here (AutoPostBack / OnTextChanged in the markup).
        /// </summary>
        protected void Value_Changed(object sender, EventArgs e)
        {
            TextBoxAutoLogoutInterval.Enabled = CheckBoxEnableAutoLogout.Checked;
            LabelAutoLogoutError.Text = CheckBoxEnableAutoLogout.Checked && this.AutoLogoutInterval == 0 ? "The interval must be a number of minutes greater than 0" : string.Empty;
            if (RequiresSave != null)
            {
                RequiresSave(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The application's settings or the site's, loaded fresh for writing.
        /// </summary>
        private static Settings m_GetSettings(Application app)
        {
            if (app != null)
            {
                ApplicationSettings appSettings = new ApplicationSettings();
                appSettings.LoadByNamespaceAndAppID(Settings.WelmeRelServerNamespace, app.ID);
                return appSettings;
            }
            SiteSettings siteSettings = new SiteSettings();
            siteSettings.LoadByNamespace(Settings.WelmeRelServerNamespace);
            return siteSettings;
        }
    }
}
