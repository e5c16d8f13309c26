/*
 * Declares the Sanav GX-101 as a loadable, installable device type on SanavDeviceDefinition.
 * InstallMessageFields returns fifteen boolean event flags only: SOS, movement, geofence, park,
 * six alarm inputs, low battery, power-off and charger. InstallDefaultMapperEntryFor maps only SOS
 * and LowBattery onto default-namespace fields and returns null for the rest. RegisterCommad tags
 * four command names with "sms". Every member builds its answer from literals without shared
 * state, so call order does not matter.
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
    /// Serialize and Loadable are listed in the opposite order to the other two definitions;
    /// attribute order has no effect on which attributes the class carries.
    /// </summary>
    [Serialize()]
    [Loadable(Description = "Sanav GX-101", Installable = true)]
    public class GX101DeviceDefinition : SanavDeviceDefinition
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
                // The same literal is parsed on every get, so all instances share one identity
                // that differs from the GC-101 and GS-818 values.
                return new Guid("{C8E653A4-5CB9-4318-8294-2C84FF50EE35}");
            }
        }


        /// <summary>
        /// Name is serialized; Description returns the same text but carries no [Serialize].
        /// </summary>
        [Serialize()]
        public override string Name
        {
            get { return "Sanav GX-101"; }
        }


        public override string Description
        {
            get { return "Sanav GX-101"; }
        }
        #endregion


        #region fields install
        protected override IEnumerable<DeviceFieldProperty>
                         InstallMessageFields(MessageNamespace deviceNamespace)
        {
            // A fresh list per call; field is overwritten before each add and never read after the
            // list is returned.
            var props = new List<DeviceFieldProperty>();
#pragma warning disable 219
            MessageField field;

            field = new MessageField("SOS", "SOS", deviceNamespace, typeof(bool),
                Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            // Every flag here is a boolean with Unit.BOOLEAN passed false; unlike GC-101 and
            // GS-818 there is no field passed true.
            field = new MessageField("MOVE", "Move", deviceNamespace, typeof(bool),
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

            // The parking-off key is "UNPARK", where GC-101 uses "UNPK"; the label text is shared
            // with GC-101.
            field = new MessageField("UNPARK", "Park mode disbabled", deviceNamespace,
                typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));


            // alarm1 to alarm6 are labelled "Input 1" to "Input 6"; this model has no separate
            // Input1 to Input5 fields.
            field = new MessageField("alarm1", "Input 1", deviceNamespace, typeof(bool),
                Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("alarm2", "Input 2", deviceNamespace, typeof(bool),
                Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("alarm3", "Input 3", deviceNamespace, typeof(bool),
                Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("alarm4", "Input 4", deviceNamespace, typeof(bool),
                Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("alarm5", "Input 5", deviceNamespace, typeof(bool),
                Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("alarm6", "Input 6", deviceNamespace, typeof(bool),
                Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("LowBattery", "Low battery",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            // "DC" is labelled "Power off" and "CH" is labelled "Charger plugged in", matching the
            // GS-818 keys.
            field = new MessageField("DC", "Power off", deviceNamespace, typeof(bool),
                Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("CH", "Charger plugged in",
                deviceNamespace, typeof(bool), Unit.BOOLEAN);
            props.Add(new DeviceFieldProperty(field, false));



            // Returned in insertion order; there are no numeric readings such as battery voltage
            // for this model.
            return props;
        }
        #endregion


        #region Mapper Entries (only of importance if InstallMessageFields)
        protected override MessageFieldDictionaryEntry?
          InstallDefaultMapperEntryFor(MessageField inField,
          MessageFieldDictionary defaultMapper)
        {
#pragma warning disable 219
            // Null unless one of the cases below matches, so only two of the fifteen fields get a
            // default mapping.
            MessageFieldDictionaryEntry? retVal = null;
            var defaultNamespace = MessageNamespace.GetDefaultNamespace();
            var fieldReader = MessageFieldReader.GetReader();

            // Case-sensitive exact match: "SOS" and "LowBattery" must be spelled as in
            // InstallMessageFields above.
            switch (inField.Name)
            {
                case "SOS":
                    retVal = defaultMapper.NewFieldEntry(inField,
          fieldReader.FindMessageField("SOS", defaultNamespace).Value, false);
                    break;


                case "LowBattery":
                    // The device key "LowBattery" is paired with the default-namespace field
                    // looked up as "Low Battery", with a space.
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

            // Four command names are recognised and each is tagged "sms"; an unrecognised name
            // returns null.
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
        /// The requested interval is returned as given, e.g. 120 gives 120, with no limits or
        /// rounding.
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
        /// Returns a constant false, like SupportsConfigPhoneNumberList above.
        /// </summary>
        public override bool SupportsDistanceInterval
        {
            get { return false; }
        }
        #endregion


    }
}
