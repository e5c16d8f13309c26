/*
 * Edits an application's message quotas: caps and reset periods for outgoing email and SMS, the
 * address that receives limit alerts, and settings contributed by plugin controls. OnInit loads
 * one control per registered quota plugin into a placeholder on every request, and
 * GetPluginControls finds them there, so InitControl, InitBatch, Validate and Save all reach the
 * same plugins. InitControl reads the application's settings into the fields and Validate checks
 * the entered text. Save writes the fields and each plugin's settings into one settings object,
 * then updates it once at the end.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Privitix.Directory;
using Privitix.Web.UI;
using Privitix.Validation;

using WelmeRel.Online;
using WelmeRel.Online.MessageLimitations;
using WelmeRel.Online.PluginableSettings;
using WelmeRel.Online.Quota;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public partial class ApplicationQuotasControl : UserControlBase, IValidatable
    {
        /// <summary>
        /// Shared by every instance of the control; Validate writes warnings to it.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Plugin controls are added during Init on every request, postbacks included, so they
        /// exist before posted values and view state are restored to them. The ID is the control's
        /// type name with dots turned into underscores, which gives each plugin the same ID on
        /// every request.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
 	        base.OnInit(e);
            foreach (QuotaSettingsPlugin pluginSetting in QuotaSettingsPlugin.GetPlugins())
            {
                Control control = LoadControl(pluginSetting.VirtualASCXFilePath);
                control.ID = control.GetType().FullName.Replace(".", "_");
                PlaceHolderPluginable.Controls.Add(control);
            }     
        }

        /// <summary>
        /// Loads one application's settings into the fields, after clearing any stale error marks.
        /// </summary>
        public void InitControl(int iAppID)
        {
            m_resetErrors();
            Privitix.Directory.ApplicationSettings appSettings = SettingsManager.GetApplicationSettings(iAppID);

            DropDownListEmailReset.Items.Clear();
            // Both reset lists are filled with the names of QuotaLimitPeriod, and each name is
            // also the item value, so a stored reset string selects the item with that exact name.
            foreach (string str in Enum.GetNames(typeof(QuotaLimitPeriod)))
            {
                DropDownListEmailReset.Items.Add(new ListItem(str, str));
            }

            object oValue = appSettings.GetValue("OUTGOING_APPLICATION_EMAIL_LIMIT");
            // A missing limit shows as 0.
            TextBoxMaximumEmails.Text = (oValue == null ? 0.ToString() : oValue.ToString());

            object resetString = appSettings.GetValue("OUTGOING_APPLICATION_EMAIL_LIMIT_RESET");
            if (resetString != null)
            {
                // With no stored value, the list keeps its first item selected.
                DropDownListEmailReset.SelectedValue = (string)resetString;
            }

            DropDownListSMSReset.Items.Clear();
            foreach (string str in Enum.GetNames(typeof(QuotaLimitPeriod)))
            {
                DropDownListSMSReset.Items.Add(new ListItem(str, str));
            }

            oValue = appSettings.GetValue("OUTGOING_APPLICATION_SMS_LIMIT");
            TextBoxMaximumSMS.Text = (oValue == null ? 0.ToString() : oValue.ToString());

            resetString = appSettings.GetValue("OUTGOING_APPLICATION_SMS_LIMIT_RESET");
            if (resetString != null)
            {
                DropDownListSMSReset.SelectedValue = (string)resetString;
            }

            object iEmailToValue = appSettings.GetValue("LIMIT_ALERT_APPLICATION_SUBSCRIBER_EMAIL");
            if (iEmailToValue != null)
            {
                TextBoxEmailTo.Text = (string)iEmailToValue;
            }
            else
            {
                // Use default administrator if no application notification email has been set
                GateUser defaultAdministrator = GateUser.GetDefaultSiteAdminAdministrator();
                if (defaultAdministrator != null && !String.IsNullOrEmpty(defaultAdministrator.Email))
                {
                    TextBoxEmailTo.Text = defaultAdministrator.Email;
                }
            }

            // Each plugin creates its own settings object, fills it from the same application
            // settings and then receives it.
            foreach(ISettingControlPlugin control in GetPluginControls())
            {
                SettingsPlugin settings = control.CreateSettings();
                settings.Load(appSettings);                
                control.InitControl(settings);                          
            }
          
        }

        /// <summary>
        /// Shows the per-field update checkboxes and lets each plugin show its own.
        /// </summary>
        public void InitBatch()
        {
            cbUpdateMaxEmail.Visible = true;
            cbUpdateEmailQuotaReset.Visible = true;
            cbUpdateMaxSMS.Visible = true;
            cbUpdateSMSQuotaReset.Visible = true;
            cbUpdateEmailTo.Visible = true;

            foreach (ISettingControlPlugin control in GetPluginControls())
            {
                control.InitBatch();
            }        
        }

        /// <summary>
        /// Lazily yields every plugin's batch key/value pairs in placeholder order; nothing is read
        /// until the caller enumerates the result.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> GetBatchPluginProperties()
        {
            foreach (ISettingControlPlugin control in GetPluginControls())
            {
                foreach (KeyValuePair<string, object> pair in control.GetSettings().GetBatchProperties())
                {
                    yield return pair;
                }
            }
        }

        /// <summary>
        /// Writes every field back unconditionally. Blank or invalid limits are stored as 0 by the
        /// EmailLimit and SMSLimit getters, so only a prior Validate call catches bad text.
        /// </summary>
        public void Save(int iAppID)
        {
            Privitix.Directory.ApplicationSettings appSettings = SettingsManager.GetApplicationSettings(iAppID);        
            appSettings.SetValue("OUTGOING_APPLICATION_EMAIL_LIMIT", EmailLimit);
            appSettings.SetValue("OUTGOING_APPLICATION_EMAIL_LIMIT_RESET", EmailLimitReset);

            appSettings.SetValue("OUTGOING_APPLICATION_SMS_LIMIT", SMSLimit);
            appSettings.SetValue("OUTGOING_APPLICATION_SMS_LIMIT_RESET", SMSLimitReset);

            // If no notification email is specified, use the default administrator's
            // email when there is one.
            if (String.IsNullOrEmpty(EmailTo))
            {
                GateUser defaultAdministrator = GateUser.GetDefaultSiteAdminAdministrator();
                if (defaultAdministrator != null && !String.IsNullOrEmpty(defaultAdministrator.Email))
                {
                    appSettings.SetValue("LIMIT_ALERT_APPLICATION_SUBSCRIBER_EMAIL", defaultAdministrator.Email);
                }
                else
                {
                    // With neither an entered address nor an administrator email, the stored alert
                    // address is deleted rather than set to empty.
                    appSettings.RemoveValue("LIMIT_ALERT_APPLICATION_SUBSCRIBER_EMAIL");
                }
            }
            else
            {
                appSettings.SetValue("LIMIT_ALERT_APPLICATION_SUBSCRIBER_EMAIL", EmailTo);
            }

            // Plugins write into the same settings object before the single Update call, so their
            // values are included; moving Update above this loop would leave them out.
            foreach(ISettingControlPlugin control in GetPluginControls())
            {
                control.GetSettings().Save(appSettings);
            }       
            
            appSettings.Update();
        }

        /// <summary>
        /// Keeps only the placeholder children that implement ISettingControlPlugin, skips the
        /// rest, and yields them lazily.
        /// </summary>
        protected IEnumerable<ISettingControlPlugin> GetPluginControls()
        {
            foreach (Control control in PlaceHolderPluginable.Controls)
            {
                ISettingControlPlugin pluginsettings = control as ISettingControlPlugin;
                if(pluginsettings != null)
                    yield return pluginsettings;
            }           
        }
              
        #region IValidatable Members

        [CustomValidation("APP_QUOTAS")]
        public IEnumerable<ValidationError> Validate()
        {
            // Clears the previous round's labels and error image so only current errors show.
            m_resetErrors();

            List<ValidationError> errors = new List<ValidationError>();

            try
            {
                // Blank text is accepted and later saved as 0. Int32.Parse throws on non-digits or
                // values beyond Int32 range, and the catch reports that as not a number; 0 passes.
                // For example, "abc" gives the format error, "-3" the negative error and "" none.
                if (TextBoxMaximumEmails.Text != String.Empty)
                {
                    int emails = Int32.Parse(TextBoxMaximumEmails.Text);
                    if (emails < 0)
                    {
                        m_nlog.Warn("Invalid email quota in update application: Quota cannot be negative");
                        LabelMaximumEmailsError.Text = "Email quota needs cannot be negative";
                        errors.Add(new ValidationError("Email quota needs cannot be negative", Severity.Error));
                    }
                }
            }
            catch (Exception)
            {
                m_nlog.Warn("Invalid email quota format in update application");
                LabelMaximumEmailsError.Text = "Email quota must be a number";
                errors.Add(new ValidationError("Email quota must be a number", Severity.Error));
            }

            try
            {
                if (TextBoxMaximumSMS.Text != String.Empty)
                {           
                    // Same rules as the email quota.
                    int sms = Int32.Parse(TextBoxMaximumSMS.Text);
                    if (sms < 0)
                    {
                        m_nlog.Warn("Invalid SMS quota in update application: Quota cannot be negative");
                        LabelMaximumSMSError.Text = "SMS quota needs cannot be negative";
                        errors.Add(new ValidationError("SMS quota needs cannot be negative", Severity.Error));
                    }
                }
            }
            catch (Exception)
            {
                m_nlog.Warn("Invalid SMS quota format in update application");
                LabelMaximumSMSError.Text = "SMS quota must be a number";
                errors.Add(new ValidationError("SMS quota must be a number", Severity.Error));
            }

            // SubscriberEmail
            if (TextBoxEmailTo.Text != String.Empty)
            {
                // An empty address skips this check; Save then falls back to the default
                // administrator's email.
                if (!User.IsValidEmail(TextBoxEmailTo.Text))
                {
                    m_nlog.Warn("Invalid email for quota notification in update application");
                    LabelEmailToError.Text = "Invalid email address";
                    errors.Add(new ValidationError("Invalid email address", Severity.Error));
                }
            }

            foreach(ISettingControlPlugin plugin in GetPluginControls())
            {
                // Plugin errors are appended after the built-in ones and also count toward showing
                // the error image below.
                errors.AddRange(plugin.Validate());
            }

            if (errors.Count > 0)
            {
                QuotasErrorImage.Visible = true;
            }

            return errors;
        }

        /// <summary>
        /// Used by InitControl and Validate; it clears only the three built-in labels and the
        /// image.
        /// </summary>
        private void m_resetErrors()
        {
            LabelMaximumEmailsError.Text = String.Empty;
            LabelMaximumSMSError.Text = String.Empty;
            LabelEmailToError.Text = String.Empty;

            QuotasErrorImage.Visible = false;
        }

        public int EmailLimit
        {
            get
            {
                int iLimit = 0;
                // TryParse sets the out value to 0 on failure, so blank or non-numeric text gives
                // 0.
                int.TryParse(TextBoxMaximumEmails.Text, out iLimit);
                return iLimit;               
            }
        }

        public string EmailLimitReset
        {
            get
            {
                return DropDownListEmailReset.SelectedValue;
            }
        }

        public int SMSLimit
        {
            get
            {
                int iLimit = 0;
                int.TryParse(TextBoxMaximumSMS.Text, out iLimit);
                return iLimit;
            }
        }

        public string SMSLimitReset
        {
            get
            {
                return DropDownListSMSReset.SelectedValue;
            }
        }

        /// <summary>
        /// Returned exactly as typed, empty included; Save treats empty as a request to use the
        /// default administrator.
        /// </summary>
        public string EmailTo
        {
            get
            {
                return TextBoxEmailTo.Text;
            }
        }

        /// <summary>
        /// These Update properties report the batch checkboxes that InitBatch makes visible.
        /// </summary>
        public bool UpdateEmailLimit
        {
            get
            {
                return cbUpdateMaxEmail.Checked;
            }
        }

        public bool UpdateEmailLimitReset
        {
            get
            {
                return cbUpdateEmailQuotaReset.Checked;
            }
        }

        public bool UpdateSMSLimit
        {
            get
            {
                return cbUpdateMaxSMS.Checked;
            }
        }

        public bool UpdateSMSLimitReset
        {
            get
            {
                return cbUpdateSMSQuotaReset.Checked;
            }
        }

        public bool UpdateEmailTo
        {
            get
            {
                return cbUpdateEmailTo.Checked;
            }
        }

        #endregion
    }
}
