/*
 * Declares the Sanav GC-101 as a loadable, installable device type built on SanavDeviceDefinition.
 * It supplies the model's fixed identity, the message fields it reports, default mappings for two
 * of those fields and the commands it accepts. Each override builds its result from literals and
 * keeps no state, so calls can come in any order and always give the same answer.
 * InstallMessageFields yields seven boolean flags and one voltage reading.
 * InstallDefaultMapperEntryFor maps only SOS and LowBattery onto default-namespace fields, and
 * RegisterCommad tags four command names with "sms".
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
namespace WelmeRel.Sanav
{
    /// <summary>
    /// Loadable registers the type as installable under the label "Sanav GC-101"; Serialize is
    /// applied to the class as well as to DefaultGuid and Name below.
    /// </summary>
    [Loadable(Description = "Sanav GC-101", Installable = true)]
    [Serialize()]
    public class GC101DeviceDefinition : SanavDeviceDefinition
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
                // A new Guid is parsed from the same literal on every get, so the value stays
                // identical across calls and instances; editing the literal gives the model a
                // different identity.
                return new Guid("{5456A1B9-12ED-4ceb-B980-4CA9C6FEB1A2}");
            }
        }


        /// <summary>
        /// Name and Description return identical text, but only Name carries [Serialize].
        /// </summary>
        [Serialize()]
        public override string Name
        {
            get { return "Sanav GC-101"; }
        }


        public override string Description
        {
            get { return "Sanav GC-101"; }
        }
        #endregion


        protected override IEnumerable<DeviceFieldProperty>
   InstallMessageFields(MessageNamespace deviceNamespace)
        {

            // A fresh list is built on each call, so every caller gets its own set of MessageField
            // objects; the local field is reused only as a temporary between adds.
            var props = new List<DeviceFieldProperty>();
#pragma warning disable 219
            MessageField field;

            field = new MessageField("SOS", "SOS", deviceNamespace, typeof(bool),
                Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Move", "Move", deviceNamespace, typeof(bool),
                Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("GFIN", "Geo fence IN", deviceNamespace,
                typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("GFOUT", "Geo fence OUT", deviceNamespace,
                typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("PARK", "Park mode enabled", deviceNamespace,
                typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));


            // The parking-off flag uses the key "UNPK" and the movement flag above uses "Move",
            // whereas the GX-101 definition uses "UNPARK" and "MOVE"; keys are plain strings, so
            // these spellings are not shared.
            field = new MessageField("UNPK", "Park mode disbabled", deviceNamespace,
                typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));


            field = new MessageField("LowBattery", "Low battery",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));


            // Numeric field in volts, unlike the boolean event flags above, and the only one here
            // passed true.
            field = new MessageField("BatteryVoltage", "",
                deviceNamespace, typeof(double), Unit.VOLT);
            props.Add(new DeviceFieldProperty(field, true));

            return props;
        }
        #region Mapper Entries (only of importance if InstallMessageFields)
        protected override MessageFieldDictionaryEntry?
          InstallDefaultMapperEntryFor(MessageField inField,
          MessageFieldDictionary defaultMapper)
        {
#pragma warning disable 219
            // Starts as null so that any field name not matched below yields no default mapping.
            MessageFieldDictionaryEntry? retVal = null;
            var defaultNamespace = MessageNamespace.GetDefaultNamespace();
            var fieldReader = MessageFieldReader.GetReader();

            // A C# string switch compares exactly and case-sensitively, so only the keys "SOS" and
            // "LowBattery" match; "sos" or "Low Battery" would fall through and return null.
            switch (inField.Name)
            {
                case "SOS":
                    retVal = defaultMapper.NewFieldEntry(inField,
          fieldReader.FindMessageField("SOS", defaultNamespace).Value, false);
                    break;


                case "LowBattery":
                    // The device key "LowBattery" is paired with the default-namespace field
                    // looked up by the spaced name "Low Battery".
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

            // All four recognised commands get the same transport tag "sms"; any other name,
            // including a differently cased one, leaves retVal null.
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
        /// Passes the requested interval through unchanged, e.g. 300 gives 300; no rounding or
        /// clamping is done, so 0 or a negative value comes back as given.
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
        /// Returns a constant false, whatever the instance state.
        /// </summary>
        public override bool SupportsDistanceInterval
        {
            get { return false; }
        }
        #endregion


    }
}
