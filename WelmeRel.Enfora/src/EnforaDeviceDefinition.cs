namespace WelmeRel.Enfora
{
    using System.Collections.Generic;

    using Privitix.Message;
    using Privitix.Serialization;
    using WelmeRel.Online.Command;
    using WelmeRel.Online.Directory;

    /// <summary>
    /// Base of the Enfora models: the fields every Enfora API message can carry go under the
    /// "Enfora" namespace (the protocol's StringID), Ignition maps to the default Ignition field,
    /// and no commands are registered (commands go out as template AT commands).
    /// </summary>
    public abstract class EnforaDeviceDefinition : DeviceDefinition
    {
        protected EnforaDeviceDefinition()
        {
        }

        [Serialize]
        protected override string NamespaceName
        {
            get { return "Enfora"; }
        }

        /// <summary>
        /// The values of the status messages (ASCII, binary, wakeup) and the OBD-II values polled
        /// with AT$OBDDAT; the names are the keys the messages put in their Status.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            MessageField enforaField = new MessageField("UserSpecifiedNumber", "User specified number", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("AD1", "AD 1", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("AD2", "AD 2", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("InputEventNumber", "Input event number", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("SatelliteCount", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("BatteryLevel", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("Parameter1", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("DriverID", "", deviceNamespace, typeof(string), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("OBDII_BatteryVoltage", "OBD-II control module voltage", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("OBDII_FuelLevel", "OBD-II fuel level (%)", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));
        }

        /// <summary>
        /// Only "Ignition" gets a default mapping; every other field stays unmapped.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? entry = null;
            MessageNamespace defaultNamespace = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader reader = MessageFieldReader.GetReader();

            switch (inField.Name)
            {
                case "Ignition":
                    MessageField? outField = reader.FindMessageField("Ignition", defaultNamespace);
                    if (outField != null)
                    {
                        entry = defaultMapper.NewFieldEntry(inField, outField.Value, true);
                    }
                    break;
            }
            return entry;
        }

        /// <summary>
        /// Returns null for every gate command: the models register no commands.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            return null;
        }
    }
}
