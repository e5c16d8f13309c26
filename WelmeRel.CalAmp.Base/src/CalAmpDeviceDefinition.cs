/*
 * Base device definition that labels devices by mobile ID and declares no message fields of its
 * own. It registers only the "_GprsSettings" command, routed over "sms". It maps only the "SOS"
 * and "Ignition" fields onto same-named fields of the default namespace. Subclasses such as
 * CalAmpDeviceDefinitionGenericBase add their fields first and then call the empty
 * InstallMessageFields here.
 */
using Privitix;
using Privitix.Message;

using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;

namespace WelmeRel.CalAmp.Base
{
    public abstract class CalAmpDeviceDefinition : DeviceDefinition
    {
        [Privitix.Serialization.SerializeAttribute]
        public override string DeviceIdentifierLabel { get { return "Mobile ID"; } }

        /// <summary>
        /// Adds nothing, so when CalAmpDeviceDefinitionGenericBase calls it last, the list holds
        /// just that subclass's entries.
        /// </summary>
        protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, System.Collections.Generic.List<DeviceFieldProperty> retListEntries)
        {
        }

        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            DeviceDefinitionCommandProperty? ret = null;

            // Any other command name leaves ret null. "_GprsSettings" gets the single channel
            // "sms", while CalAmpGprsSettingsCmdExeBase throws if that command is executed
            // directly.
            switch (gateCommand.Name)
            {
                case "_GprsSettings":
                    ret = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
                    break;
            }

            return ret;
        }

        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? entry = null;

            MessageNamespace installNamespace = MessageNamespace.GetDefaultNamespace();

            MessageFieldReader reader = MessageFieldReader.GetReader();

            // Fields other than these two get no default mapping and the method returns null. The
            // two entries differ only in the final flag passed to NewFieldEntry.
            switch (inField.Name)
            {
                case "SOS":
                    entry = defaultMapper.NewFieldEntry(
                                        inField,
                                        reader.FindMessageField("SOS", installNamespace).Value,
                                        false);
                    break;
                case "Ignition":
                    entry = defaultMapper.NewFieldEntry(
                                        inField,
                                        reader.FindMessageField("Ignition", installNamespace).Value,
                                        true);
                    break;
            }

            return entry;
        }
    }
}
