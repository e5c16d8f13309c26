using System;
using System.Collections.Generic;

using Privitix.Text;
using Privitix.Message;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Validation;
using Privitix.Message.Sms;

using WelmeRel.Online.Net;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Notification.Command;
using Privitix.Templating;

namespace WelmeRel.Online.Notification.Sms
{
    [Privitix.Reflection.Loadable(
        Description = "Notify SMS devices",
        Installable = true)]
    public class SmsNotifier : CommandNotifier
    {
        /// <summary>
        /// Device definition IDs are built on the first read of DeviceTypeIDs and reused for the
        /// life of this notifier, so a later change to the WelmeRelSmsNotifier site setting is not
        /// seen by an existing instance.
        /// </summary>
        private List<int> m_lstDeviceDefIDs = null;
        // cache this to be sure to load devices only once.
        private IEnumerable<DeviceBag> m_ResolvedDevices = null;

        #region Validation
        /// <summary>
        /// Validates SMS specific settings.
        /// </summary>
        /// <returns></returns>
        [CustomValidation("VALIDATE_SMS_NOTIFIER")]
        public virtual IEnumerable<ValidationError> Validate()
        {
            // A missing SMS setup is only a warning, so the notifier can still be saved; the
            // checks below still run.
            if (!Net.Providers.SmsConfigHelper.IsSmsConfigured())
            {
                yield return new ValidationError(
                    "NO_SMS_PROXY_CONFIGURED",
                    Severity.Warn);
            }

            // check if there is any tags
            if (RecipiantTags.Count == 0)
            {
                // no recipiants.
                yield return new ValidationError(
                            "NO_NOTIFIER_RECIPIANTS_SELECTED",
                            Severity.Warn);
                // With no tags there is nothing left to check, so the per-tag warnings are
                // skipped.
                yield break;
            }

            // do more specific stuff.
            // for each tags containing sms enabled devices.
            // for each tag check if it contains users.
            UserTagReader tagreader = new UserTagReader();
            DeviceReader reader = new DeviceReader();

            List<UserTag> LstUserTags = new List<UserTag>(
                        tagreader.GetByIDs(RecipiantTags));

            // Each tag is checked on its own, so one notifier can return a warning for every tag
            // that is empty or lacks phones.
            foreach (UserTag tag in LstUserTags)
            {
                // check that the tag has users
                if (tag.UsersIDs.Count == 0)
                {
                    yield return new ValidationError("TAG_HAS_NO_USERS",
                                          Severity.Warn,
                                          new ITemplateResolver[] { tag });
                    // A tag without users gets only this warning, not the mobile-device warning as
                    // well.
                    continue;
                }

                bool bTagContainsMobileDevice = false;
                // One device with a phone number is enough to pass the tag, so the scan stops at
                // the first match.
                foreach (DeviceBag device in reader.GetByDeviceTypesInTags(DeviceTypeIDs, new int[] { tag.ID }))
                {
                    // do not check for cellphones here, since this is just a sms notification
                    MSISDN msisdn = device.MSISDN;
                    if (!msisdn.IsEmpty())
                    {
                        bTagContainsMobileDevice = true;
                        break;
                    }
                }

                if (bTagContainsMobileDevice == false)
                {
                    yield return new ValidationError("TAG_HAS_NO_MOBILE_DEVICES",
                                          Severity.Warn,
                                          new ITemplateResolver[] { tag });
                }
            }
        }


        #endregion

