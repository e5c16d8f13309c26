/*
 * Receives an incoming command as a series of sentences and keeps only FRVAL name/value pairs. The
 * names "templateid" and "applicationid" set the two IDs, and every other name becomes a template
 * variable. Commit loads the message template by ID and fills its placeholders from the collected
 * variables. It then passes the text, with the outgoing connection, to the subclass's Execute.
 * Both IDs must arrive through DoProcessSentence before Commit, which throws if either is still
 * zero.
 */
using System;
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Templating;
using Privitix.Text;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net;
using NLog;


namespace WelmeRel.Online.Notification.Command
{
    public abstract class NotificationCmdExe : WelmeRel.Online.Command.Outgoing.OutgoingCmd
    {
        /// <summary>
        /// Variables in arrival order, with no de-duplication; the lookup in Commit takes the first
        /// match, so for a repeated name the earliest value wins.
        /// </summary>
        List<TemplateVariable> m_lstTemplVars = new List<TemplateVariable>();
        Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Zero means "not received"; Commit refuses to render unless both IDs are non-zero.
        /// </summary>
        int m_iTemplateID = 0;
        int m_iApplicationID = 0;

        /// <summary>
        /// Implemented by subclasses to deliver the already rendered notification text.
        /// </summary>
        public abstract void Execute(NmeaConnection outConn, string strNotification);

        public override void Begin()
        {
        }

        /// <summary>
        /// Sentences that are not FRVAL are ignored silently.
        /// </summary>
        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frval = new FRVAL(sentence);
                // Lower-casing makes the reserved names case-insensitive, so "TemplateID" and
                // "templateid" both set the template.
                switch (frval.Name.ToLowerInvariant())
                {
                    case "templateid":
                        // TryParse writes 0 to the field on failure, so a bad value wipes out any
                        // ID an earlier sentence set, and Commit then throws.
                        if (!Int32.TryParse(frval.Value, out m_iTemplateID))
                        {
                            m_nlog.Error("Failed to parse template id '{0}'", frval.Value);
                        }
                        break;

                    case "applicationid":
                        if (!Int32.TryParse(frval.Value, out m_iApplicationID))
                        {
                            m_nlog.Error("Failed to parse application id '{0}'", frval.Value);
                        }
                        break;

                    // Any other name becomes a template variable. The three exception types below
                    // are logged and rethrown, which aborts processing of this command; other
                    // exceptions propagate without logging.
                    default:
                        TemplateVariable templVariable = null;
                        try
                        {
                            templVariable = TemplateVariable.FromFRVALValueString(frval.Name, frval.Value);
                        }
                        catch (System.ArgumentException ae)
                        {
                            m_nlog.ErrorException(ae.GetType().ToString(), ae);
                            throw;
                        }
                        catch (System.TypeLoadException tle)
                        {
                            m_nlog.ErrorException(tle.GetType().ToString(), tle);
                            throw;
                        }
                        catch (System.Reflection.TargetInvocationException tie)
                        {
                            m_nlog.ErrorException(tie.GetType().ToString(), tie);
                            throw;
                        }

                        m_lstTemplVars.Add(templVariable);
                        break;
                }
            }
        }

        public override void Commit()
        {
            // Runs first so the session's application ID is filled in before the template is read.
            AssertSelf();
            string strMessage = null;
            if ((m_iTemplateID != 0) && (m_iApplicationID != 0))
            {
                // Get the actual message
                MessageTemplateReader reader = new MessageTemplateReader();
                MessageTemplate messageTemplate = null;

                try
                {
                    // A missing template is rethrown as QueueFatalError that wraps the original
                    // exception.
                    messageTemplate = reader.GetByID(m_iTemplateID);
                }
                catch (Privitix.DAO.NotFoundException dnfe)
                {
                    throw new Privitix.Message.QueueFatalError(dnfe.Message, dnfe);
                }

                // For each placeholder name, the callback returns the first collected variable
                // whose Key equals it exactly (case-sensitive). If nothing matches, it returns
                // null to the template.
                strMessage = messageTemplate.Parse((p, strVar) =>
                {
                    return m_lstTemplVars.Find(templateVariable => templateVariable.Key.Equals(strVar));
                });

                // Send notification
                Execute(OutgoingConnection, strMessage);
            }
            else
            {
                // Reached when either ID is still 0; the GateCmdException below means base.Commit
                // is never called.
                m_nlog.Error("App or Template was not found. ApplicationID = {0} TemplateID = {1}", m_iApplicationID, m_iTemplateID);
                string err = string.Format("No template was specified for {0}.{1}", OutgoingDevice, FRCMD.Command);
                m_nlog.Error(err);
                throw new GateCmdException(err);
            }

            // Called only after Execute returns without throwing.
            base.Commit();
        }

        /// <summary>
        /// Does nothing, so collected variables and IDs are not reset.
        /// </summary>
        public override void Rollback()
        {
        }

        public override bool RequiresAck
        {
            // Outgoing notification commands expect no acknowledgement.
            get { return false; }
        }

        public override DeliveryStatus ChangeStatusForPending
        {
            // A pending command of this type is marked Delivered.
            get { return DeliveryStatus.Delivered; }
        }

        protected override void AssertSelf()
        {
            base.AssertSelf();
            // Fills the session's application ID only if it is not positive, so an existing value
            // is never overwritten. If no application ID was received, it is set to 0.
            if (Privitix.Directory.Session.CurrentSession.ApplicationID <= 0)
            {
                Privitix.Directory.Session.CurrentSession.ApplicationID = m_iApplicationID;
            }
        }
    }
}
