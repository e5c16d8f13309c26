using System;
using System.Net.Mail;
using System.IO;
using System.Threading;
using Privitix.Configuration;
using Privitix.Message;
using NLog;
using OpenPop.Pop3;
using OpenPop.Mime;

namespace WelmeRel.Pop
{
    /// <summary>
    /// Checks a mailbox to see if new messages has arrived. If so it inserts a 
    /// ProviderMessage that in turn is read by the MessageListener and forwarded to
    /// the mobile device.
    /// </summary>
    public abstract class PopMessageProvider : PollingMessageProvider
    {
        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected enum EmailState
        {
            Processed,
            Ignored,
            Error
        }

        /// <summary>
        /// Creates a new ProviderMessage for the provided email message. If the 
        /// provider wants to IGNORE the message is should return null.
        /// </summary>
        /// <param name="message"></param>
        /// <returns>ProviderMessage or null</returns>
        protected abstract ProviderMessage CreateMessage(MailMessage message);

        protected override void DoStart()
        {
            if (string.IsNullOrEmpty(Name))
                throw new InvalidOperationException("Provider name is not set.");

            if (string.IsNullOrEmpty(Url))
                throw new InvalidOperationException("Url is not set.");

            if (string.IsNullOrEmpty(Username))
                throw new InvalidOperationException("Username is not set.");

            if (string.IsNullOrEmpty(Password))
                throw new InvalidOperationException("Password is not set.");

            base.DoStart();
        }

        protected virtual int ServerPort
        {
            // CustomLong of zero or below falls back to the standard POP3 port 110.
            get { return CustomLong > 0 ? (int)CustomLong : 110; }
        }

        protected virtual bool UseSSL
        {
            // SSL is chosen only by the port number, 995 being the usual POP3-over-TLS port.
            get { return ServerPort == 995; }
        }

        /// <summary>
        /// Message numbers on a POP3 server run from 1 to the count and stay fixed for the session,
        /// so deleting inside the loop does not shift later indexes.
        /// </summary>
        protected override void DoPoll()
        {
            m_nlog.Info("Processing emails: {0}@{1}:{2}{3}",
                Username, Url, ServerPort, UseSSL ? " (ssl)" : string.Empty);

            using (Pop3Client pop3Client = new Pop3Client())
            {
                pop3Client.Connect(Url, ServerPort, UseSSL);
                pop3Client.Authenticate(Username, Password);

                // Check for messages
                int messageCount = pop3Client.GetMessageCount();
                // One timestamp is taken per poll and passed to every archived email from it.
                DateTime dtPoll = DateTime.UtcNow;

                m_nlog.Info("Message count: " + messageCount);
                for (int i = 1; i <= messageCount; i++)
                {
                    Message message = pop3Client.GetMessage(i);
                    MailMessage mail = message.ToMailMessage();
                    // Stays Ignored when CreateMessage returns null; Processed only after the
                    // event fires without throwing.
                    EmailState state = EmailState.Ignored;

                    try
                    {
                        ProviderMessage providerMessage = CreateMessage(mail);
                        if (providerMessage != null)
                        {
                            // Fire MessageReady event
                            OnMessageReceived(providerMessage);
                            state = EmailState.Processed;
                        }
                    }
                    catch (Exception ex)
                    {
                        state = EmailState.Error;
                        m_nlog.ErrorException("Email processing error (" + Name + ")", ex);
                    }

                    // Save email to local disk if applicable and then delete it
                    // We first try to save and then delete so that if the provider
                    // holds a not stable connection states it will not loose messages.
                    FileInfo fileInfo = GetArchiveDestination(
                        mail, state, dtPoll, i);
                    // A null destination skips archiving, but the email is still deleted below.
                    if (fileInfo != null)
                    {
                        message.Save(fileInfo);
                    }
                    // Deletion is only marked here; a POP3 server applies it when the session ends
                    // with QUIT, so an early return or crash before disposal can leave messages to
                    // be fetched again.
                    pop3Client.DeleteMessage(i);

                    // Every 100 emails the poll checks whether the timer was stopped and pauses
                    // briefly; e.g. at i = 100, 200 and so on.
                    if (i % 100 == 0)
                    {
                        if (!IsTimerEnabled())
                        {
                            m_nlog.Info("Early exit");
                            return;
                        }
                        Thread.Sleep(100);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the destination file for the provided message. Override this
        /// to have a different naming or custom archiving of emails. 
        /// </summary>
        /// <param name="message">MailMessage</param>
        /// <param name="state">state of the poll</param>
        /// <param name="dtPoll">The current poll date</param>
        /// <param name="messageNumber">Index of the email in the poll</param>
        /// <returns>The file to store the message, or null if you do not want to store the message</returns>
        protected virtual FileInfo GetArchiveDestination(MailMessage message, EmailState state, DateTime dtPoll, int messageNumber)
        {
            // Ignored emails are archived under the Error folder too, since only Processed gets
            // its own name.
            DirectoryInfo directory = new DirectoryInfo(
                ServerConfiguration.InstallationRootAbsolutePath +
                @"\Emails\" +
                ((state == EmailState.Processed) ? "Processed" : "Error") +
                @"\" +
                Name);

            // Check the directory exists
            if (!directory.Exists)
                directory.Create();

            // Resolve a valid filename
            string fileName = DateTime.UtcNow.ToString("yyyy-MM-dd HHmmss") + " "
                + messageNumber.ToString("D8") + ".txt";

            // The name uses the current time, not dtPoll, plus the eight-digit message number,
            // e.g. "2020-01-02 030405 00000012.txt"; the number keeps names unique within a second
            // of one poll.
            return new FileInfo(directory.FullName + @"\" + fileName);
        }
    }
}
