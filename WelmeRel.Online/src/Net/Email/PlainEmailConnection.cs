/*
 * Plain text email connection. It creates a PlainEmailProtocol for itself and sends each outgoing
 * email through the email route provider that the provider manager matches to that message. When
 * no provider matches, it logs an error and fails with a QueueFatalError.
 */
using System;
using Privitix.Message;
using WelmeRel.Client;
using WelmeRel.Online.Message;
using Privitix.Directory;
using NLog;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using Jayrock.Json;
using WelmeRel.Online.Net.Providers;
using Privitix.Mail;
using Ionic.Zip;

namespace WelmeRel.Online.Net.Email
{
    /// <summary>
    /// Plain text email connection
    /// </summary>
    public class PlainEmailConnection : EmailConnection
    {
        private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// PlainEmailConnection constructor
        /// </summary>
        /// <param name="strEmail"></param>
        public PlainEmailConnection(String strEmail)
            : base(strEmail)
        {
        }

        /// <summary>
        /// Implements WelmeRel.Online.Net.Nmea.NmeaConnection:CreateProtocol
        /// </summary>
        /// <returns></returns>
        protected override Protocol CreateProtocol()
        {
            return new PlainEmailProtocol(this);
        }

        [Obsolete("Use SendMail(EmailMessage msg) instead.")]
        public override EmailMessageProvider GetProvider()
        {
            ProviderManager pm = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().ProviderManager;
            // The as cast gives null when the registered object is not an EmailMessageProvider.
            return pm.GetMessageProvider(typeof(SmtpPopEmailMessageProvider)) as EmailMessageProvider;
        }

        public override void SendEmail(EmailMessage msg)
        {
            ProviderManager pm = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().ProviderManager;
            // The provider is chosen per message, so different addresses can route through
            // different providers.
            EmailRouteProvider pr = pm.GetMatchingEmailProvider(msg);

            if (pr == null)
            {
                // The address is added to the log and error text only when present; an empty
                // address adds nothing.
                string strMsg = String.IsNullOrEmpty(msg.ClientAddress) ? "" : " for email: " + msg.ClientAddress;
                m_nlog.Error("Failed to get the an email provider. ProviderManager.GetMatchingEmailProvider() returned null" + strMsg);
                throw new QueueFatalError("Failed to get a matching email route provider" + strMsg);
            }

            // Delivery and any delivery failure are left entirely to the matched provider.
            pr.SendEmail(msg);
        }
    }
}
