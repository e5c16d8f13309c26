/*
 * Describes another tracker model in the same way as MT101DeviceDefinition. It adds an Event text
 * field, an Overspeed flag and two numeric battery fields to the boolean flags, and has no UNPA
 * field. As in that class, only SOS and LowBattery map to default fields, by name. The same four
 * gateway commands are accepted over SMS only. The reporting interval is passed through as
 * entered, and phone number lists and distance intervals are disabled.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Geo;
using Privitix.Reflection;
using Privitix.Serialization;
using System.Net.Sockets;

namespace WelmeRel.Sanav
{
    [Serialize, Loadable(Description = "Sanav MU-201", Installable = true)]
    public class MU201DeviceDefinition : SanavDeviceDefinition
    {
        /// <summary>
        /// Returns the same Guid on every call, distinct from the literals used by the other model
        /// definitions here.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid { get { return new Guid("{E777E146-ABAA-404b-B937-27DF5FA238CC}"); } }

        /// <summary>
        /// Name used for installation
        /// </summary>
        [Serialize]
        public override string Name { get { return "Sanav MU-201"; } }

        /// <summary>
        /// Description displayed in Add New User wizard.
        /// </summary>
        public override string Description { get { return "Sanav MU-201"; } }

        /// <summary>
        /// Builds ten fields. Event is a string with unit NONE, BatteryVoltage and BatteryLevel are
        /// doubles with unit VOLT, and these three pass true as the second DeviceFieldProperty
        /// argument. The seven boolean flags pass false.
        /// </summary>
        protected override IEnumerable<DeviceFieldProperty> InstallMessageFields(MessageNamespace deviceNamespace)
        {
            var fields = new List<DeviceFieldProperty>();

            // Event and Overspeed are created with an empty second argument, unlike the flags that
            // carry readable text there.
            MessageField mfEvent = new MessageField("Event", "", deviceNamespace, typeof(string), Privitix.Unit.NONE);
            fields.Add(new DeviceFieldProperty(mfEvent, true));

            MessageField mfSOS = new MessageField("SOS", "SOS", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            fields.Add(new DeviceFieldProperty(mfSOS, false));

            MessageField mfMove = new MessageField("Move", "Move", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            fields.Add(new DeviceFieldProperty(mfMove, false));

            MessageField mfGFIN = new MessageField("GFIN", "Geo fence IN", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            fields.Add(new DeviceFieldProperty(mfGFIN, false));

            MessageField mfGFOUT = new MessageField("GFOUT", "Geo fence OUT", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            fields.Add(new DeviceFieldProperty(mfGFOUT, false));

            MessageField mfPark = new MessageField("PARK", "Park mode enabled", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            fields.Add(new DeviceFieldProperty(mfPark, false));

            MessageField mfOverSpeed = new MessageField("Overspeed", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            fields.Add(new DeviceFieldProperty(mfOverSpeed, false));

            MessageField mfLowBatt = new MessageField("LowBattery", "Low battery", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            fields.Add(new DeviceFieldProperty(mfLowBatt, false));

            MessageField mfBatteryVoltage = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
            fields.Add(new DeviceFieldProperty(mfBatteryVoltage, true));

            MessageField mfBatteryLevel = new MessageField("BatteryLevel", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
            fields.Add(new DeviceFieldProperty(mfBatteryLevel, true));


            return fields;
        }

        /// <summary>
        /// Only SOS and LowBattery produce a mapping entry; every other field, including Event and
        /// the battery values, returns null.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? entry = null;
            MessageNamespace defaultNamespace = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader reader = MessageFieldReader.GetReader();

            switch (inField.Name)
            {
                case "SOS":
                    entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("SOS", defaultNamespace).Value, false); break;
                case "LowBattery":
                    // The default-namespace name carries a space, "Low Battery", so it must not be
                    // changed to match the device field name.
                    entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Low Battery", defaultNamespace).Value, false); break;
            }

            return entry;

        }

        /// <summary>
        /// Registers _StartTracking, _StopTracking, _PollPosition and _GprsSettings with "sms" as
        /// the only transport; any other command name returns null.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            DeviceDefinitionCommandProperty? prop = null;
            switch (gateCommand.Name)
            {
                case "_StartTracking": prop = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" }); break;
                case "_StopTracking": prop = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" }); break;
                case "_PollPosition": prop = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" }); break;
                case "_GprsSettings": prop = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" }); break;
            }

            return prop;

        }

        /// <summary>
        /// Override TrackingInterval() to tell WelmeRel that ReportingRate command will be sent as entered in Add/Edit user
        /// </summary>
        public override int TrackingInterval(int iIntervalInSeconds)
        {
            // Returns the entered seconds as they are, e.g. 300 stays 300.
            return iIntervalInSeconds;
        }
        /// <summary>
        /// Skip uploading MSidList to WelmeRel since it is not supported by the Sanav device
        /// </summary>
        public override bool SupportsConfigPhoneNumberList { get { return false; } }

        /// <summary>
        /// DistanceInterval is not supported by Sanav devices, only Fixed Time.
        /// some Sanav models support dynamic interval.
        /// </summary>
        public override bool SupportsDistanceInterval { get { return false; } }

    }
}
