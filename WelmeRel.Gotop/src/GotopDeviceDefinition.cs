using Privitix;
using Privitix.Message;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using System.Collections.Generic;

namespace WelmeRel.Gotop
{
    /// <summary>
    /// Shared base of the Gotop models: namespace "Gotop", the family field Status (the models
    /// that do not call the base add it themselves) and the default mapping of the alarm fields.
    /// </summary>
    public abstract class GotopDeviceDefinition : DeviceDefinition
    {
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            MessageField m = new MessageField("Status", "", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(m, true));
        }

        /// <summary>
        /// SOS, LowBattery and Ignition map onto the default fields of the same meaning; any other
        /// field gets no default mapping.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageNamespace mns = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader reader = MessageFieldReader.GetReader();

            switch (inField.Name)
            {
                case "SOS":
                    return defaultMapper.NewFieldEntry(inField, reader.FindMessageField("SOS", mns).Value, false);
                case "LowBattery":
                    return defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Low Battery", mns).Value, false);
                case "Ignition":
                    return defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Ignition", mns).Value, true);
                default:
                    return null;
            }
        }

        /// <summary>
        /// No command of namespace "Gotop" is built in, so every command is left to the custom
        /// command registration.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            return null;
        }

        protected override string NamespaceName
        {
            get { return "Gotop"; }
        }
    }
}
