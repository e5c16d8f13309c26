/*
 * Describes one tracker model by overriding hooks of SanavDeviceDefinition. It says which device
 * fields to install, which of them map onto fields of the default namespace, which gateway
 * commands the model accepts and over which transport, and how reporting settings pass through.
 * InstallMessageFields creates the fields by name. InstallDefaultMapperEntryFor receives a
 * MessageField and switches on its name, so the two must agree. Every accepted command goes over
 * SMS only. The interval is passed through unchanged, and phone number lists and distance
 * intervals are switched off.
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
    /// <summary>
    /// Marks the class as an installable loadable type; the Description text matches what Name and
    /// Description return.
    /// </summary>
    [Serialize, Loadable(Description = "Sanav MT-101", Installable = true)]
    public class MT101DeviceDefinition : SanavDeviceDefinition
    {
        /// <summary>
        /// Parses the same literal on each call, so every instance reports one identity; the other
        /// model definitions here each use a different literal.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid { get { return new Guid("{18C408A9-AF9C-476b-A46C-702C9571842F}"); } }

        /// <summary>
        /// Name used for installation
        /// </summary>
        [Serialize]
        public override string Name { get { return "Sanav MT-101"; } }

        /// <summary>
        /// Description displayed in Add New User wizard.
        /// </summary>
        public override string Description { get { return "Sanav MT-101"; } }

        /// <summary>
        /// Builds seven boolean flag fields in the device namespace, all with the BOOLEAN unit and
        /// all passing false as the second DeviceFieldProperty argument; a fresh list is returned
        /// on each call.
        /// </summary>
        protected override IEnumerable<DeviceFieldProperty> InstallMessageFields(MessageNamespace deviceNamespace)
        {
            var fields = new List<DeviceFieldProperty>();
            
            // The first constructor argument is the name InstallDefaultMapperEntryFor compares
            // against, so renaming SOS or LowBattery here would drop their default mapping.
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

            MessageField mfUnpark = new MessageField("UNPA", "Park mode disbabled", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            fields.Add(new DeviceFieldProperty(mfUnpark, false));

            MessageField mfLowBatt = new MessageField("LowBattery", "Low battery", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            fields.Add(new DeviceFieldProperty(mfLowBatt, false));

            return fields;
        }

        /// <summary>
        /// Returns a mapping to a default-namespace field, or null when the device field has no
        /// counterpart; only SOS and LowBattery get an entry, so Move, GFIN, GFOUT, PARK and UNPA
        /// yield null.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? entry = null;
            // The default namespace and field reader are fetched on every call rather than kept in
            // fields.
            MessageNamespace defaultNamespace = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader reader = MessageFieldReader.GetReader();

            switch (inField.Name)
            {
                case "SOS":
                    entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("SOS", defaultNamespace).Value, false); break;
                case "LowBattery":
                    // The device field LowBattery pairs with the default field spelled "Low
                    // Battery" with a space, so the lookup string must keep that exact text.
                    entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Low Battery", defaultNamespace).Value, false); break;
            }

            return entry;
        }

        /// <summary>
        /// Accepts only the four command names below, each with "sms" as its single transport, and
        /// returns null for any other gateway command.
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
            // Hands back the requested seconds unchanged, so 60 entered for a user stays 60 with
            // no rounding or minimum.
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
