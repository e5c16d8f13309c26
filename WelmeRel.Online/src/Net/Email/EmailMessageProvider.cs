/*
 * Sends an email over SMTP with the application-wide SMTP settings and uses the configured sender
 * address when the message has none.
 */
using System;
using Privitix.Mail;

namespace WelmeRel.Online.Net.Email
{
    /// <summary>
    /// Abstract class for an email message provider
    /// </summary>
    [Obsolete("Use EmailRouteProvider instead.")]
    public abstract class EmailMessageProvider : Privitix.Message.MessageProvider
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// EmailMessageProvider constructor
        /// </summary>
        protected EmailMessageProvider() { }

        /// <summary>
        /// Sends the passed message
        /// </summary>
        /// <param name="message"></param>
        public virtual void SendEmail(EmailMessage message)
        {
            // A null or empty From is replaced by SMTPSettings.Sender, so mail built without a
            // sender, as connections build it, still gets one.
            String strSender = message.From;
            if (String.IsNullOrEmpty(strSender))
            {
                strSender = SMTPSettings.Sender;
            }
            // Credentials, host, port and SSL all come from SMTPSettings, and each access to that
            // property fetches the settings again.
            MailSender.SendMail(
                strSender, 
                message.To,
                message.Subject, message.Message, SMTPSettings.SMTPUsername,
                SMTPSettings.SMTPPassword, SMTPSettings.SMTPHostname, SMTPSettings.SMTPPort, SMTPSettings.SSL, 
                message.IsBodyHtml, message.Attachment);
        }


        /// <summary>
        /// Gets SMTPSettings object
        /// </summary>
        public virtual SMTPSettings SMTPSettings
        {
            get
            {
                // Overridable so a subclass can supply other settings; the base reads them from
                // MailSettingsFactory on every access.
                return MailSettingsFactory.GetSMTPSettings();
            }
        }
    }
}
