/*
 * Lets an administrator set the outgoing e-mail limit and the alert address, and test how e-mail
 * is routed. On a first request BindControls reads the stored limit and subscriber address through
 * SpamBlockManager. Saving validates the form, writes both values to site settings inside a
 * transaction, resets the settings caches and then asks the server to refresh its cache. Preview
 * and test send each build one command and run it through m_ExecuteCmd. Messages go to the host
 * SiteAdmin page, whose labels are cleared at load and again at the start of each handler.
 */
#region

using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Privitix.Directory;
using Privitix.Nmea.Command;
using Privitix.Validation;
using Privitix.Web.UI;
using WelmeRel.Client;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.MessageLimitations;
using WelmeRel.Online.Net.Providers.Command;

#endregion

namespace WelmeRel.SiteAdmin.WebUI.Content
{
    public partial class MessagingEmail : UserControlBase, ILayoutContent
    {
        #region Controls

        protected WelmeRel.WebControls.Providers.Controls.EmailRoutes EmailRoutesControl;
        protected PlaceHolder PlaceHolderEmailLimitatitons;
        protected TextBox TextBoxMessagesAllowed;
        protected TextBox TextBoxAlertEmailAddress;
        protected Button ButtonSaveMessageLimit;
        protected PlaceHolder PlaceHolderTestSettings;
        protected TextBox TextBoxTestTo;
        protected TextBox TextBoxTestSubject;
        protected TextBox TextBoxTestMessage;
        protected Button ButtonPreview;
        protected Button ButtonSendTestEmail;

        #endregion

        #region Public methods

        /// <summary>
        /// Runs on every request before any click handler, so messages from the previous request
        /// are hidden before new ones are shown.
        /// </summary>
        protected override void Page_Load(object sender, EventArgs e)
        {
            m_ResetErrorLabels();
            base.Page_Load(sender, e);
        }

        /// <summary>
        /// Binding from stored settings happens only on the first request, so on a postback the
        /// values the user typed are kept. The PageModeChanged handler is attached on every request
        /// because event handlers are not kept between requests. It is attached after the routes
        /// control's OnLoaded, so a mode change raised during that call is not received here.
        /// </summary>
        public void OnLoaded(Boolean bIsPostBack)
        {
            if (!bIsPostBack)
            {
                this.BindControls();
            }

            this.EmailRoutesControl.OnLoaded(bIsPostBack);
            this.EmailRoutesControl.PageModeChanged += this.EmailRoutesControl_PageModeChanged;
        }

        protected void BindControls()
        {
            try
            {
                var spam = new SpamBlockManager(SpamBlockMessageType.Email);
                spam.GetSettings();
                TextBoxMessagesAllowed.Text = spam.MessageLimit.ToString();
                var strSubscriberEmail = spam.SubscriberEmail;

                // When no subscriber address is stored, the default notification subscriber's
                // address is shown instead; with no such subscriber the box gets the empty or null
                // value.
                if (string.IsNullOrEmpty(strSubscriberEmail))
                {
                    var user = spam.GetDefaultNotificationSubscriber();
                    if (user != null)
                        strSubscriberEmail = user.Email;
                }

                TextBoxAlertEmailAddress.Text = strSubscriberEmail;
            }
            catch (Exception ex)
            {
                // Failures are logged and shown on the page rather than thrown.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error(
                    "Error fetching the message limitations from database. Message: {0}",
                    ex.Message);

                TriggerError(ex.Message);
            }
        }

        #endregion

        #region Protected methods

