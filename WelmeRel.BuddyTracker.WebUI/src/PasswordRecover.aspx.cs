/*
 * Builds a password-recovery page whose texts come from a language module chosen by the "appId"
 * query-string value, with a default locale used when that fails. The Recover button only writes a
 * fixed notice. A private routine takes an address, loads every user with that email, and sends
 * one plain-text mail listing the usernames of activated accounts, using that application's SMTP
 * settings. Each outcome becomes a localized message in LabelMessage.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Privitix.Web.UI;
using NLog;
using Privitix.Directory;
using Privitix.Configuration;

namespace WelmeRel.BuddyTracker.WebUI
{
    public class PasswordRecover : PageBase
    {
        private static Logger m_logger = LogManager.GetCurrentClassLogger();
        protected HtmlForm form1;
        #region Asp Controls definitions
        protected TextBox TextBoxEmail;
        protected Button ButtonRecover;
        protected Label LabelMessage;
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            // Reading Lang here builds the locale on first use.
            Page.Title = Lang.Server["BT_PWDRECOVERYPAGE_TITLE"];
            ButtonRecover.Text = Lang.Server["BT_PAGE_TITLE_PWDRECOVERY"];
        }

        protected void ButtonRecover_Click(object sender, EventArgs e)
        {
            // Writes a fixed English string, not a localized phrase.
            LabelMessage.Text = "Password recovery is disabled";
        }

        /// <summary>
        /// Each branch sets resultMessage, and the message is written to the label once at the end.
        /// </summary>
        private void m_DoRecovery(string emailAddress)
        {
            m_logger.Trace("Enter Email = {0}", emailAddress);
            string resultMessage = string.Empty;
            // An address that fails validation goes straight to the invalid-email message, with no
            // lookup.
            if (Privitix.Directory.User.IsValidEmail(emailAddress) == true)
            {
                Privitix.Directory.UserCollection collUser = new Privitix.Directory.UserCollection();
                WelmeRel.Online.Directory.GateUserSearch user = new WelmeRel.Online.Directory.GateUserSearch();
                collUser.LoadByEmail(emailAddress);

                if (collUser.Count > 0)
                {

                    int activatedCount = 0;
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    sb.AppendLine(Lang.Server["BT_PWDRECOVERY_EMAILCONTENT_PWDRECFROMSITE"]);
                    sb.AppendLine(Lang.Server["BT_PWDRECOVERY_EMAILCONTENT_FOUNDACCOUNTS"] + emailAddress);

                    // Only activated accounts are listed and counted. An address whose accounts
                    // are all inactive gets the same "no account found" message as an unknown
                    // address.
                    foreach (User u in collUser)
                    {
                        if (u.IsActivated == true)
                        {
                            sb.AppendLine();
                            sb.AppendLine(Lang.Server["BT_PWDRECOVERY_EMAILCONTENT_USERNAME"] + u.Username);
                            activatedCount++;
                        }
                    }

                    if (activatedCount > 0)
                    {

                        // The logged count includes accounts that are not activated.
                        m_logger.Trace("Accounts registered with email = {0} : {1}", emailAddress, collUser.Count);
                        try
                        {
                            // Parsed inside the try, so a missing or non-numeric appId ends in the
                            // general catch and the "unable to send" message.
                            int appId = int.Parse(Request.QueryString["appId"]);
                            Privitix.Mail.SMTPSettings smtpSettings = Privitix.Mail.MailSettingsFactory.GetSMTPSettings(appId);
                            Privitix.Mail.MailSender.SendMail(
                                emailAddress,
                                Lang.Server["BT_PWDRECOVERY_EMAILCONTENT_EMAILSUBJECT"],
                                sb.ToString(),
                                false, //isHTML
                                smtpSettings);

                            resultMessage = Lang.Server["BT_PWDRECOVERY_FORM_EMAILSENTMESSAGE"] + emailAddress;
                            m_logger.Info("Password recovered with Email = {0}", emailAddress);
                        }
                        catch (Privitix.Mail.MailException mex)
                        {
                            m_logger.InfoException(mex.Message, mex);
                            // Mail and SMTP failures are logged at Info level. Other exceptions
                            // are logged as errors, but every failure gives the user the same
                            // message.
                            resultMessage = Lang.Server["BT_PWDRECOVERY_FORM_UNABLETOSENDMESSAGE"] + emailAddress;
                        }
                        catch (System.Net.Mail.SmtpException mex)
                        {
                            m_logger.InfoException(mex.Message, mex);
                            resultMessage = Lang.Server["BT_PWDRECOVERY_FORM_UNABLETOSENDMESSAGE"] + emailAddress;
                        }
                        catch (Exception ex)
                        {
                            m_logger.ErrorException(ex.GetType().FullName, ex);
                            m_logger.Error("Exception during Password Recovery");
                            resultMessage = Lang.Server["BT_PWDRECOVERY_FORM_UNABLETOSENDMESSAGE"] + emailAddress;
                        }
                    }
                    else
                    {
                        resultMessage = Lang.Server["BT_PWDRECOVERY_FORM_NOACCOUNTFOUND"] + emailAddress;
                    }
                }
                else
                {
                    resultMessage = Lang.Server["BT_PWDRECOVERY_FORM_NOACCOUNTFOUND"] + emailAddress;
                }
            }
            else
            {
                resultMessage = resultMessage = Lang.Server["BT_PWDRECOVERY_FORM_INVALIDEMAIL"] + emailAddress;
            }

            LabelMessage.Text = resultMessage;

            m_logger.Trace("Exit");
        }

        public Privitix.Localization.Language.Module Lang
        {
            get { return Locale.Lang["BuddyTracker"]; }
        }

        private Privitix.Localization.Locale m_locale = null;
        /// <summary>
        /// Built once per page object. It first tries the application named by "appId"; any
        /// exception from parsing or loading is ignored, and the locale without an application is
        /// used instead.
        /// </summary>
        private Privitix.Localization.Locale Locale
        {
            get
            {
                if (m_locale == null)
                {
                    string languageFile = ServerConfiguration.LanguagesAbsolutePath;
                    try
                    {
                        int appId = int.Parse(Request.QueryString["appId"]);
                        Privitix.Directory.Application application = new Privitix.Directory.Application();
                        application.LoadByID(appId);
                        m_locale = Privitix.Localization.LocaleFactory.CreateLocale(application, languageFile);
                    }
                    catch { }

                    if (m_locale == null)
                    {
                        m_locale = Privitix.Localization.LocaleFactory.CreateLocale(languageFile);
                    }
                }

                return m_locale;
            }
        }
    }
}
