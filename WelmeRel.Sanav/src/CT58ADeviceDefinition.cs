/*
 * Describes another tracker model with the same shape as the other device definitions: identity
 * values, seven boolean event fields, default mappings for SOS and LowBattery, four commands sent
 * over sms, and capability flags. Unlike the minute-based definition, it passes tracking intervals
 * through in seconds. It reports no support for a phone number list or a distance interval, and
 * the GPRS setup and StartTracking executors check both flags.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Serialization;
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using Privitix.Message;
using WelmeRel.Online.Command;

namespace WelmeRel.Sanav
{
    [Serialize]
    [Loadable(Installable = true, Description = "Sanav CT-58A")]
    public class CT58ADeviceDefinition : SanavDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{8E8596AA-4308-4346-A749-E158BA6EB705}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Sanav CT-58A"; }
        }

        public override string Description
        {
            get { return "Sanav CT-58A"; }
        }


        /// <summary>
        /// Every field here is a boolean with Unit.BOOLEAN and a false flag, and this model
        /// declares no cell network fields.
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

            field = new MessageField("DC", "Power off", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("CH", "Charger plugged in", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("LowBattery", "Low battery", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            
            
            return list;
        }


        /// <summary>
        /// The switch matches the field names created in InstallMessageFields. Renaming LowBattery
        /// there without changing this case drops its mapping to the default Low Battery field, and
        /// unmatched fields get null.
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
        /// Any command name outside these four returns null, and each returned property lists sms
        /// as the only channel.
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
        /// Returns the seconds value unchanged, so StartTracking sends, for example, 300 as its
        /// interval parameter.
        /// </summary>
        public override int TrackingInterval(int iIntervalInSeconds)
        {
            return iIntervalInSeconds;
        }
        
        /// <summary>
        /// With both flags false, GPRS setup goes from the APN step straight to the server address,
        /// and StartTracking sends no distance parameters.
        /// </summary>
        public override bool SupportsConfigPhoneNumberList
        {
            get { return false; }
        }

        public override bool SupportsDistanceInterval
        {
            get { return false; }
        }


    }
}
