/*
 * Describes a tracker model whose definition turns on all three optional capabilities, so the
 * command executors use their fullest message sequences for it. It declares nine boolean event
 * fields, including the park mode changes, maps SOS and LowBattery to default-namespace fields,
 * and registers four commands sent over sms. Tracking intervals stay in seconds.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;
using Privitix.Message;
using Privitix.Serialization;

namespace WelmeRel.Sanav
{
    [Serialize]
    [Loadable(Installable = true, Description = "Sanav CT-58")]
    public class CT58DeviceDefinition : SanavDeviceDefinition
    {

        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{334D5C3C-4986-46a6-B123-420B2A79B74C}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Sanav CT-58"; }
        }

        public override string Description
        {
            get { return "Sanav CT-58"; }
        }


        /// <summary>
        /// Each field is created in the device namespace as a boolean with a false flag. The mapper
        /// below recognises only two of these names.
        /// </summary>
        protected override IEnumerable<DeviceFieldProperty> InstallMessageFields(MessageNamespace deviceNamespace)
        {
            List<DeviceFieldProperty> list = new List<DeviceFieldProperty>();
            MessageField field;

            field = new MessageField("SOS", "SOS", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Vibration", "Vibration", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));


            field = new MessageField("GFIN", "Geo fence IN", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("GFOUT", "Geo fence OUT", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("PARK", "Park mode enabled", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("UNPARK", "Park mode disbabled", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("DC", "Power off", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("CH", "Charger plugged in", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("LowBattery", "Low battery", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));
            
            return list;
        }


        /// <summary>
        /// Fields are matched by name: SOS maps to the default SOS field and LowBattery to Low
        /// Battery. Every other field, such as PARK or CH, gets null and so no default entry.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {

            MessageFieldDictionaryEntry? fieldEntry = null;
            MessageNamespace defaultNamespace = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader reader = MessageFieldReader.GetReader();


            switch (inField.Name)
            {
                case "SOS":
                    fieldEntry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("SOS", defaultNamespace).Value, true);
                    break;

                case "LowBattery":
                    fieldEntry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Low Battery", defaultNamespace).Value, true);
                    break;
            }

            return fieldEntry;
        }


        /// <summary>
        /// Returns a property with sms as the sole channel for each of the four known commands, and
        /// null for anything else, as the base class does.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            switch (gateCommand.Name)
            {
                case "_StartTracking":
                    return new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });

                case "_StopTracking":
                    return new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });

                case "_PollPosition":
                    return new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });

                case "_GprsSettings":
                    return new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
            }

            return null;
        }

        /// <summary>
        /// No conversion or lower bound is applied, so 0 stays 0 and 90 stays 90 seconds.
        /// </summary>
        public override int TrackingInterval(int iIntervalInSeconds)
        {
            // Interval will accept any number.
            return iIntervalInSeconds;
        }

        /// <summary>
        /// True makes the GPRS setup send SMSNumberList2 with the SMS proxy number as a step of its
        /// own before it configures the server address.
        /// </summary>
        public override bool SupportsConfigPhoneNumberList
        {
            get { return true; }
        }

        /// <summary>
        /// True makes StartTracking add Param3 and Param4, both set to 0, after the interval
        /// fields.
        /// </summary>
        public override bool SupportsDistanceInterval
        {
            get { return true; }
        }

        /// <summary>
        /// True lets GPRS setup send an empty username and password when none were given, instead
        /// of the word guest.
        /// </summary>
        public override bool SupportsEmptyGprsCredentials
        {
            get { return true; }
        }

    }
}
