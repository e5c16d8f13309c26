using System;
using System.Text;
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
    /// Abstract base class for an email connection
    /// </summary>
    public abstract class EmailConnection : NmeaConnection
    {
        /// <summary>
        /// Base for connections that reach a device by email; the device address is fixed when the
        /// connection is created.
        /// </summary>
        private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        private string m_strEmail = null;

        /// <summary>
        /// EmailConnection constructor
        /// </summary>
        /// <param name="strEmail"></param>
        protected EmailConnection(string strEmail)
        {
            m_strEmail = strEmail;
        }
        /// <summary>
        /// Implements WelmeRel.Online.Net.NmeaConnection:Transport
        /// </summary>
        public override string Transport
        {
            get
            {
                return TransportConst.EMAIL;
            }
        }

        /// <summary>
        /// Implements WelmeRel.Online.Net.NmeaConnection:ClientAddress
        /// </summary>
        public override string ClientAddress
        {
            get
            {
                // Before login there is no Device, so the address from the constructor is used;
                // afterwards the device's current Email wins.
                return Device == null ? m_strEmail : Device.Email;
            }
        }

        /// <summary>
        /// Implements WelmeRel.Online.Net.NmeaConnection:DoProtocolToDevice
        /// </summary>
        /// <param name="arrData"></param>
        protected override void DoProtocolToDevice(byte[] arrData)
        {
            // Protocol output is sent as a UTF-8 body with the same text as the subject, addressed
            // to this connection's client address.
            string strBody = Encoding.UTF8.GetString(arrData);

            EmailMessage email = new EmailMessage(null, ClientAddress, strBody, strBody, false);

            m_EmailToDevice(email);
        }

        /// <summary>
        /// Forwards the email to device. Triggers connection notify EmailConnection:RawDataToDevice
        /// </summary>
        /// <param name="email"></param>
        public virtual void EmailToDevice(EmailMessage email)
        {
            // The send happens first; if it throws, no RawDataToDevice notification fires.
            m_EmailToDevice(email);
            // Trigger connection:Notify
            string strSubj = email.Subject;
            if (strSubj == null)
            {
                // A null subject would make GetBytes throw, so an empty payload is reported
                // instead.
                strSubj = "";
            }
            // Only the subject is passed to notify listeners, as ASCII; non-ASCII characters
            // become '?'.
            this.TriggerRawDataToDevice(Encoding.ASCII.GetBytes(strSubj));
        }

        private void m_EmailToDevice(EmailMessage email)
        {
            // Every outgoing mail goes through this check, which rejects any recipient other than
            // this connection's address. The comparison is an exact ordinal string match, so case
            // matters.
            if (email.ClientAddress != this.ClientAddress)
            {
                throw new InvalidOperationException("You may not send Email to a different address than the connection was created for");
            }

            SendEmail(email);
        }

        /// <summary>
        /// Forwards the email to WelmeRel. Not supported.
        /// </summary>
        /// <param name="email"></param>
        public virtual void EmailToWelmeRel(EmailMessage email)
        {
            throw new NotImplementedException("POP not implemeted.");
        }

        /// <summary>
        /// Sends email to the device
        /// </summary>
        /// <param name="email"></param>
        public abstract void SendEmail(EmailMessage email);

        /// <summary>
        /// Gets the email route provider this connection is using (may be null, when none)
        /// </summary>
        [Obsolete("Use GetMatchingProvider(EmailMessage msg) instead.")]
        public abstract EmailMessageProvider GetProvider();


        /// <summary>
        /// Email has no inbound stream to open, so starting does nothing.
        /// </summary>
        public override void Start() { }
    }
}
