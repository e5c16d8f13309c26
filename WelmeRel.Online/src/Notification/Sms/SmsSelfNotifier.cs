/*
 * Sends an SMS notification to one of a user's own devices instead of to devices in recipient
 * tags. DoNotify chooses the user: the context's user, or the rule's child user when SmsDriver is
 * on and that user is a driver. It flags a reload when the chosen user differs from the previous
 * call, then calls the base DoNotify. GetRecipientDevices caches the first owned device whose
 * definition is in DeviceTypeIDs and that has an MSISDN. SmsDriver is stored in the child DAO and
 * is exported and imported under the key EmailDriver.
 */
using System;
using System.Collections.Generic;

using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Validation;
using Privitix.Text;
using Privitix.Message.Sms;

using WelmeRel.Online.Notification.DAO;
using WelmeRel.Online.Notification.Sms.DAO;
using WelmeRel.Online.Net;
using WelmeRel.Online.Directory;
using Privitix.Templating;


namespace WelmeRel.Online.Notification.Sms
{
    [Loadable(
        Description = "Notify self by SMS",
        Installable = true)]
    public class SmsSelfNotifier : SmsNotifier
    {
        /// <summary>
        /// Hides the base class cache of the same name; GetRecipientDevices here uses only this
        /// one.
        /// </summary>
        private List<DeviceBag> m_ResolvedDevices = null;
        // cache this here, so we can reload devices if user id is changed => resolveing for driver user vs ownwer user
        private int m_iUserID;
        /// <summary>
        /// Set by each DoNotify call and left unchanged until the next one, so while it is true
        /// every GetRecipientDevices call reloads.
        /// </summary>
        private bool m_bReloadDevices = false;

        protected override void DoNotify(NotificationContext context)
        {
            // m_iUserID starts at 0, so the first call with a nonzero user sets the reload flag.
            // With user 0 the flag stays false, but the null cache still forces a load.
            int iOldUserID = m_iUserID;

            m_iUserID = context.UserID;
            if (SmsDriver)
            {
                if (context.Evaluator.RuleContext.ChildGateUser != null
                    && context.Evaluator.RuleContext.ChildGateUser.IsDriver)
                {
                    m_iUserID = context.Evaluator.RuleContext.ChildGateUser.ID;
                }
            }

            // For example, owner 12 on one call and driver 40 on the next: 12 != 40, so the
            // devices of user 40 are loaded.
            m_bReloadDevices = (iOldUserID != m_iUserID);

            base.DoNotify(context);
        }

        protected override IEnumerable<DeviceBag> GetRecipientDevices()
        {
            if (m_ResolvedDevices == null || m_bReloadDevices)
            {
                DeviceReader reader = new DeviceReader();
                // Only devices owned by the chosen user are considered; recipient tags play no
                // part here.
                IEnumerable<DeviceBag> iEnumerableDevices = reader.GetByOwnerID(m_iUserID);

                // If no device matches, an empty list is cached and reused until the user changes.
                m_ResolvedDevices = new List<DeviceBag>();
                List<int> lstDeviceTypeIDs = new List<int>(DeviceTypeIDs);
                foreach (DeviceBag device in iEnumerableDevices)
                {
                    if (lstDeviceTypeIDs.Contains(device.DeviceDefinitionID)
                        && !device.MSISDN.IsEmpty())
                    {
                        m_ResolvedDevices.Add(device);
                        // Stopping at the first match leaves at most one recipient device.
                        break;
                    }
                }
            }
            return m_ResolvedDevices;
        }

        [CustomValidation("VALIDATE_DRIVER_SMS_NOTIFIER")]
        public override IEnumerable<ValidationError> Validate()
        {
            if (!Net.Providers.SmsConfigHelper.IsSmsConfigured())
            {
                yield return new ValidationError(
                    "NO_SMS_PROXY_CONFIGURED",
                    Severity.Warn);
            }
        }

        public override string VirtualASCXFilePath
        {
            get { return "~/WebControls/Notifiers/SmsSelfNotifierControl.ascx"; }
        }

        public override string NotifierTypeName
        {
            get { return "SMS Self"; }
        }

        protected override bool AlwaysNotify
        {
            get { return true; }
        }

        public bool SmsDriver
        {
            get { return SmsSelfDAO.SmsDriver; }
            set { SmsSelfDAO.SmsDriver = value; }
        }

        #region IBOBase<Notifier> Members
        /// <summary>
        /// SmsNotifier.Equals compares hash codes, so two self notifiers that differ only in
        /// SmsDriver compare unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ SmsDriver.GetHashCode();
        }

        protected SmsSelfNotifierDAOSQL SmsSelfDAO
        {
            // The cast throws unless DaoBaseObject is an SmsSelfNotifierDAOSQL.
            get { return (SmsSelfNotifierDAOSQL)DaoBaseObject; }
        }
        #endregion

        #region BoundObject members
        protected override WelmeRel.Online.Notification.DAO.CommandNotifierDAOSQL GetDAO()
        {
            return WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetSmsSelfNotifierDAO();
        }

        #endregion


        #region ITemplateExport Members

        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
            // Import reads the same EmailDriver key, so both calls must use the same name.
            writer.WriteValue("EmailDriver", SmsDriver);
        }

        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            SmsDriver = node.ReadValue<bool>("EmailDriver");
        }

        #endregion
    }
}
