/*
 * Executes _SendEmailWithRouting. DoProcessSentence gathers the From, To, Subject and Message
 * values from named sentences into fields, and Commit checks the To address and sends a plain
 * email through a PlainEmailConnection built for that address. Every failure while sending leaves
 * Commit as a QueueFatalError, and base.Commit runs only after a successful send.
 */
using System;
using Privitix.Nmea;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net.Command;
using NLog;
using WelmeRel.Online.Notification;
using System.Net.Sockets;
using WelmeRel.Online.Net.Email;
using Privitix.Directory;
using Privitix.Message;

namespace WelmeRel.Online.Net.Providers.Command
{
    [Privitix.Reflection.Loadable(
     Installable = true,
     Description = "Swaps the execution order of email providers.")]
    public class SendEmailWithRoutingCmdExe : SystemCmd
    {
        /// <summary>
        /// The log used to intermediate warnings errors etc...
        /// </summary>
        static private Logger m_nlog = LogManager.GetCurrentClassLogger();


        private string m_strTo = null;											// address to send message to
        private string m_strSubject = null;										// subject of email
        private string m_strMessage = null;										// message to send
        private string m_strFrom = null;										// address to send from


		
        public override void Begin()
        {
            // Nothing to do
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Sentences that are not FRVALs are ignored, as are names other than the four below,
            // and a repeated name overwrites the earlier value.
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frv1 = new FRVAL(sentence);

                if (frv1.IsName("To"))
                {
                    m_strTo = frv1.Value;
                }
                else if (frv1.IsName("Subject"))
                {
                    m_strSubject = frv1.Value;
                }
                else if (frv1.IsName("Message"))
                {
                    m_strMessage = frv1.Value;
                }
				else if (frv1.IsName("From"))
				{
					// optional from address
					m_strFrom = frv1.Value;
				}
            }
        }

        public override void Rollback()
        {
            // Nothing to do
        }

        public override void Commit()
        {
            try
            {
                // An invalid To address is rejected before any connection is made, and the catch
                // below turns this ArgumentException into a QueueFatalError.
                if (!User.IsValidEmail(m_strTo))
                {
                    throw new ArgumentException(String.Format("Invalid email address: {0}", m_strTo));
                }

                PlainEmailConnection dcon = new PlainEmailConnection(m_strTo);
                dcon.SendEmail(new EmailMessage(m_strFrom, m_strTo, m_strSubject, m_strMessage, false));
            }
            catch (QueueFatalError)
            {
                // A QueueFatalError is rethrown as it is, so it is not wrapped a second time. Any
                // other exception is wrapped with the recipient in the message and the original as
                // the inner exception.
                throw;
            }
            catch (Exception e)
            {
                throw new QueueFatalError(String.Format(	"Error when sending email to address '{0}'", 
															m_strTo)
                                          , e);
            }

            base.Commit();
        }

        public override string Name
        {
            get { return "_SendEmailWithRouting"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
    }
}
