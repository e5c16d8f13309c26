/*
 * Receives the command built by SendEmailOutgoingCmdBuilder, copies its FRVAL sentences into
 * fields and sends one email when the command is committed. DoProcessSentence runs for each
 * sentence before Commit. Commit joins body1 and body2 and hands the message to a
 * PlainEmailConnection created for the recipient. The command is always queued and asks for no
 * acknowledgement.
 */
using System;
using Privitix.Nmea;
using Ionic.Zip;
using WelmeRel.Online.Net;
using Privitix.Reflection;
using Privitix.Message;
using WelmeRel.Online.MessageLimitations;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Notification.Command;
using WelmeRel.Online.Net.Email;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.Online.Notification.Email.Command
{
    /// <summary>
    /// Processes and executes an email command 
    /// </summary>
    [Loadable(Installable = true, Description =
	"Sends an email.")]
    public class SendEmailOutgoingCmdExe : OutgoingSystemCmd
    {
        /// <summary>
        /// Fields stay empty if a sentence is missing; body1 and body2 are joined again in Commit.
        /// </summary>
        string _from = String.Empty;
        /// <summary>
        /// Used twice in Commit, both to create the connection and as the message recipient.
        /// </summary>
        string _to = String.Empty;
        string _subject = String.Empty;
        string _body1 = String.Empty;
        string _body2 = String.Empty;
        /// <summary>
        /// Stays false when no isBodyHtml sentence arrives.
        /// </summary>
        bool _isBodyHtml;

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Sentences that are not FRVAL are ignored, as are FRVALs whose names fall to the
            // default case.
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frval = new FRVAL(sentence);

                // Names are matched in lower case, so "isBodyHtml" from the builder matches
                // "isbodyhtml".
                switch (frval.Name.ToLowerInvariant())
                {
                    case "from":
                        _from = frval.Value;
                        break;
                    case "to":
                        _to = frval.Value;
                        break;
                    case "subject":
                        _subject = frval.Value;
                        break;
                    case "body1":
                        _body1 = frval.Value;
                        break;
                    case "body2":
                        _body2 = frval.Value;
                        break;
                    case "isbodyhtml":
                        // The builder writes this value from a bool, and FRVAL.ToValue turns the
                        // text back into a bool.
                        _isBodyHtml = (bool)FRVAL.ToValue(frval.Value, typeof(bool));
                        break;
                    default:
                        break;
                }
            }
        }

        public override void Commit()
        {
            PlainEmailConnection p = new PlainEmailConnection(_to);
            // The email is sent at commit; Begin and Rollback do nothing, so a sent email cannot
            // be undone.
            p.SendEmail(new EmailMessage(_from, _to, _subject, _body1 + _body2, _isBodyHtml));
            // Runs only after SendEmail returns, so an exception while sending skips the base
            // commit.
            base.Commit();
        }

        public override QueueExecuteMode QueueExecuteMode
        {
            get
            {
                // ForceAsync queues the command instead of running it directly.
                return QueueExecuteMode.ForceAsync;
            }
        }

        public override bool RequiresAck
        {
            get
            {
                return false;
            }
        }

        public override void Begin()
        {
        }

        public override void Rollback()
        {
        }

        /// <summary>
        /// Equals the command name the builder passes to FRCMD.
        /// </summary>
        public override string Name
        {
            get
            {
                return "_SendEmailOutgoingCmd";
            }
        }

        public override string Namespace
        {
            get
            {
                // FRVAL sentences carry no namespace, so the builder's sentences are processed
                // even though this namespace differs from EmailNotificationCmdExe's "Plain".
                return "WelmeRel";
            }
        }
    }
}
