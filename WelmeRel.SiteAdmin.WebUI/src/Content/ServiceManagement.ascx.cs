/*
 * Shows whether a service is running and starts or stops it with one button. The start, stop and
 * status calls come from the host page when it is a SiteAdminPage, and m_setStatus reads the
 * status and sets the button caption and status label to match. Every load refreshes the status,
 * and each click toggles the service and then refreshes again.
 */
#region

using System;
using System.Web.UI.WebControls;
using Privitix.Web.UI;

#endregion

namespace WelmeRel.SiteAdmin.WebUI.Content
{
    public class ServiceManagement : UserControlBase, ILayoutContent
    {
        #region Fields

        protected Label lblServiceStatus;
        protected Label LabelErrorMsg;
        protected Button btnStartStopButton;
        protected Label LabelError;

        #endregion

        #region Public Methods

        public void OnLoaded(Boolean bIsPostBack)
        {
            try
            {
                // master is null when the host page is not a SiteAdminPage, and then no status is
                // shown.
                if (this.master != null)
                {
                    m_setStatus();
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                LabelError.Text = ex.Message;
            }
        }

        #endregion

        #region Protected Methods

        protected void btnStartStop_Click(object sender, EventArgs e)
        {
            try
            {
                // Toggles on the current state: a running service is stopped and any other is
                // started; the status is read again afterwards so the caption matches the new
                // state.
                if (master.IsServiceRunning())
                {
                    master.StopService();
                }
                else
                {
                    master.StartService();
                }

                m_setStatus();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                LabelError.Text = ex.Message;
            }
        }

        #endregion

        #region Private Methods

        void m_setStatus()
        {
            try
            {
                if (master.IsServiceRunning())
                {
                    btnStartStopButton.Text = "Stop";
                    lblServiceStatus.Text = "Running...";
                }
                else
                {
                    btnStartStopButton.Text = "Start";
                    lblServiceStatus.Text = "Stopped";
                }
            }
            catch (Exception ex)
            {
                // When the status cannot be read, the button is disabled so no start or stop is
                // tried, and the status shows Unknown.
                m_nlog.ErrorException("Error while checking Service status", ex);

                btnStartStopButton.Enabled = false;
                btnStartStopButton.Text = "Stop";
                lblServiceStatus.Text = "Unknown";
                LabelErrorMsg.Text = "Privitix.SysMonitor Service is not installed or running";
            }
        }

        /// <summary>
        /// Gets the <see cref="SiteAdminPage"/> that this <see cref="ServiceManagement"/> is in.
        /// </summary>
        /// <value>
        /// The current <see cref="SiteAdminPage"/>.
        /// </value>
        SiteAdminPage master
        {
            get
            {
                // as returns null instead of throwing when the page is another type.
                return Page as SiteAdminPage;
            }
        }

        #endregion

        #region Static

        private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #endregion
    }
}
