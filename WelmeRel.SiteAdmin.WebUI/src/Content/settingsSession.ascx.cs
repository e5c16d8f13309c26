/*
 * Wraps AutoLogoutControl with save and cancel buttons and message panels. The first request
 * initializes the control. Save stores its values and reports success or error, cancel initializes
 * the control again, and a RequiresSave signal highlights the button box with a needs-save notice.
 */
#region

using System;
using Privitix.Web.UI;
using System.Web.UI;
using System.Web.UI.WebControls;

#endregion

namespace WelmeRel.SiteAdmin.WebUI.Content
{
    public class SettingsSession : UserControl, ILayoutContent
    {
        #region Controls

        protected Panel ErrorMessagePanel;
        protected Label ErrorLabel;
        protected Panel StatusMessagePanel;
        protected Label SuccessLabel;
        protected WelmeRel.SiteAdmin.WebUI.Controls.AutoLogoutControl AutoLogoutControl;
        protected Panel ButtonBoxPanel;
        protected Button ButtonSave;
        protected Button ButtonCancel;
        protected Label NeedsSave;

        #endregion

        #region Public methods

        public void OnLoaded(Boolean bIsPostBack)
        {
            // Initializing only on the first request keeps unsaved edits across postbacks.
            if (!bIsPostBack)
            {
                this.AutoLogoutControl.InitControl(null);
            }
        }

        #endregion

        #region Protected methods

        protected void ButtonSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Success is shown only when Save returns; an exception is logged and its message
                // shown in the error panel.
                AutoLogoutControl.Save(null);
                m_setStatus("Saved settings successfully!");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_setError(ex.Message);
            }
        }

        protected void ButtonCancel_Click(object sender, EventArgs e)
        {
            // Reloads the control, dropping unsaved edits.
            AutoLogoutControl.InitControl(null);
        }

        protected void LocalizationControl_RequiresSave(object sender, EventArgs e)
        {
            ButtonBoxPanel.CssClass = "notice";
            ButtonBoxPanel.Visible = true;
            NeedsSave.Visible = true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Nothing in this class hides these panels again once shown.
        /// </summary>
        private void m_setStatus(string statusText)
        {
            StatusMessagePanel.Visible = true;
            SuccessLabel.Text = statusText;
        }

        private void m_setError(string errorText)
        {
            ErrorMessagePanel.Visible = true;
            ErrorLabel.Text = errorText;
        }

        #endregion

        #region Fields

        static private readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        #endregion
    }
}
