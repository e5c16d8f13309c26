/*
 * Sends notifications as email by building one command per recipient device, carrying the
 * application, device, message template, subject and HTML flag. DoNotify first resolves template
 * variables in the subject using the session locale and keeps the result in a field, which
 * CreateCommand reads instead of the raw subject. Subject and HTML mode are held by the email
 * notifier DAO and are copied through XML export and import. Validate reports warnings when email
 * sending is not configured or when recipient tags lack users or email devices. Equals and
 * GetHashCode compare notifiers by their settings.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Localization;
using Privitix.Directory;
using Privitix.Text;
using Privitix.Validation;
using Privitix.Nmea;
using Privitix.Reflection;

using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Email;
using WelmeRel.Online.Net;
using WelmeRel.Online.Notification.Command;
using WelmeRel.Online.Notification.DAO;
using WelmeRel.Online.Notification.Email.DAO;
using WelmeRel.Online.Notification.Email.Command;

namespace WelmeRel.Online.Notification.Email
{
    /// <summary>
    /// Represents a notifier used to send Email notifcations
    /// </summary>
    [Loadable(Description = "Notify Email devices", Installable = true)]
    public class EmailNotifier : CommandNotifier, IValidatable
    {
        /// <summary>
        /// Cache of the device definition IDs for the email device type; null means not loaded yet.
        /// Once filled, even with no IDs, it is kept for the life of the instance.
        /// </summary>
        List<int> m_lstDeviceDefIDs = null;

        /// <summary>
        /// See CommandNotifier.DeviceTypeIDs
        /// </summary>
        public override int[] DeviceTypeIDs
        {
            get
            {
                // Loaded on first access only, so device definitions added later are not seen by
                // this instance.
                if (m_lstDeviceDefIDs == null)
                {
                    m_lstDeviceDefIDs = new List<int>();
                    WelmeRel.Online.Directory.DeviceDefinitionReader reader = new WelmeRel.Online.Directory.DeviceDefinitionReader();
                    foreach (DeviceDefinition deviceDef in reader.LoadByTypes(new string[]{"WelmeRel.Online.Directory.Email.EmailDeviceDefinition"}))
                    {
                        m_lstDeviceDefIDs.Add(deviceDef.ID);
                    }
                }

                // ToArray hands out a new array on each call, so callers can't alter the cached
                // list.
                return m_lstDeviceDefIDs.ToArray();
            }
        }

        /// <summary>
        /// See Notifier.DoNotify
        /// </summary>
        protected override void DoNotify(NotificationContext context)
        {
            // Cleared on every call so that a subject parsed for an earlier notification is not
            // reused when this call has no resolver or no subject.
            m_strSubjectParsed = null;

            // Parsing is skipped when there is no context, no resolver or no subject;
            // CreateCommand then sends the raw Subject.
            if(context != null && 
                context.TemplateResolver != null && 
                !string.IsNullOrEmpty(Subject))
            {
                Privitix.Localization.LocalizedTemplateParser parser = new Privitix.Localization.LocalizedTemplateParser();

                try
                {
                    // The resolver's handler is attached only while Parse runs and is detached in
                    // finally, even if parsing throws.
                    parser.ResolveVariable += context.TemplateResolver.Resolve;
                    // use session locale for subject instead of authenticated user locale
                    m_strSubjectParsed = parser.Parse(Subject, Session.CurrentSession.Locale);
                }
                finally
                {
                    parser.ResolveVariable -= context.TemplateResolver.Resolve;
                }
            }

            // The parsed subject is stored before the base notify runs, so any command created
            // during that call sees the resolved text.
            base.DoNotify(context);
        }

        /// <summary>
        /// Subject with template variables resolved for the current notification; null when
        /// DoNotify did not parse one.
        /// </summary>
        string m_strSubjectParsed = null;

        protected override NotificationCmdBuilder CreateCommand(int iRecipiantDeviceID, List<TemplateVariable> parameters, string strResolvedTemplate)
        {
            // Falls back to the stored Subject when no parsed subject exists, for example when the
            // subject was empty or no resolver was given.
            string strSubject = (m_strSubjectParsed == null) ? Subject : m_strSubjectParsed;
            EmailNotificationCmdBuilder builder = new EmailNotificationCmdBuilder(
                ApplicationID, iRecipiantDeviceID, MessageTemplate.ID, strSubject, IsContentHtml);
            foreach (TemplateVariable variable in parameters)
            {
                // Latitude and longitude variables are rebuilt with the same key and value but
                // typed as string; all other variables are passed on unchanged.
                if (variable.Key == "POS_LATITUDE" || variable.Key == "POS_LONGITUDE")
                    builder.AddTemplateVariable(new TemplateVariable(variable.Key, variable.Value, typeof(string)));
                else
                    builder.AddTemplateVariable(variable);
            }
            return builder;
        }
        

        #region Implementation values
        public override string NotifierTypeName
        {
            get { return "NOTIFIER_TYPE_NAME_EMAIL"; }
        }

        public override string VirtualASCXFilePath
        {
            get { return "~/WebControls/Notifiers/EmailNotifierControl.ascx"; }
        }
        #endregion

        #region Data access layer
        /// <summary>
        /// Subject and IsContentHtml hold no state of their own; each get and set goes straight to
        /// EmailDAO.
        /// </summary>
        public string Subject
        {
            get { return EmailDAO.Subject; }
            set { EmailDAO.Subject = value; }
        }

        public bool IsContentHtml
        {
            get { return EmailDAO.IsContentHtml; }
            set { EmailDAO.IsContentHtml = value; }
        }

        /// <summary>
        /// Takes the email notifier DAO from the factory, which is the type that EmailDAO casts
        /// DaoBaseObject to.
        /// </summary>
        protected override CommandNotifierDAOSQL GetDAO()
        {
            return WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetEmailNotifierDAO();
        }

        /// <summary>
        /// Gets the data access object for this class with a defined set of type
        /// </summary>
        public EmailNotifierDAOSQL EmailDAO
        {
            get
            {
                // The cast throws InvalidCastException if DaoBaseObject is not an
                // EmailNotifierDAOSQL.
                return (EmailNotifierDAOSQL)DaoBaseObject;
            }
        }
        #endregion


        #region Equals() and GetHashCode()
        /// <summary>
        /// Two notifiers count as equal when their HTML mode, subject, message template, recipient
        /// tags and mode match.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool bRet = false;
            EmailNotifier otherNotifier = obj as EmailNotifier;
            if (otherNotifier != null)
            {
                // Null and empty template texts count as equal, so a notifier with no template
                // matches one whose template is empty.
                bRet = IsContentHtml == otherNotifier.IsContentHtml &&
                    string.Equals(Subject, otherNotifier.Subject) &&
                    ((string.IsNullOrEmpty(MessageTemplateText) && string.IsNullOrEmpty(otherNotifier.MessageTemplateText)) ||
                        string.Equals(MessageTemplateText, otherNotifier.MessageTemplateText)) &&
                    SameTags(RecipiantTags, otherNotifier.RecipiantTags) &&
                    object.Equals(Mode, otherNotifier.Mode);
            }
            return bRet;
        }

        /// <summary>
        /// Compares without regard to order: two null collections are equal and one null is not.
        /// With equal counts, each value of a must occur in b, so {1,2} and {2,1} match.
        /// </summary>
        private static bool SameTags(ICollection<int> a, ICollection<int> b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Count != b.Count)
                return false;
            foreach (int i in a)
            {
                if (!b.Contains(i))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Starting at 0 and hashing only non-empty text gives null and empty templates the
            // same hash, in line with Equals treating them as equal.
            int iMsgTemplateHash = 0;
            if (!string.IsNullOrEmpty(MessageTemplateText))
            {
                iMsgTemplateHash = MessageTemplateText.GetHashCode();
            }
            // Combines HTML mode, subject, message template, recipient tags and mode. An empty
            // template text adds 0. A null subject adds 0.
            return IsContentHtml.GetHashCode() ^ (this.Subject == null ? 0 : this.Subject.GetHashCode()) ^ iMsgTemplateHash.GetHashCode() ^ 
                GetIntListHashCode(RecipiantTags) ^ Mode.GetHashCode();
        }

        #endregion


        /// <summary>
        /// Runs lazily as an iterator, so each warning is produced only as the caller enumerates.
        /// Every error it yields has Warn severity.
        /// </summary>
        [CustomValidation("VALIDATE_EMAIL_NOTIFIER")]
        virtual public IEnumerable<ValidationError> Validate()
        {
            if (!ProviderManager.IsEmailConfigured())
            {
                yield return new ValidationError("NO_SMTP_SERVER_CONFIGURED", Severity.Warn);
            }

            // With no recipient tags, only this one warning is given; otherwise each tag loaded by
            // ID is checked in turn.
            if (this.RecipiantTags.Count == 0)
            {
                yield return new ValidationError("NO_NOTIFIER_RECIPIANTS_SELECTED", Severity.Warn);
            }
            else
            {
                Privitix.Directory.UserTagReader tagReader = new Privitix.Directory.UserTagReader();
                WelmeRel.Online.Directory.DeviceReader emailDeviceReader = new WelmeRel.Online.Directory.DeviceReader();
                List<UserTag> lstTags = new List<Privitix.Directory.UserTag>(tagReader.GetByIDs(this.RecipiantTags));
                foreach (UserTag tag in lstTags)
                {
                    // A tag without users gets TAG_HAS_NO_USERS, and its devices are not checked.
                    if (tag.UsersIDs.Count == 0)
                    {
                        yield return new ValidationError(
                            "TAG_HAS_NO_USERS", Severity.Warn, new ITemplateResolver[] { tag });
                    }
                    else
                    {
                        bool bHasDevice = false;

						// A single device of an email device type in the tag is enough; the loop
						// stops at the first one.
						foreach (DeviceBag bag in new List<DeviceBag>(emailDeviceReader.GetByDeviceTypesInTags(this.DeviceTypeIDs, new int[]{tag.ID})))
						{
                            bHasDevice = true;
                            break;
                        }
                        if (!bHasDevice)
                        {
                            yield return new ValidationError(
                                "TAG_HAS_NO_EMAIL_DEVICES", Severity.Warn, new ITemplateResolver[] { tag });
                        }
                    }
                }
            }
        }


        public override void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            // Base data is written first, and import reads it back in the same order before the
            // email fields.
            base.ExportObjectDataXML(writer, context);
            writer.WriteValue("Subject", Subject);
            writer.WriteValue("IsContentHtml", IsContentHtml);
        }

        public override void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            // Reads the same value names that ExportObjectDataXML writes.
            this.Subject = node.ReadValue<string>("Subject");
            this.IsContentHtml = node.ReadValue<bool>("IsContentHtml");
        }    
    }
}
