using System.Collections.Generic;
using Privitix;
using Privitix.Message;
using Privitix.Serialization;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;

namespace WelmeRel.Xexun
{
    ///<summary>
    ///Xexun Device definition
    ///<summary>
    public abstract class XexunDeviceDefinition : DeviceDefinition
    {
             /// <summary>
        /// Install the message fields that can be handled by Xexun
        /// The supported message can change depending of the settings("fuel=true"...)
        /// Implementors of DeviceDefinition must call base.InstallMessageFields() firs
        /// to install the basic messages fields
        /// </summary>
        /// <param name="deviceNamespace">The message namespace for this definition</param>
        /// <param name="retListEntries">Fields will be installed in retListEntries</param>
        protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // The platform's basic fields must be installed before the Xexun alarm and message
            // fields.
            base.InstallMessageFields(deviceNamespace, retListEntries);

            //alarm:
            MessageField field = new MessageField("SOS", "SOS", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            // SOS and LowBattery are added with false, unlike the message fields, which use true.
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("LowBattery", "Battery warning", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Message", "Message from tracker", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Message02 and Message03 are declared here, but XexunHashReport only ever sets
            // "Message".
            field = new MessageField("Message02", "Message from tracker", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Message03", "Message from tracker", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
        }

        /// <summary>
        /// Install default mapper entries.
        /// Override this to change the mappers for the message fields to the final application
        /// </summary>
        /// <param name="inField">The message field to install entries for</param>
        /// <param name="defaultMapper">The dicionary to add entries to</param>
        /// <returns>MessageFieldDictionaryEntry if there is an entry to install, otherwise null</returns>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? retVal = null;
            // Platform fields are looked up in the default namespace, not in the "Xexun" device
            // namespace.
            MessageNamespace ns = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader mapper = MessageFieldReader.GetReader();
            switch (inField.Name)
            {
                case "SOS":
                    retVal = defaultMapper.NewFieldEntry(inField, mapper.FindMessageField("SOS", ns).Value, false);
                    break;

                case "LowBattery":
                    // The platform field name contains a space ("Low Battery") while the device
                    // field name does not; a lookup miss makes .Value throw.
                    retVal = defaultMapper.NewFieldEntry(inField, mapper.FindMessageField("Low Battery", ns).Value, false);
                    break;

                case "Ignition":
                    // Ignition is mapped with true where SOS and LowBattery use false.
                    retVal = defaultMapper.NewFieldEntry(inField, mapper.FindMessageField("Ignition", ns).Value, true);
                    break;
            }

            // Any other field name returns null, which means it gets no default mapping.
            return retVal;
        }

        /// <summary>
        /// Register a command
        /// </summary>
        /// <param name="gateCommand">Command</param>
        /// <returns>If the command is supported</returns>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            DeviceDefinitionCommandProperty? retVal = null;

            switch (gateCommand.Name)
            {
                case "_GprsSettings": // modify server ip and port
                    // Only GPRS settings can be sent to the tracker, and only over SMS.
                    retVal = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
                    break;

                default:
                    break;
            }
            return retVal;
        }

            /// <summary>
        /// Defualt namespace name for messagefields, 
        /// The namespace for this device: "Xexun"
        /// </summary>
        protected override string NamespaceName
        {
            // All message fields of the Xexun models live in this namespace.
            get { return "Xexun"; }
        }

        /// <summary>
        /// Gets a value indicating whether this device supports a password
        /// </summary>
        [Serialize]
        public override bool SupportsDevicePassword
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the default device password
        /// </summary>
        [Serialize]
        public override string DefaultDevicePassword
        {
            get
            {
                return "123456";
            }
        }

        /// <summary>
        /// Set default metafields
        /// </summary>
        protected override void SetDefaultMetaFields(List<DeviceDefinitionMetaField> listMetaFields)
        {
            if (listMetaFields != null)
            {

                // The time zone, in hours, is read by XexunProtocol to correct the date of "imei:"
                // reports; it defaults to 0.0.
                listMetaFields.Add(new DeviceDefinitionMetaField("Time Zone", typeof(double), 0.0));
            }
            // The base runs even when the list is null, with no time zone added.
            base.SetDefaultMetaFields(listMetaFields);
        }
    }
}
