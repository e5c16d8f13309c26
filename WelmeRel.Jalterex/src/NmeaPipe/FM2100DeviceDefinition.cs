/*
 * Defines a third device model as a serializable, installable TelDeviceDefinition with a constant
 * identity. It declares a smaller field set of 14 entries: I/O states, supply and GPS power, PCB
 * temperature, odometer, movement and fix quality. InstallMessageFields appends each one to the
 * caller's list inside the caller's namespace. The odometer properties refer back to the
 * VirtualOdometer field in that list.
 */
using System;
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Reflection;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Unit = Privitix.Unit;

namespace WelmeRel.NmeaPipe
{
    [Serialize()]
    [Loadable(Installable = true, Description = "Jalterex FM2100")]
	
    public class FM2100DeviceDefinition : WelmeRel.Jalterex.TelDeviceDefinition
    {
        /// <summary>
        /// A new Guid is parsed from the literal on every read and always compares equal; it
        /// differs from the FM1200 and FM1202 GUIDs.
        /// </summary>
        [Serialize()]
        public override Guid DefaultGuid
        {
            get { return new Guid("{430BAF49-CD84-4c06-B24E-D2DE257073F8}"); }
        }

        /// <summary>
        /// Serialized, unlike Description; both return the same constant.
        /// </summary>
        [Serialize()]
        public override string Name 
        {
            get { return "Jalterex FM2100"; }
        }

        public override string Description
        {
			get { return "Jalterex FM2100"; }
        }
		
		
		
        /// <summary>
        /// Adds the message fields that the device reports to the list.
        /// </summary>
        protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, System.Collections.Generic.List<DeviceFieldProperty> listFields)
        {
            MessageField mf;

            //------------------------------
            // Digital input1
            //------------------------------
            mf = new MessageField("DigitalInput1", "Digital input status 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Digital input2
            //------------------------------
            mf = new MessageField("DigitalInput2", "Digital input status 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Digital output1
            //------------------------------
            mf = new MessageField("DigitalOutput1", "Digital output status 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Digital output2
            //------------------------------
            mf = new MessageField("DigitalOutput2", "Digital output status 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Power supply voltage
            //------------------------------
            mf = new MessageField("PowerSupplyVoltage", "Power supply voltage", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // GPS power
            //------------------------------
            mf = new MessageField("GpsPower", "States: 0 – short circ., 1 – connected", deviceNamespace, typeof(double), Unit.NONE);
            // Typed double with Unit.NONE; the two states 0 and 1 are given only in the
            // description text.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // GPS shortcut
            //------------------------------
            mf = new MessageField("GpsShortcut", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            // A separate bool flag beside the numeric GpsPower state.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // PCB temperature
            //------------------------------
            mf = new MessageField("PcbTemperature", "PCB temperature", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Virtual Odometer
            //------------------------------
            mf = new MessageField("VirtualOdometer", "Virtual odometer", deviceNamespace, typeof(double), Unit.METER);
            // The sole entry passing false to DeviceFieldProperty; it is also the name
            // OdometerDeltaSignals returns, and its unit is metres.
            listFields.Add(new DeviceFieldProperty(mf, false));

            //------------------------------
            // Movement
            //------------------------------
            mf = new MessageField("Movement", "Movement", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // PDOP
            //------------------------------
            mf = new MessageField("PDOP", "PDOP", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // HDOP
            //------------------------------
            mf = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Satellite Count
            //------------------------------
            mf = new MessageField("SatelliteCount", "Number of satellites used in fix", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Priority
            //------------------------------
            mf = new MessageField("Priority", "Data priority", deviceNamespace, typeof(double), Unit.NONE);
            // The last of the 14 entries, at index 13 when the list starts empty.
            listFields.Add(new DeviceFieldProperty(mf, true));
        }


        [Serialize()]
        public override bool SupportsOdometer
        {
            get { return true; }
        }

        /// <summary>
        /// Returns a new one-element array per read; its name must match the VirtualOdometer field
        /// above.
        /// </summary>
        [Serialize()]
        public override string[] OdometerDeltaSignals
        {
            get { return new string[] { "VirtualOdometer" }; }
        }
    }
}
