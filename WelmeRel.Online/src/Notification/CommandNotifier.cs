/*
 * Turns an event notification into commands sent to devices. Notify and NotifyEnd check Mode and
 * both hand off to DoNotify. DoNotify resolves the message template once, then handles each
 * recipient device in turn: it loads the device owner, runs as that user, adds temporary
 * credentials if needed, asks the subclass for a command through CreateCommand and sends it with
 * SendCommand. Recipient devices, the message template and the credentials timeout are each looked
 * up on first use and then kept on the instance, so the same instance does not see later changes
 * to them. The file also defines the notification exceptions, which carry a language key.
 */
using System;
using System.Collections.Generic;
using Privitix.Text;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.DAO;
using WelmeRel.Online.Directory;
using Privitix.Directory;
using WelmeRel.Online.Message;
using WelmeRel.Online.DAO;
using Privitix.DAO;
using WelmeRel.Online.Net.Direct;
using Privitix.Profiling;
using Privitix.Templating;
using Privitix.Functional.Linq;

namespace WelmeRel.Online.Notification
{
    /// <summary>
    /// Sends a command to a device 
    /// </summary>
    public abstract class CommandNotifier : Notifier
    {
        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        public CommandNotifier()
        {
            // GetDAO is virtual and runs from this constructor, so an override runs before the
            // subclass's own constructor body and must not depend on fields that body sets.
            SetDaoObject(GetDAO());
        }

        #endregion

        /// <summary>
        /// Used with RecipiantTags in GetRecipientDevices to choose which devices receive the
        /// command.
        /// </summary>
        public abstract int[] DeviceTypeIDs { get; }

        /// <summary>
        /// Executes the NotifyCommand.
        /// </summary>
        /// <param name="context">The information about the event that occured.</param>
        public override void Notify(NotificationContext context)
        {
            // Start and Both act when an event starts; a notifier set to End stays silent here and
            // acts only in NotifyEnd.
            if (Mode == NotificationMode.Start || Mode == NotificationMode.Both)
            {
                DoNotify(context);
            }
        }

        /// <summary>
        /// Executes the NotifyCommand.
        /// </summary>
        /// <param name="context">The information about the event that occured.</param>
        public override void NotifyEnd(NotificationContext context)
        {
            if (Mode == NotificationMode.End || Mode == NotificationMode.Both)
            {
                DoNotify(context);
            }
        }

