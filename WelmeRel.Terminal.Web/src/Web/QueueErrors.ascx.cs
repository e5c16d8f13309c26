/*
 * Lets an administrator configure alerts for queue failures: the recipient email, a retry count,
 * and whether the `_ExternalNotification` command sends failure notifications. On first load the
 * site settings fill the form, and the repeater is bound to that single command. Each save button
 * works on its own postback and writes straight to storage. Both message panels are hidden at the
 * start of every load, so a success or error message only shows for the postback that set it.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Terminal.Presentation;

using Privitix.Web.UI;
using Privitix.Message;
using Privitix.Directory;
using Privitix.DAO;

namespace WelmeRel.Terminal.Web
{
    /// <summary>
    /// Backend code for the Queue Errors settings section.
    /// </summary>
    public class QueueErrors : UserControlBase, ILayoutContent
    {
        protected HtmlGenericControl divSuccess;
        protected HtmlGenericControl divError;
        protected Label lblError;
        protected TextBox txtEmail;
        protected TextBox txtRetryCount;
        protected RegularExpressionValidator RegularExpressionValidator;
        protected Button btnSaveEmail;
        protected Repeater RepeaterQueueErrors;
        protected Button btnSaveFailureNotiication;

        public void OnLoaded(bool bIsPostBack)
        {
            divSuccess.Visible = false;
            divError.Visible = false;

            // On initial page load.
            if (!bIsPostBack)
            {
                // Find the site setting for this (load the Email & Retry count)
                SiteSettings settings = SettingsManager.GetSiteSettings();
                object objEmail = settings.GetValue("QUEUE_ERRORS_FAILURE_ALERT_SUBSCRIBER_EMAIL");
                // The direct cast assumes the stored value is a string; any other type throws
                // here.
                string strEmail = objEmail != null ? (string)objEmail : null;
                object objRetryCount;

                // If no email or invalid site setting, set it to the default admin user email if we have one.
                if (string.IsNullOrEmpty(strEmail)) 
                {
                    // When no subscriber email is stored yet, the default site administrator's
                    // email, if any, fills the box. An email saved as empty therefore shows this
                    // fallback again on the next first load.
                    GateUser administrator = GateUser.GetDefaultSiteAdminAdministrator();
                    if (administrator != null)
                    {
                        strEmail = administrator.Email;
                    }
                }

                // Populate existing settings.
                objRetryCount = settings.GetValue("QUEUE_ERRORS_FAILURE_ALERT_RETRY_COUNT");

                txtEmail.Text = strEmail;
                // If no retry count is stored, 2 is shown.
                txtRetryCount.Text = (objRetryCount != null ? objRetryCount : 2).ToString();


                // Populate repeater with _ExternalNotification site command.
                List<GateCmd> cmds = new List<GateCmd>();
                // Only this one command, found by device definition 0 and its name, is listed, so
                // the repeater always gets a one-element list.
                GateCmd cmd = new GateCmdReader().GetByDeviceDefinitionAndName(0, "_ExternalNotification");

                cmds.Add(cmd);

                RepeaterQueueErrors.DataSource = cmds;
                RepeaterQueueErrors.DataBind();
            }
        }

        /// <summary>
        /// Save the failure notification setting of each listed command.
        /// </summary>
        public void OnClick_SaveFailureNotiication(object sender, EventArgs e)
        {
            foreach (RepeaterItem item in RepeaterQueueErrors.Items)
            {
                // Header, footer and separator items are skipped because only data items hold the
                // `lblCmdID` label and the checkbox.
                if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
                    using (AutoTransaction autoTrn = new AutoTransaction())
                    {
                        // The command is reloaded by the ID kept in the item's label. Text that is
                        // not an integer makes `int.Parse` throw.
                        GateCmd cmd = new GateCmdReader().GetByCommandID(int.Parse(((Label)item.FindControl("lblCmdID")).Text));

                        cmd.WriteFailureNotificationEnabled(((CheckBox)item.FindControl("chkIsFailureNotificationEnabled")).Checked);
                        // Each item gets its own `AutoTransaction`, committed right after its flag
                        // is written.
                        autoTrn.Commit();
                    }
            }
        }

        /// <summary>
        /// Save the recipient email (and retry count if it is valid).
        /// </summary>
        public void OnClick_SaveEmail(object sender, EventArgs e)
        {
            try
            {
                // An empty email passes this check and is stored as empty. Any non-empty text must
                // pass `User.IsValidEmail`. The retry count text is stored as entered.
                if (string.IsNullOrEmpty(txtEmail.Text) || User.IsValidEmail(txtEmail.Text))
                {
                    SiteSettings settings = SettingsManager.GetSiteSettings();
                    settings.SetValue("QUEUE_ERRORS_FAILURE_ALERT_SUBSCRIBER_EMAIL", txtEmail.Text);
                    settings.SetValue("QUEUE_ERRORS_FAILURE_ALERT_RETRY_COUNT", txtRetryCount.Text);
                    settings.Update();
                    divSuccess.Visible = true;
                }
                else
                {
                    lblError.Text = "Invalid email";
                    divError.Visible = true;
                }
            }
            catch
            {
                // Any exception from loading, setting or updating the settings ends here, and only
                // this generic message is shown.
                lblError.Text = "Failed to save settings";
                divError.Visible = true;
            }
        }
    }
}
