/*
 * Gives the BelroVel device models their shared hooks: a fixed namespace name, default-mapper
 * entries for three field names, an empty status hook and one command registration.
 * InstallDefaultMapperEntryFor and RegisterCommad each switch on a name and return null for
 * anything unmatched. A subclass field or command therefore gets special handling only if its name
 * matches a case here exactly, including case and spelling.
 */
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;
using Privitix.Message;

namespace WelmeRel.BelroVel
{
    /// <summary>
    /// This is the shared base for every model class: it puts their fields in the BelroVel
    /// namespace, maps a few fields to defaults and registers the commands they accept.
    /// </summary>
    public abstract class BelroVelDeviceDefinition : DeviceDefinition
    {
        protected override string NamespaceName
        {
            // The model classes shown don't override this, so all of them inherit the same name.
            get { return "BelroVel"; }
        }

        /// <summary>
        /// Looks up the counterpart by name in the default namespace. LowBattery maps to a default
        /// field spelled with a space, while SOS and Ignition keep their own names. A field such as
        /// AlarmType or BatteryVoltage matches no case and gets null.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(Privitix.Message.MessageField inField, Privitix.Message.MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? defaultEntry = null;

            // Both lookups are fetched on every call, even for names that fall through the switch.
            MessageNamespace messageNamespace = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader messageFieldReader = MessageFieldReader.GetReader();

            switch (inField.Name)
            {
                case "LowBattery":
                    defaultEntry = defaultMapper.NewFieldEntry(inField,
                                messageFieldReader.FindMessageField("Low Battery", messageNamespace).Value, true);
                    break;
                case "SOS":
                    defaultEntry = defaultMapper.NewFieldEntry(inField,
                                messageFieldReader.FindMessageField("SOS", messageNamespace).Value, true);
                    break;
                case "Ignition":
                    defaultEntry = defaultMapper.NewFieldEntry(inField,
                                messageFieldReader.FindMessageField("Ignition", messageNamespace).Value, true);
                    break;
            }
            return defaultEntry;
        }

        /// <summary>
        /// Empty by default, and none of the model classes shown override it, so nothing is added
        /// to dicStatus.
        /// </summary>
        public virtual void AddDeviceTypeStatus(
                                object oMessage,
                                Dictionary<string, object> dicStatus)
        {

        }

        /// <summary>
        /// Only _GprsSettings is given a property, with sms as its single entry; any other command
        /// name returns null.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            DeviceDefinitionCommandProperty? retCommand = null;

            switch (gateCommand.Name)
            {
                case "_GprsSettings":
                    retCommand = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
                    break;
            }

            return retCommand;
        }
    }
}
