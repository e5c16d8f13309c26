namespace WelmeRel.SelvoVel
{
    using System.Collections.Generic;
    using Privitix.Geo;
    using Privitix.Message;
    using Privitix.Nmea;
    using Privitix.Reflection;
    using Privitix.Serialization;
    using WelmeRel.Online;
    using WelmeRel.Online.Command;
    using WelmeRel.Online.Directory;
    using Unit = Privitix.Unit;

    /// <summary>
    /// Standard SelvoVel device representation in Gate Tool.
    /// </summary>
    public abstract class SelvoVelDeviceDefinition : DeviceDefinition
    {
        protected SelvoVelDeviceDefinition()
        {
        }

        /// <summary>
        /// Installs the message fields specific to this SelvoVel device.
        /// The fields of a device appear in a drop-down list for mapping in the 
        /// Unit Info window.
        /// </summary>
        /// <param name="deviceNamespace">Namespace of the new message fields.</param>
        /// <param name="listEntries">List of DeviceFieldProperty. Add new fields to him.</param>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listEntries)
        {
            {
                // Field mappings apply to every SelvoVel device unless a subclass overrides this
                // method.
                MessageField hdop = new MessageField("HDOP", "GPS quality", deviceNamespace, typeof(double), Unit.NONE);
                listEntries.Add(new DeviceFieldProperty(hdop, true));
            }
            {
                MessageField field = new MessageField("FirmwareVersion", "Firmware version", deviceNamespace, typeof(double), Unit.NONE);
                listEntries.Add(new DeviceFieldProperty(field, true));
            }
        }

        protected override string NamespaceName
        {
            get { return "SelvoVel"; }
        }

        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? nullableEntry = null;
            MessageNamespace oMsgNameSpace = MessageNamespace.GetDefaultNamespace();

            MessageFieldReader reader = MessageFieldReader.GetReader();
            switch (inField.Name)
            {
                // The panic button and the external alarm both map to SOS, with a different final
                // flag.
                case "PanicButtonActivated": nullableEntry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("SOS", oMsgNameSpace).Value, false); break;
                case "ExternalAlarmActivated": nullableEntry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("SOS", oMsgNameSpace).Value, true); break;
                // Any other field gets no default mapping.
                case "BatteryLow": nullableEntry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Low Battery", oMsgNameSpace).Value, true); break;
            }
            return nullableEntry;
        }
        
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            DeviceDefinitionCommandProperty? nullableCommand = null;
            switch (gateCommand.Name)
            {
                // Only _GprsSettings is registered, with SMS as its transport.
                case "_GprsSettings": nullableCommand = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" }); break;
            }
            return nullableCommand;
        }
    }
}