        /// <summary>
        /// Executes the NotifyCommand.
        /// </summary>
        /// <param name="context">The information about the event that occured.</param>
        protected virtual void DoNotify(NotificationContext context)
        {
            // Stays null when there is no context or no resolver, and CreateCommand then receives
            // null as the resolved text.
            string resolvedMessage = null;
            if (MessageTemplate != null)
            {
                if (context != null && context.TemplateResolver != null)
                {
                    // The text is resolved once, in the current session's locale, before the
                    // per-device user switch, so every recipient gets the same text.
                    resolvedMessage = MessageTemplate.Parse(context.TemplateResolver.Resolve, Session.CurrentSession.Locale);
                }

                // One parameter list is shared by all devices, so the credentials entry is
                // replaced for each device instead of piling up.
                List<TemplateVariable> parameters = new List<TemplateVariable>(MessageTemplate.ResolvedVariables);
                // The credentials variable is looked for among the unresolved variables, because
                // the resolver does not fill it; it is filled per device below.
                bool containsTemporaryCredentialsVariable = MessageTemplate.UnresolvedVariables.Contains("_TMP_CREDENTIALS");
                foreach (DeviceBag device in GetRecipientDevices().ToList())
                {
                    // The command is sent and the access check is made as the device's owner, not
                    // as the user who raised the event.
                    GateUser user = new GateUser();
                    user.LoadByID(device.OwnerID);

                    // An owner that is the external user is replaced by a SystemUser for this
                    // device.
                    if (user.Username == User.EXTERNALUSER_USERNAME)
                    {
                        user = new SystemUser();
                    }
                    using (AuthenticationManager.SwitchUser(user))
                    {
                        // Unless a subclass sets AlwaysNotify, the switched-in owner must pass the
                        // user-level access check against the event's user, or the device is
                        // skipped.
                        if (AlwaysNotify == true || Session.CurrentSession.CheckUserLevelAccess(context.UserID))
                        {
                            // If template contains temporary credentials temaplate, then add one...
                            if (containsTemporaryCredentialsVariable)
                            {
                                // Credentials belong to the device owner and expire
                                // CredentialsTimeout minutes from now; with the default of 1440
                                // minutes that is 24 hours.
                                TemporaryCredentials credentials = new TemporaryCredentials(device.OwnerID, ApplicationID, DateTime.UtcNow.AddMinutes(CredentialsTimeout));
                                credentials.Update();
                                parameters.RemoveAll(var => var.Key == "_TMP_CREDENTIALS");
                                // The credentials are saved with Update, and their encrypted ID is
                                // then URL-encoded to become the variable's value.
                                parameters.Add(new TemplateVariable("_TMP_CREDENTIALS", Privitix.Web.Url.UrlEncode(credentials.EncryptedID), typeof(string)));
                            }

                            WelmeRel.Online.Notification.Command.NotificationCmdBuilder cmd = CreateCommand(device.ID, parameters, resolvedMessage);
                            SendCommand(device.ID, user, cmd);

                            // The profile is started and ended at once, so it records one entry
                            // per device sent to, naming the application, the rule, this notifier
                            // and the device.
                            string str = string.Format("App: {0}, EvRule: {1}, Notifier: {2}", context.Evaluator.RuleContext.Application, context.Evaluator, this);
                            ProfilerManager.Profile("CommandNotifier", string.Format("{0}, To: {1}", str, device));
                            ProfilerManager.EndProfile("CommandNotifier");
                        }
                    }
                }
            }
            else
            {
                // Raised when MessageTemplateReader finds no template for this notifier's ID.
                throw new NoMessageTemplateException("No message template text was specified on the command notifier");
            }
        }

        private int CredentialsTimeout
        {
            get 
            {
                // Zero means the timeout has not been loaded yet. A stored setting of 0 would
                // therefore be read again on every access. A stored value must be a boxed int for
                // the cast to succeed; with no setting, the default is 1440 minutes.
                if (iExpiresMinute == 0)
                {
                    ApplicationSettings objSettings = SettingsManager.GetApplicationSettings(ApplicationID);
                    object value = objSettings.GetValue("MOBILE_CREDENTIALS_EXPIRE");
                    iExpiresMinute = value != null ? (int) value : 1440;
                }
                return iExpiresMinute;
            }
        }

        /// <summary>
        /// Opens a fresh direct client connection for each command, authenticated as the given
        /// user, and disconnects after sending.
        /// </summary>
        protected virtual void SendCommand(int iDeviceID, GateUser user, Privitix.Nmea.FRCMD cmd)
        {
            WelmeRelClientDirect client = new WelmeRelClientDirect();
            client.Connect(user);
            client.CmdToServer(cmd);
            client.Disconnect();
        }

        /// <summary>
        /// Subclasses build the device-specific command from the recipient device, the template
        /// variables and the resolved text.
        /// </summary>
        protected abstract WelmeRel.Online.Notification.Command.NotificationCmdBuilder CreateCommand(int iRecipiantDeviceID, List<TemplateVariable> parameters, string strResolvedTemplate);

        protected virtual IEnumerable<DeviceBag> GetRecipientDevices()
        {
            // Devices are looked up only once per instance by type and recipient tags; later calls
            // return the same sequence.
            if (m_ResolvedDevices == null)
            {
                DeviceReader reader = new DeviceReader();
                m_ResolvedDevices = reader.GetByDeviceTypesInTags(DeviceTypeIDs, RecipiantTags);
            }
            return m_ResolvedDevices;
        }

        private IEnumerable<DeviceBag>m_ResolvedDevices = null;

        /// <summary>
        /// Returns the DAO's own list, so adding to it, as ImportObjectDataXML does, changes the
        /// stored tags.
        /// </summary>
        public List<int> RecipiantTags
        {
            get { return DAO.RecipientTags; }
        }

        public virtual string MessageTemplateText
        {
            get { return DAO.MessageTemplateText; }
            set { DAO.MessageTemplateText = value; }
        }