        protected void ButtonSaveMessageLimit_Click(object sender, EventArgs e)
        {
            var validationErrors = new List<ValidationError>();
            m_ResetErrorLabels();

            try
            {
                // m_ValidateMessageLimitForm is an iterator, so its checks, logging and messages
                // run only here, while AddRange enumerates it; both checks can fail and add two
                // errors.
                validationErrors.AddRange(m_ValidateMessageLimitForm());
                if (validationErrors.Count == 0)
                {
                    var siteSettings = new SiteSettings();

                    // Loading, changing, updating and resetting the caches all happen inside one
                    // AutoTransaction. Commit is the last step, so an exception before it skips
                    // the commit and is reported by the outer catch.
                    using (var transaction = new Privitix.DAO.AutoTransaction())
                    {
                        // Save info
                        siteSettings.LoadByNamespace(Settings.WelmeRelServerNamespace);

                        const string LIMIT_SETTING = "OUTGOING_EMAIL_LIMIT";
                        // An empty box stores null to clear the limit. Otherwise int.Parse cannot
                        // fail here, because validation already accepted the text with
                        // int.TryParse; for example "250" is stored as 250.
                        if (string.IsNullOrEmpty(TextBoxMessagesAllowed.Text))
                            siteSettings.SetValue(LIMIT_SETTING, null);
                        else
                            siteSettings.SetValue(LIMIT_SETTING, int.Parse(TextBoxMessagesAllowed.Text));

                        const string SUBSCRIBER_SETTING = "LIMIT_ALERT_SUBSCRIBER_EMAIL";
                        // An empty box clears the alert address; otherwise the address is stored
                        // trimmed, although validation checked the untrimmed text.
                        if (string.IsNullOrEmpty(TextBoxAlertEmailAddress.Text))
                            siteSettings.SetValue(SUBSCRIBER_SETTING, null);
                        else
                            siteSettings.SetValue(SUBSCRIBER_SETTING, TextBoxAlertEmailAddress.Text.Trim());

                        siteSettings.Update();
                        SettingsManager.ResetAllCaches();
                        transaction.Commit();
                        m_nlog.Info("Saved message limitations.");
                        // Success is reported once the commit is done. The cache notice below is
                        // best effort: its failure is only logged, so the user still sees success.
                        TriggerSuccess("Saved message limitations.");

                        try
                        {
                            // A separate connection as the system user sends the server a Cache
                            // command built from a new SettingsManager.
                            var client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                            client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                            var cmd = new Privitix.Nmea.Command.Cache(new SettingsManager());
                            client.CmdToServer(cmd);
                            client.Disconnect();
                        }
                        catch (Exception ex)
                        {
                            m_nlog.Error(ex.GetType().ToString(), ex);
                            m_nlog.Error("Could not send clear cache command");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error(
                    "Error saving message limitations. Message: {0}",
                    ex.Message);

                TriggerError(ex.Message);
            }
        }

        /// <summary>
        /// Sends a test message to one recipient through the server's routing; the address must be
        /// valid before the command is built. On failure the messages of the exception and each
        /// inner exception are joined, for example outer "Send failed" with inner "Timeout" shows
        /// "Send failed Timeout ".
        /// </summary>
        protected void ButtonSendTestEmail_Click(object sender, EventArgs e)
        {
            m_ResetErrorLabels();
            try
            {
                var strTo = TextBoxTestTo.Text.Trim();
                if (string.IsNullOrEmpty(strTo) || !User.IsValidEmail(strTo))
                {
                    TriggerError("You must specify a valid email address");
                    return;
                }
                var cmdres = m_ExecuteCmd(new SendEmailWithRoutingCmdBuilder(null, strTo, TextBoxTestSubject.Text.Trim(), TextBoxTestMessage.Text.Trim(), false));
                TriggerSuccess("Mail sent OK");
            }
            catch (Exception ex)
            {
                var strError = string.Empty;
                while (ex != null)
                {
                    strError = strError + ex.Message + " ";
                    ex = ex.InnerException;
                }
                TriggerError(strError);
            }
        }

        /// <summary>
        /// Yields one ValidationError per failed check, and also logs and shows each message
        /// itself. Empty fields pass, because an empty value clears that setting on save. For
        /// example, "abc" in the limit box together with an address that IsValidEmail rejects gives
        /// two errors.
        /// </summary>
        private IEnumerable<ValidationError> m_ValidateMessageLimitForm()
        {
            var nEmailsAllowed = 0;

            if (!string.IsNullOrEmpty(TextBoxMessagesAllowed.Text) 
                && !int.TryParse(TextBoxMessagesAllowed.Text, out nEmailsAllowed))
            {
                m_nlog.Warn("Invalid number of emails specified.");
                this.TriggerError("Please specify a valid number of emails");
                yield return new ValidationError("Please specify a valid number of emails");
            }

            if (!string.IsNullOrEmpty(TextBoxAlertEmailAddress.Text) 
                && !Privitix.Directory.User.IsValidEmail(TextBoxAlertEmailAddress.Text))
            {
                m_nlog.Warn("Invalid email address specified for subscriber.");
                this.TriggerError("Please specify a valid email address");
                yield return new ValidationError("Please specify a valid email address");
            }
        }

        /// <summary>
        /// The limitation and test sections are shown only while the e-mail routes are in List mode
        /// and hidden while a route is created or edited.
        /// </summary>
        protected void EmailRoutesControl_PageModeChanged(WelmeRel.WebControls.Providers.RouteProviderControlBase<WelmeRel.Online.Net.Providers.EmailRouteProviderBag>.PageMode pageMode)
        {
            bool bListMode = pageMode == WelmeRel.WebControls.Providers.RouteProviderControlBase<WelmeRel.Online.Net.Providers.EmailRouteProviderBag>.PageMode.List;
            this.PlaceHolderEmailLimitatitons.Visible = bListMode;
            this.PlaceHolderTestSettings.Visible = bListMode;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Logs both values, then shows the exception's message when there is one, else strMessage;
        /// with both null nothing is shown.
        /// </summary>
        protected void OnError(
                Exception ex, 
                string strMessage)
        {
            m_nlog.Error(
                    "Exception = {0}, strMessage = {1}",
                    ex,
                    strMessage);

            if (ex != null)
            {
                TriggerError(ex.Message);
            }
            else if (strMessage != null)
            {
                TriggerError(strMessage);
            }
        }

        /// <summary>
        /// Every message from this control goes through the host page; the cast throws
        /// InvalidCastException if the control sits on a page that is not a SiteAdmin.
        /// </summary>
        protected override void DisplayMessage(string strMessage, string strCssClass)
        {
            var admin = (SiteAdmin)this.Page;
            admin.DisplayMessage(strMessage, strCssClass);
        }

        private void m_ResetErrorLabels()
        {
            var admin = (SiteAdmin)this.Page;
            admin.HideMessageLabels();
        }

        #endregion

        /// <summary>
        /// Asks the server which route provider would handle the recipient, without sending
        /// anything; only the address box is used. The first result parameter is taken as the
        /// provider name, and no parameters or an empty name report no match.
        /// </summary>
        protected void ButtonPreview_Click(object sender, EventArgs e)
        {
            m_ResetErrorLabels();
            try
            {
                string strProvider = null;
                var strTo = TextBoxTestTo.Text.Trim();
                if (string.IsNullOrEmpty(strTo) || !User.IsValidEmail(strTo))
                {
                    TriggerError("You must specify a valid email address");
                    return;
                }
                var cmdres = m_ExecuteCmd(new MatchEmailRouteProviderCmdBuilder(strTo));
                if (cmdres.ParameterCount > 0)
                {
                    strProvider = cmdres.GetParameter(0);
                }
                if (string.IsNullOrEmpty(strProvider))
                {
                    TriggerInfo("No matching provider found.");
                }
                else
                {
                    TriggerInfo("Matching provider: " + strProvider);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error(
                    "Error finding provider. Message: {0}",
                    ex.Message);

                TriggerError(ex.Message);
            }
        }

        /// <summary>
        /// Each call opens a new connection with the system credentials, sends one command,
        /// disconnects and returns the server's reply; any exception passes to the calling
        /// handler's catch.
        /// </summary>
        private static GenericCmd m_ExecuteCmd(Privitix.Nmea.FRCMD cmd)
        {
            var client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
            client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
            var result = client.CmdToServer(cmd);
            client.Disconnect();
            return result;
        }

        #region Static

        static private readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #endregion
    }
}
