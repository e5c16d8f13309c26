/*
 * Edits the site-wide settings for reverse-geocode error notifications: a flag that turns the
 * alert on and the address it is sent to. OnLoaded fills the checkbox and email box from
 * SiteSettings, but only on the first load, and falls back to the default site administrator's
 * email when no address is stored. The checkbox handler keeps the email box enabled only while
 * notifications are on. OnClick_Save writes the values back with SetValue followed by Update, then
 * shows either the success block or the error block.
 */
using static Privitix.Localization.Language;
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Privitix.Web.UI;
using Privitix.Directory;
using WelmeRel.Online;

namespace WelmeRel.WebControls
{
    public partial class GeocoderErrors : UserControlBase, ILayoutContent
    {
        public void OnLoaded(bool bIsPostBack)
        {
            // Both message blocks are hidden on every call, so a result shown by an earlier save
            // disappears on the next round trip unless the save handler shows it again.
            divSuccess.Visible = false;
            divError.Visible = false;

            if (!bIsPostBack)
            {
                SiteSettings siteSettings = SettingsManager.GetSiteSettings();
                object val = siteSettings.GetValue("REVERSE_GEOCODE_ERRORS_NOTIFICATION_ALERT_SUBSCRIBER_ENABLED");
                // A missing setting reads as null and is treated as disabled.
                chkEnableNotification.Checked = val != null ? (bool)val : false;
                txtEmail.Enabled = chkEnableNotification.Checked;

                object val1 = siteSettings.GetValue("REVERSE_GEOCODE_ERRORS_NOTIFICATION_ALERT_SUBSCRIBER_EMAIL");
                string email = val1 != null ? (string)val1 : null;
                if (string.IsNullOrEmpty(email))
                {
                    // In WelmeRel v3 server version there is no Email field and no way to changed Notification Subscriber Email 
                    // so as a workaround we update Notification Subscriber Email with first registered SiteAdmin user if it is not set
                   GateUser  siteAdminUser = GateUser.GetDefaultSiteAdminAdministrator();
                    if (siteAdminUser != null)
                    {
                        email = siteAdminUser.Email; 
                    }
                }

                // This may still be null or empty when no administrator is found. The fallback
                // address only fills the box, so it is stored only when the user saves.
                txtEmail.Text = email;
            }
        }

        protected void chkEnableNotification_CheckedChanged(object sender, EventArgs e)
        {
            // Runs on the checkbox change event and mirrors the new checked state onto the email
            // box.
            txtEmail.Enabled = (sender as CheckBox).Checked;
        }

        protected void OnClick_Save(object sender, EventArgs e)
        {
            try
            {
                SiteSettings siteSettings = SettingsManager.GetSiteSettings();
                if (chkEnableNotification.Checked)
                {
                    // Notifications are on: a valid address is accepted, and so is an empty box.
                    // Only then are both settings written; otherwise nothing is saved and the
                    // error block is shown.
                    if (string.IsNullOrEmpty(txtEmail.Text) || User.IsValidEmail(txtEmail.Text))
                    {
                        siteSettings.SetValue("REVERSE_GEOCODE_ERRORS_NOTIFICATION_ALERT_SUBSCRIBER_EMAIL", txtEmail.Text);
                        siteSettings.SetValue("REVERSE_GEOCODE_ERRORS_NOTIFICATION_ALERT_SUBSCRIBER_ENABLED", chkEnableNotification.Checked);
                        siteSettings.Update();
                        divSuccess.Visible = true;
                    }
                    else
                    {
                        lblError.Text = "Invalid email";
                        divError.Visible = true;
                    }
                }
                else
                {
                    // Notifications are off: only the flag is written, so the stored email stays
                    // as it was.
                    siteSettings.SetValue("REVERSE_GEOCODE_ERRORS_NOTIFICATION_ALERT_SUBSCRIBER_ENABLED", chkEnableNotification.Checked);
                    siteSettings.Update();
                    divSuccess.Visible = true;
                }
            }
            catch
            {
                // Any exception from reading or saving the settings ends here with a generic
                // message.
                lblError.Text = "Failed to save settings";
                divError.Visible = true;
            }
        }
    }
}
