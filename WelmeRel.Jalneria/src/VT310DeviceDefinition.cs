/*
 * Defines the VT310 tracker model for the directory. A fixed GUID and name identify it,
 * InstallMessageFields appends this model's 17 fields to the caller's list before the base adds
 * its own, and ProtocolVersion selects legacy framing. Password support, with a default of six
 * zeros, comes from VTDeviceDefinition.
 */
using Unit = Privitix.Unit;
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Online.Directory;

namespace WelmeRel.Jalneria
{
    /// <summary>
    /// VT310 definition that adds its own I/O, analog, and alarm fields to those installed by the
    /// base.
    /// </summary>
    [SerializeAttribute()]
    [Loadable(Installable=true, Description="Meitrack VT310")]
    public class VT310DeviceDefinition : VTDeviceDefinition
    {
        [SerializeAttribute()]
        public override System.Guid DefaultGuid
        {
            get
            {
                // The GUID is fixed so that an installed definition keeps its identity. A
                // different value would make the stored VT310 definition look like another device
                // type.
                return new System.Guid("{DB23E918-3AAA-4fb7-8080-E934856299C7}");
            }
        }

        [SerializeAttribute()]
        public override string Name
        {
            get
            {
                // Name and Description return the same text, but only Name carries
                // SerializeAttribute and is stored with the definition.
                return "Meitrack VT310";
            }
        }

        public override string Description
        {
            get
            {
                return "Meitrack VT310";
            }
        }

        /// <summary>
        /// The list passed in is filled in place, so field order follows the order of the Add
        /// calls: five inputs, five outputs, two analog channels, two alarms, then GSM signal,
        /// odometer and ExtraField1, and after them whatever the base installs.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
        {
            // Each input and output is a separate boolean; the field names are what message
            // parsing refers to, so renaming one changes the stored field.
            MessageField mf = new MessageField("Input1", "Status of Input 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Input2", "Status of Input 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Input3", "Status of Input 3", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Input4", "Status of Input 4", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Input5", "Status of Input 5", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(mf, true));

            // The outputs mirror the inputs one for one, Out1 to Out5, each a boolean status.
            mf = new MessageField("Out1", "Status of Out 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Out2", "Status of Out 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Out3", "Status of Out 3", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Out4", "Status of Out 4", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Out5", "Status of Out 5", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(mf, true));

            // Analog inputs are stored as volts.
            mf = new MessageField("AD1", "AD1", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("AD2", "AD2", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(mf, true));

            // Both alarms are plain booleans: true while the power cut or overspeed condition is
            // reported.
            mf = new MessageField("ExternalPowerCut", "Power cut alarm", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            // Alarm fields are registered with false, unlike the status fields.
            listField.Add(new DeviceFieldProperty(mf, false));
            mf = new MessageField("Overspeed", "Overspeed alarm", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(mf, false));
            // GsmSignal has no unit and no description, so it is stored as a bare number.
            mf = new MessageField("GsmSignal", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(mf, true));
            // The accumulated odometer is kept in meters, whatever unit the device reports it in.
            mf = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
            listField.Add(new DeviceFieldProperty(mf, true));
            // ExtraField1 is created inline with an empty description and no unit.
            listField.Add(new DeviceFieldProperty(new MessageField("ExtraField1", "", deviceNamespace, typeof(double), Unit.NONE), true));

            // The base call comes last, so its additional sensors follow the model-specific fields
            // in the list.
            base.InstallMessageFields(deviceNamespace, listField); // To get the additional sensors.
        }

        public override JalneriaProtocolVersion ProtocolVersion
        {
            get
            {
                // Legacy is the same value VT900 returns; VTDeviceDefinition leaves the protocol
                // version to each model.
                return JalneriaProtocolVersion.Legacy;
            }
        } 
    }
}
