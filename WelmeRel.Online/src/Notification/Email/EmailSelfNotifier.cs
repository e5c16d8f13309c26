/*
 * Sends an email notification to the user's own email device rather than to tagged recipients.
 * DoNotify takes the user from the notification context, or the child user when EmailDriver is set
 * and that user is a driver. It flags a device reload when this user differs from the previous
 * call. GetRecipientDevices then resolves and caches at most one device owned by that user whose
 * definition ID is in DeviceTypeIDs. The EmailDriver flag is stored through the self-notifier DAO
 * and carried through XML export and import.
 */
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using WelmeRel.Online.Notification.Email.DAO;
using WelmeRel.Online.Notification.DAO;
using Privitix.Validation;
using Privitix.Reflection;
using System.Collections.Generic;
using System;

namespace WelmeRel.Online.Notification.Email
{
    /// <summary>
    /// Notifier for self Email notifications
    /// </summary>
    [Loadable(Description = "Notify self by Email", Installable = true)]
    public class EmailSelfNotifier : EmailNotifier
    {
        /// <summary>
        /// Cached recipient list; null until first resolved, then reused while the notified user
        /// stays the same.
        /// </summary>
        List<DeviceBag> m_ResolvedDevices = null;
        private int m_iUserID = 0;
        private bool m_bReloadDevices = false;

        protected override void DoNotify(NotificationContext context)
        {
            int iOriginalID = m_iUserID; 
            m_iUserID = context.UserID;

           if (EmailDriver && context.Evaluator.RuleContext.ChildGateUser != null && context.Evaluator.RuleContext.ChildGateUser.IsDriver)
           {
               m_iUserID = context.Evaluator.RuleContext.ChildGateUser.ID;
           }

            // Example: notifying user 12 twice reloads nothing the second time, while switching to
            // driver 30 forces a reload.
            m_bReloadDevices = !(iOriginalID == m_iUserID);

            base.DoNotify(context);
        }

        protected override IEnumerable<DeviceBag> GetRecipientDevices()
        {
            if (m_ResolvedDevices == null || m_bReloadDevices)
            {
                DeviceReader reader = new DeviceReader();
                IEnumerable<DeviceBag> availableDevices = reader.GetByOwnerID(this.m_iUserID);

                m_ResolvedDevices = new List<DeviceBag>();

                List<int> types = new List<int>(DeviceTypeIDs);

                foreach (DeviceBag dev in availableDevices)
                {
                    if (types.Contains(dev.DeviceDefinitionID))
                    {
                        m_ResolvedDevices.Add(dev);
                        // Stops at the first match, so the list holds zero or one device, in the
                        // order the reader returns them.
                        break; // Break as on single emailaddress is used.
                    }
                }
            }
            return m_ResolvedDevices;
        }

        [CustomValidation("VALIDATE_EMAIL_SELF_NOTIFIER")]
        public override IEnumerable<ValidationError> Validate()
        {
            // Yields one error when email is not configured and nothing otherwise.
            if (!ProviderManager.IsEmailConfigured())
            {
                yield return new ValidationError("NO_SMTP_SERVER_CONFIGURED");
            }
        }

        public override string VirtualASCXFilePath
        {
            get 
            {
                return "~/WebControls/Notifiers/EmailSelfNotifierControl.ascx";
            }
        }

        public override string NotifierTypeName
        {
            get
            {
                return "Email Self";
            }
        }

        protected override bool AlwaysNotify
        {
            get
            {
                return true;
            }
        }

        public bool EmailDriver
        {
            get { return this.EmailSelfDAO.EmailDriver; }
            set { this.EmailSelfDAO.EmailDriver = value; }
        }

        protected override CommandNotifierDAOSQL GetDAO()
        {
            return GateDAOFactory.GetDAOFactory().GetEmailSelfNotifierDAO();
        }

        protected EmailSelfNotifierDAOSQL EmailSelfDAO
        {
            // The cast relies on the DAO object having come from GetDAO, which returns an email
            // self notifier DAO.
            get { return (DAO.EmailSelfNotifierDAOSQL)this.DaoBaseObject; }
        }

        public override int GetHashCode()
        {
            // Mixes the EmailDriver flag into the base hash, so two notifiers differing only in
            // that flag get different hashes.
            return base.GetHashCode() ^ EmailDriver.GetHashCode();
        }

        /// <summary>
        /// Exports all notifier parameters to XML.
        /// </summary>
        /// <param name="writer">Stream where the export information should be written.</param>
        /// <param name="context">Context in which the export takes place. This is important to enable export IDs to be set properly.</param>

        public override void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);

            writer.WriteValue("EmailDriver", EmailDriver);
        }

        public override void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);

            // Reads the value ExportObjectDataXML writes under the same name.
            EmailDriver = node.ReadValue<Boolean>("EmailDriver");
        }
    }
}
