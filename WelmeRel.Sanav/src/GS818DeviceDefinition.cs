/*
 * Declares the Sanav GS-818 as a loadable, installable device type on SanavDeviceDefinition, with
 * the widest field set of the three Sanav definitions here. InstallMessageFields builds, in a
 * fixed order, a free-text Event field, a block of boolean event flags, two string identifier
 * fields, and then input, output, power, analog, GPS quality, temperature and cell-network
 * readings. InstallDefaultMapperEntryFor is consulted per field and maps only SOS and LowBattery
 * onto default-namespace fields, returning null for every other key. RegisterCommad tags the four
 * tracking and GPRS commands with "sms". All members are stateless and compute their results from
 * literals, so call order does not matter.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory; namespace WelmeRel.Sanav
{
    /// <summary>
    /// Loadable registers the type under the label "Sanav GS-818" and marks it installable; the
    /// class-level Serialize sits alongside the per-property ones on DefaultGuid and Name.
    /// </summary>
    [Loadable(Description = "Sanav GS-818", Installable = true)]
    [Serialize()]
    public class GS818DeviceDefinition : SanavDeviceDefinition
    {




        #region Properties
        /// <summary>
        /// Returns the Guid that uniquly identifies this GpsDevice type.
        /// </summary>
        [Serialize()]
        public override Guid DefaultGuid
        {
            get
            {
                // Parsed from the same literal on each get, so every instance reports the same
                // identity; this value differs from the GC-101 and GX-101 literals, and changing
                // it creates a separate device type identity.
                return new Guid("{B4121E50-05E8-4cae-B365-8F9BF0A8B504}");
            }
        }


        /// <summary>
        /// Name is serialized and Description is not, though both return "Sanav GS-818".
        /// </summary>
        [Serialize()]
        public override string Name
        {
            get { return "Sanav GS-818"; }
        }


        public override string Description
        {
            get { return "Sanav GS-818"; }
        }
        #endregion


        #region fields install
        protected override IEnumerable<DeviceFieldProperty>
                       InstallMessageFields(MessageNamespace deviceNamespace)
        {



            // A new list is built on every call; the local field is only a temporary that is
            // overwritten before each add.
            var props = new List<DeviceFieldProperty>();
#pragma warning disable 219
            MessageField field;

            // Event is a free-text string rather than a flag and, unlike the other flags, passes
            // true.
            field = new MessageField("Event", "",
                deviceNamespace, typeof(string), Unit.NONE);
            props.Add(new DeviceFieldProperty(field, true));


            // From here the alarm-style flags are all booleans with Unit.BOOLEAN and false as the
            // second argument, in contrast to the Event field above.
            field = new MessageField("SOS", "SOS", deviceNamespace, typeof(bool),
                Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            // VIBRATION has an empty label, as do several later fields; only the key identifies
            // it.
            field = new MessageField("VIBRATION", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            // The movement key is upper-case "MOVE", matching GX-101 but not the mixed-case "Move"
            // of GC-101.
            field = new MessageField("MOVE", "Move",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("GFIN", "Geo fence IN",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("GFOUT", "Geo fence OUT",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("PARK", "Park mode enabled",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            // Overspeed, ACCon and ACCoff are event flags particular to this model among the three
            // definitions here.
            field = new MessageField("Overspeed", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("ACCon", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("ACCoff", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            // The alarm1 to alarm6 keys carry the labels "Input 1" to "Input 6"; they are distinct
            // keys from the Input1 to Input5 fields further down, which are passed true instead of
            // false.
            field = new MessageField("alarm1", "Input 1",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("alarm2", "Input 2",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("alarm3", "Input 3",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("alarm4", "Input 4",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("alarm5", "Input 5",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("alarm6", "Input 6",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("LowBattery", "Low battery",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            // The key "DC" is labelled "Power off" and "CH" below is labelled "Charger plugged
            // in"; the short keys are used as given.
            field = new MessageField("DC", "Power off",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("CH", "Charger plugged in",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            // Barcode and RFID are string fields with Unit.NONE, and like the flags they pass
            // false.
            field = new MessageField("Barcode", "",
                deviceNamespace, typeof(string), Unit.NONE);
            props.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("RFID", "",
                deviceNamespace, typeof(string), Unit.NONE);
            props.Add(new DeviceFieldProperty(field, false));



            // From here every field passes true: digital inputs, outputs and power-source flags,
            // then numeric readings.
            field = new MessageField("Input1", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("Input2", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("Input3", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("Input4", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("Input5", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("Output1", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("Output1", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, true));



            // ExternalPower and BatteryPower are separate booleans from the DC and CH event flags
            // above.
            field = new MessageField("ExternalPower", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("BatteryPower", "",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, true));



            // Analog1, Analog2 and BatteryVoltage are doubles in Unit.VOLT.
            field = new MessageField("Analog1", "",
                deviceNamespace, typeof(double), Unit.VOLT);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("Analog2", "",
                deviceNamespace, typeof(double), Unit.VOLT);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("BatteryVoltage", "",
                deviceNamespace, typeof(double), Unit.VOLT);
            props.Add(new DeviceFieldProperty(field, true));



            // HDOP and SatelliteCount are doubles with no unit, so a satellite count such as 7 is
            // carried as 7.0.
            field = new MessageField("HDOP", "",
                deviceNamespace, typeof(double), Unit.NONE);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("SatelliteCount", "",
                deviceNamespace, typeof(double), Unit.NONE);
            props.Add(new DeviceFieldProperty(field, true));



            // Temperature is the only field in these definitions that uses Unit.CELCIUS.
            field = new MessageField("Temperature", "",
                deviceNamespace, typeof(double), Unit.CELCIUS);
            props.Add(new DeviceFieldProperty(field, true));



            // The cell-network identifiers MCC, MNC, LAC and CellID are stored as unitless doubles
            // rather than strings, so any leading zeros in a code are not kept.
            field = new MessageField("MCC", "Mobile Country Code",
                deviceNamespace, typeof(double), Unit.NONE);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("MNC", "Mobile Network Code",
                deviceNamespace, typeof(double), Unit.NONE);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("LAC", "Local Area Code",
                deviceNamespace, typeof(double), Unit.NONE);
            props.Add(new DeviceFieldProperty(field, true));



            field = new MessageField("CellID", "",
                deviceNamespace, typeof(double), Unit.NONE);
            props.Add(new DeviceFieldProperty(field, true));



            // Returned as IEnumerable, so the caller sees the fields in the order they were added.
            return props;
        }
        #endregion


        #region Mapper Entries (only of importance if InstallMessageFields)
        protected override MessageFieldDictionaryEntry?
          InstallDefaultMapperEntryFor(MessageField inField,
          MessageFieldDictionary defaultMapper)
        {
#pragma warning disable 219
            // Null by default, so every key other than the two cases below produces no mapping.
            MessageFieldDictionaryEntry? retVal = null;
            var defaultNamespace = MessageNamespace.GetDefaultNamespace();
            var fieldReader = MessageFieldReader.GetReader();

            // Exact, case-sensitive match on the field name; of this model's many fields only SOS
            // and LowBattery get a default mapping.
            switch (inField.Name)
            {
                case "SOS":
                    retVal = defaultMapper.NewFieldEntry(inField,
          fieldReader.FindMessageField("SOS", defaultNamespace).Value, false);
                    break;


                case "LowBattery":
                    // Maps the device key "LowBattery" to the default-namespace field found under
                    // the spaced name "Low Battery".
                    retVal = defaultMapper.NewFieldEntry(inField,
      fieldReader.FindMessageField("Low Battery", defaultNamespace).Value, false);
                    break;
                #endregion
            }
            return retVal;
        }
        #region Command registration
        protected override DeviceDefinitionCommandProperty?
            RegisterCommad(GateCmd gateCommand)
        {
#pragma warning disable 219
            DeviceDefinitionCommandProperty? retVal = null;

            // The same four command names as the other Sanav models are accepted, each tagged
            // "sms"; any other name returns null.
            switch (gateCommand.Name)
            {
                case "_StartTracking":
                    retVal = new DeviceDefinitionCommandProperty(gateCommand.Name,
                        "sms");
                    break;

                case "_StopTracking":
                    retVal = new DeviceDefinitionCommandProperty(gateCommand.Name,
                        "sms");
                    break;

                case "_PollPosition":
                    retVal = new DeviceDefinitionCommandProperty(gateCommand.Name,
                        "sms");
                    break;

                case "_GprsSettings":
                    retVal = new DeviceDefinitionCommandProperty(gateCommand.Name,
                        "sms");
                    break;
            }

            return retVal;
        }
        #endregion


        #region Tracking

        /// <summary>
        /// Returns the requested interval unchanged, e.g. 60 gives 60, with no minimum, maximum or
        /// rounding applied.
        /// </summary>
        public override int TrackingInterval(int iIntervalInSeconds)
        {
            return iIntervalInSeconds;
        }
        #endregion


        #region Capabilities
        /// <summary>
        /// Configuration of phonenumber list supported.
        /// </summary>
        public override bool SupportsConfigPhoneNumberList
        {
            get { return false; }
        }

        /// <summary>
        /// Both capability properties return a constant false.
        /// </summary>
        public override bool SupportsDistanceInterval
        {
            get { return false; }
        }
        #endregion


    }
}
