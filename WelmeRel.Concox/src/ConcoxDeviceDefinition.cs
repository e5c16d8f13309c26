/*
 * Shared base for the Concox model definitions. It names the message namespace "Concox", seeds a
 * "Time Zone" meta field of type double with 0.0, offers a GPRS-settings command over SMS, and
 * maps a few device field names onto default-namespace fields. Each model subclass adds its own
 * fields in InstallMessageFields and then calls this version, which adds nothing.
 */
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Command;

namespace WelmeRel.Concox
{
    public abstract class ConcoxDeviceDefinition : DeviceDefinition
    {
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            
        }

        /// <summary>
        /// Only the "_GprsSettings" command gets a property, with "sms" as its sole entry; every
        /// other command name returns null.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            switch (gateCommand.Name)
            {
                case "_GprsSettings":
                    return new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
                default:
                    return null;
            }
        }

        /// <summary>
        /// No-op hook. CRX1 overrides it to derive Ignition from the raw package bytes; the other
        /// models keep this empty version.
        /// </summary>
        public virtual void AddExtraStatus(ConcoxGTPackage package, Dictionary<string, object> dicStatus)
        {

        }
        public double GetTimeZone()
        {
            // The cast unboxes, so Value must hold a boxed double, as the 0.0 seeded by
            // SetDefaultMetaFields does. With no such field the offset is 0.
            DeviceDefinitionMetaField field = GetMetaFieldByName("Time Zone");
            if (field != null)
                return (double)field.Value;
            return 0;
        }
        protected override void SetDefaultMetaFields(List<DeviceDefinitionMetaField> listMetaFields)
        {
            if(listMetaFields!=null)
                listMetaFields.Add(new DeviceDefinitionMetaField("Time Zone", typeof(double), 0.0));
        }
        protected override string NamespaceName
        {
            get
            {
                return "Concox";
            }
        }
        /// <summary>
        /// Field names must match exactly; "LowBattery" or "LowPower" maps to the default "Low Battery", and
        /// unmatched fields get no mapping.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? ret = null;
            MessageNamespace defaultNamespace = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader reader = MessageFieldReader.GetReader();

            // GT03 installs "LowBattery" while CRX1, GK301, GK309, GS503 and GT06 install
            // "LowPower". Ignition is installed only by CRX1, GT02D and GT06.
            switch(inField.Name)
            {
                case "SOS":
                    ret = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("SOS", defaultNamespace).Value, false);
                    break;
                case "LowBattery":
                case "LowPower":
                    ret = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Low Battery", defaultNamespace).Value, false);
                    break;
                case "Ignition":
                    ret = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Ignition", defaultNamespace).Value, true);
                    break;
            }
            return ret;
        }
    }
}
