#region

using System;
using System.Diagnostics;
using System.Web.UI.WebControls;
using WelmeRel.Deploy.TargetFramework;
using Privitix.Web.UI;
using WelmeRel.Online.Net.Tcp;

#endregion

namespace WelmeRel.SiteAdmin.WebUI.Content
{
	public class TargetFramework : UserControlBase, ILayoutContent
	{
		#region - Constants -

		/// <summary>
		/// A steps on the webform
		/// </summary>
		protected enum Step
		{
			UsingNet4X,
			Activate
		}

		#endregion
		#region Fields

		protected Panel pnlInfo;
		protected Label lblInfo;
		protected Panel pnlError;
		protected Label lblError;
		protected PlaceHolder phActivate;
		protected PlaceHolder phNoteForIIS;
		protected PlaceHolder phNoteForService;
		protected Button btnActivate;
		protected PlaceHolder phUsingNet4;

		private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		#endregion

		/// <summary>
		/// Called when page is loaded.
		/// </summary>
		/// <param name="bIsPostBack">True if its a PostBack.</param>
		public void OnLoaded(bool bIsPostBack)
		{
			// The check runs only on the first load. After a postback the visible step stays as
			// rendered.
			if (!bIsPostBack)
			{
				try
				{
					var validator = new FrameworkValidator();
					var net4 = new Version(4, 0);

					// IIS and the service are checked separately, so each shows its own note and
					// can be switched independently.
					bool iisClrMismatch = !validator.ValidateIISClrFor(net4);
					bool serviceClrMismatch = !validator.ValidateServiceClrFor(net4);

					// If some assemblies has mismatched framework then show the "Activate" step.
					if (iisClrMismatch || serviceClrMismatch)
					{
						phNoteForIIS.Visible = iisClrMismatch;
						phNoteForService.Visible = serviceClrMismatch;

						ShowStep(Step.Activate);
					}
					else
					{
						ShowStep(Step.UsingNet4X);
					}
				}
				catch (Exception x)
				{
					m_nlog.ErrorException("Error occured on TargetFramework page: ", x);
					SetError(x.Message);
				}
			}
		}

		/// <summary>
		/// Handles the Click event of the Activate button.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected void Activate_Click(object sender, EventArgs e)
		{
            // The client is created outside the try so that the finally block can always
            // disconnect it, even when validation throws before the connection is made.
            var client = new WelmeRelClientTrust();
		    try
            {
	            // The framework is checked again at click time, so the server is asked to change
	            // only what still mismatches.
	            var validator = new FrameworkValidator();
		        var net4 = new Version(4, 0);

	            bool iisClrMismatch = !validator.ValidateIISClrFor(net4);
	            bool serviceClrMismatch = !validator.ValidateServiceClrFor(net4);

	            string appPool = null;
	            if (iisClrMismatch)
	            {
	                string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
	                // A process name containing "express" is taken to mean IIS Express, which has
	                // no application pool to reconfigure.
	                if (processName.IndexOf("express", StringComparison.InvariantCultureIgnoreCase) > -1)
	                {
	                    throw new InvalidOperationException("Automatic configuration is not supported for IIS Express. " +
	                                                        "Please contact support@vendor.example for assistance.");
	                }

	                // environment variable "APP_POOL_ID" is added by IIS7
	                appPool = System.Environment.GetEnvironmentVariable("APP_POOL_ID");
	                // The pool name is required only when IIS itself has to switch. For a
	                // service-only change, appPool stays null.
	                if (String.IsNullOrEmpty(appPool))
	                {
	                    throw new InvalidOperationException("Could not detect the current Application Pool.");
	                }
	            }

	            // Now try to activate framework.
                client.ConnectTrusted();
                client.CmdToServer(new FrameworkActivatorCmdBuilder(serviceClrMismatch, iisClrMismatch, appPool));

                // The wording depends on what was switched. An IIS change needs the page reopened,
                // and a service change needs time for the service to start.
                SetInfo("The configuration has been changed successfully. " +
                        (serviceClrMismatch ? "Wait a minute to let the service finish the startup, then" : String.Empty) +
                        (iisClrMismatch ? " please close and open this page to see the changes." : " please refresh the page to see the changes."));

                // Disabled to prevent a second activation request from the same page.
                btnActivate.Enabled = false;
            }
            catch (Exception ex)
            {
	            m_nlog.ErrorException("Error occured on TargetFramework page: ", ex);
                SetError(ex.Message);
            }
			finally
			{
				client.Disconnect();
			}
		}

		/// <summary>
		/// Show the specified step.
		/// </summary>
		/// <param name="step">The step to show.</param>
		protected void ShowStep(Step step)
		{
			// Exactly one step placeholder is visible at a time.
			phUsingNet4.Visible = (step == Step.UsingNet4X);
			phActivate.Visible = (step == Step.Activate);
		}

        /// <summary>
        /// Set the error label.
        /// </summary>
        protected void SetError(string strError)
        {
            pnlError.Visible = true;
            lblError.Text = strError;
        }

        /// <summary>
        /// Set the info label.
        /// </summary>
        protected void SetInfo(string strInfo)
        {
            pnlInfo.Visible = true;
            lblInfo.Text = strInfo;
        }
    }
}