        protected MessageTemplate MessageTemplate
        {
            get
            {
                // A null result is not kept, so a notifier without a template queries the reader
                // again on every access.
                if (m_messageTemplate == null)
                {
                    MessageTemplateReader reader = new MessageTemplateReader();
                    m_messageTemplate = reader.GetByNotifierID(ID);
                }
                return m_messageTemplate;
            }
        }

        public override List<TemplateVariable> VariableDependencies
        {
            get 
            {
                // Only MessageTemplateText is scanned for dependencies.
                return ParseVariableDependencies(new string[] { MessageTemplateText }); 
            }
        }

        /// <summary>
        /// Subclasses return true to skip the per-user access check in DoNotify.
        /// </summary>
        protected virtual bool AlwaysNotify
        {
            get { return false; }
        }

        protected virtual CommandNotifierDAOSQL GetDAO()
        {
            return GateDAOFactory.GetDAOFactory().GetCommandNotifierDAO();
        }

        protected virtual CommandNotifierDAOSQL DAO
        {
            get
            {
                return (CommandNotifierDAOSQL)DaoBaseObject;
            }
        }

        /// <summary>
        /// Recipient tag IDs are written as GUIDs obtained from the export context, so that import
        /// can map them back to local IDs.
        /// </summary>
        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
            writer.WriteValue("MessageTemplateText", MessageTemplateText);
            writer.WriteValue("NotificationMode", Mode);
            writer.WriteStartElement("RecipiantTags");
            foreach (int tag in RecipiantTags)
            {
                Guid guidTag = context.GetGuid(tag, typeof(UserTagWriter).FullName);
                writer.WriteValue("RecipiantTagIDRef", guidTag);
            }
            writer.WriteEndElement();
        }

        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            MessageTemplateText = node.ReadValue<string>("MessageTemplateText");
            // A missing mode defaults to Start. Enum.Parse throws if the stored name is not a
            // NotificationMode member.
            Mode = (NotificationMode)Enum.Parse(typeof(NotificationMode), node.ReadValue<string>("NotificationMode", NotificationMode.Start.ToString()));
            foreach (TemplateXmlNode refNode in node.SelectNodes("ggs:RecipiantTags/ggs:RecipiantTagIDRef"))
            {
                // Tags whose GUID reference cannot be resolved are skipped. Resolved ones are
                // appended to the existing tags without clearing them first.
                BOItem referenced = context.GetRef(new Guid(refNode.ReadValue<string>()), true);
                if (referenced != null)
                {
                    RecipiantTags.Add(referenced.ID);
                }
            }
        }

        private MessageTemplate m_messageTemplate = null;
        private int iExpiresMinute = 0;
    }

    /// <summary>
    /// The one-string constructor derives LanguageKey from the runtime type: a
    /// NoMessageTemplateException gets "EX_NOMESSAGETEMPLATEEXCEPTION". The inner-exception
    /// constructor leaves the key null.
    /// </summary>
    public class NotificationException : Exception
    {
        private string m_strLangKey;

        public NotificationException(string strMessage) : base(strMessage) 
        {
            m_strLangKey = "EX_" + GetType().Name.ToUpper();
        }
        public NotificationException(string strMessage, Exception exInner) : base(strMessage, exInner) { }
        public NotificationException(string strMessage, string strLanguageKey) : base(strMessage) 
        {
            m_strLangKey = strLanguageKey;
        }
        public string LanguageKey
        {
            get { return m_strLangKey; }
        }
    }

    /// <summary>
    /// Thrown if no message template has been created for the notifier.
    /// </summary>
    public class NoMessageTemplateException : NotificationException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strMessage">the message</param>
        public NoMessageTemplateException(string strMessage)
            : base(strMessage)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strMessage">the message</param>
        /// <param name="strLangKey">the language key</param>
        public NoMessageTemplateException(string strMessage, string strLangKey)
            : base(strMessage, strLangKey)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strMessage">the message</param>
        /// <param name="innerException">the inner exception</param>
        public NoMessageTemplateException(string strMessage, Exception innerException)
            : base(strMessage, innerException)
        {
        }
    }
}
