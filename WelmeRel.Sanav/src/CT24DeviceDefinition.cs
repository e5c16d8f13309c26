/*
 * Describes one tracker model to the device directory: fixed identity values, the device's own
 * message fields, default mappings for two of them, the commands it accepts, and capability flags.
 * InstallMessageFields and InstallDefaultMapperEntryFor work as a pair, because the mapper is
 * asked about one field at a time and recognises only names that the field list creates. The
 * command executors read TrackingInterval and the two Supports flags when they build control
 * messages, so changing these changes what is sent to the device.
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
    [Loadable(Installable = true, Description = "Sanav CT24")]
    public class CT24DeviceDefinition : SanavDeviceDefinition
    {

        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{BF378A23-D505-42f3-B54C-A2C9D4334CD4}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Sanav CT-24"; }
        }

        public override string Description
        {
            get { return "Sanav CT-24"; }
        }

       
        /// <summary>
        /// Creates each field in the namespace passed in and pairs it with a flag. The flag is
        /// false for the boolean event fields and true for the four numeric cell fields.
        /// </summary>
        protected override IEnumerable<DeviceFieldProperty> InstallMessageFields(MessageNamespace deviceNamespace)
        {
            List<DeviceFieldProperty> list = new List<DeviceFieldProperty>();
            MessageField field;

            // I/O
            field = new MessageField("OPEN", "OPEN", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));



            field = new MessageField("CLOSE", "CLOSE", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("SOS", "SOS", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Vibration", "Vibration", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("LP", "Low power", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            list.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(Double), Unit.NONE);
            list.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(Double), Unit.NONE);
            list.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(Double), Unit.NONE);
            list.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("CellID", "", deviceNamespace, typeof(Double), Unit.NONE);
            list.Add(new DeviceFieldProperty(field, true));

            return list;
        }


        /// <summary>
        /// Maps only SOS and LP to fields of the default namespace, with LP going to the field
        /// named Low Battery. Any other field yields null and so gets no default entry. Both
        /// lookups expect those default fields to exist already.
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

                case "LP":
                    fieldEntry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Low Battery", defaultNamespace).Value, true);
                    break;
            }

            return fieldEntry;
        }


        /// <summary>
        /// All four named commands are offered over sms only, and any other name returns null.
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
        /// Integer division drops the remainder, and a zero result is raised to one. So 150 seconds
        /// gives 2 minutes, and 45 seconds gives 1.
        /// </summary>
        public override int TrackingInterval( int iIntervalInSeconds )
        {
            int nMinutes = iIntervalInSeconds / 60;
            if (nMinutes == 0)
                nMinutes = 1;

            return nMinutes;
        }

        /// <summary>
        /// False here makes the GPRS setup skip its phone number list step. The false distance flag
        /// below keeps StartTracking from adding its two distance parameters.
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