        #region INotifier Members
        /// <summary>
        /// Cell phone definitions are always included; generic and TrackerOne definitions are added
        /// only when the WelmeRelSmsNotifier site setting is true, with false used when it is unset.
        /// </summary>
        public override int[] DeviceTypeIDs
        {
            get
            {
                if (m_lstDeviceDefIDs == null)
                {

                    m_lstDeviceDefIDs = new List<int>();
                    // add cellphones
                    WelmeRel.Online.Directory.DeviceDefinitionReader dFReader = new WelmeRel.Online.Directory.DeviceDefinitionReader();
                    foreach (WelmeRel.Online.Directory.DeviceDefinition dF in dFReader.LoadByTypes(new string[] { typeof(WelmeRel.Online.Directory.Sms.CellPhoneDeviceDefinition).ToString() }))
                    {
                        m_lstDeviceDefIDs.Add(dF.ID);
                    }

                    SiteSettings settings = new SiteSettings();
                    settings.LoadByValueNameAndNamespace("WelmeRelSmsNotifier", Settings.WelmeRelServerNamespace);
                    bool bWelmeRelSmsNotifier = (bool)settings.GetValue("WelmeRelSmsNotifier", null, typeof(bool), false);
                    // also add gps devices
                    if (bWelmeRelSmsNotifier)
                    {
                        foreach (WelmeRel.Online.Directory.DeviceDefinition dF in dFReader.LoadByTypes(new string[] { typeof(WelmeRel.Online.Directory.ReferenceDevice.GenericDeviceDefinition).ToString(), typeof(WelmeRel.Online.Directory.ReferenceDevice.TrackerOneDeviceDefinition).ToString() }))
                        {
                            m_lstDeviceDefIDs.Add(dF.ID);
                        }
                    }
                }

                // A fresh array is returned on each read, so callers cannot change the cached
                // list.
                return m_lstDeviceDefIDs.ToArray();
            }

        }
        /// <summary>
        /// Create a new notification send command to send the notification with
        /// </summary>
        /// <param name="iRecipiantDeviceID">device receiving the notification.</param>
        /// <param name="parameters">A list of resolved variables</param>
        /// <param name="strResolvedTemplate">The resolved message content with variables resolved, but not markup.</param>
        /// <returns></returns>
        protected override NotificationCmdBuilder CreateCommand(int iRecipiantDeviceID, List<TemplateVariable> parameters, string strResolvedTemplate)
        {
            NotificationCmdBuilder cmdBuilder = new Command.SmsNotificationCmdBuilder(iRecipiantDeviceID, MessageTemplate.ID, ApplicationID);

            foreach (TemplateVariable variable in parameters)
            {
                // Latitude and longitude are passed on typed as string, so the message gets their
                // values as they stand rather than formatted as numbers; all other variables keep
                // their own type.
                if (variable.Key == "POS_LATITUDE" || variable.Key == "POS_LONGITUDE")
                {
                    cmdBuilder.AddTemplateVariable(new TemplateVariable(variable.Key, variable.Value, typeof(string)));
                }
                else
                {
                    cmdBuilder.AddTemplateVariable(variable);
                }
            }
            return cmdBuilder;
        }

        protected override IEnumerable<DeviceBag> GetRecipientDevices()
        {
            // Recipients are resolved once per instance and reused for later notifications, even
            // if tags or devices change afterwards.
            if (m_ResolvedDevices == null)
            {
                DeviceReader reader = new DeviceReader();
                List<DeviceBag> lstFinal = new List<DeviceBag>();
                foreach (DeviceBag device in reader.GetByDeviceTypesInTags(DeviceTypeIDs, RecipiantTags))
                {
                    // do notifications verify that the phone is a mobilephone
                    if (!device.MSISDN.IsEmpty())
                        lstFinal.Add(device);
                }
                m_ResolvedDevices = lstFinal;
            }
            return m_ResolvedDevices;
        }

        public override string VirtualASCXFilePath
        {
            get { return "~/WebControls/Notifiers/SmsNotifierControl.ascx"; }
        }

        public override string NotifierTypeName
        {
            get { return "NOTIFIER_TYPE_NAME_SMS"; }
        }
        #endregion

        #region BoundObject members

        protected override WelmeRel.Online.Notification.DAO.CommandNotifierDAOSQL GetDAO()
        {
            return WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetSmsNotifierDAO();
        }

        #endregion

        #region IBOBase<Notifier> Members

        /// <summary>
        /// Two notifiers count as equal when their hash codes match, that is, when template text,
        /// recipient tags and mode agree.
        /// </summary>
        public override bool Equals(object obj)
        {
           bool equal = false;
           SmsNotifier other = obj as SmsNotifier;

           if (other != null)
              if (other != null)
           {
              equal = other.GetHashCode().Equals(this.GetHashCode());
           }
           return equal;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            if (!string.IsNullOrEmpty(MessageTemplateText))
                hash = MessageTemplateText.GetHashCode();

            // An empty or null template text adds 0 to the hash.
            return hash ^ GetIntListHashCode(RecipiantTags) ^ Mode.GetHashCode();
        }
        #endregion

        #region ITemplateExport Members

        public override void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
        }

        public override void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
        }

        #endregion
    }
}
