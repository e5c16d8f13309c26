/*
 * Defines a second device model to the framework as a serializable, installable
 * TelDeviceDefinition with a constant GUID, name and description. InstallMessageFields appends 43
 * field declarations to the list the caller supplies. All fields are created in the caller's
 * namespace and wrapped in DeviceFieldProperty entries. The set matches the FM1200 definition plus
 * PcbTemperature and BatteryCurrent. SupportsOdometer and OdometerDeltaSignals tie odometer
 * handling to the VirtualOdometer field declared in that list.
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
    /// <summary>
    /// Both attributes go on the class: one for serialization, one marking it loadable and
    /// installable, with the same text the Description property returns.
    /// </summary>
    [Serialize()]
    [Loadable(Installable = true, Description = "Jalterex FM1202")]
    public class FM1202DeviceDefinition : WelmeRel.Jalterex.TelDeviceDefinition
    {
        /// <summary>
        /// Builds a new Guid from the same literal on each read; equal values come back every time,
        /// and a bad literal would throw FormatException on each access. It is distinct from the
        /// FM1200 and FM2100 GUIDs.
        /// </summary>
        [Serialize()]
        public override Guid DefaultGuid
        {
            get { return new Guid("{1ECD726B-A11B-4CC3-9EBB-9F51FB280915}"); }
        }

        /// <summary>
        /// Serialized, while Description below is not; both give back identical text.
        /// </summary>
        [Serialize()]
        public override string Name 
        {
            get { return "Jalterex FM1202"; }
        }

        /// <summary>
        /// Constant text equal to Name, without the Serialize attribute.
        /// </summary>
        public override string Description
        {
            get { return "Jalterex FM1202"; }
        }


        /// <summary>
        /// Adds the message fields that the device reports to the list.
        /// </summary>
        protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, System.Collections.Generic.List<DeviceFieldProperty> listFields)
        {	
            // The single mf variable is overwritten for each field, which is harmless because each
            // instance is already stored in its DeviceFieldProperty when the next one is created.
            MessageField mf; 
            //------------------------------
            // Ignition
            //------------------------------
            mf = new MessageField("Ignition", "Ignition", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            // Fields go onto the end of listFields in source order, after any entries the caller
            // already added; nothing here clears the list or rejects repeated names, and the 43
            // names used are all distinct. All of them are placed in deviceNamespace.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Digital input2
            //------------------------------
            mf = new MessageField("DigitalInput2", "Digital input status 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            // The inputs skip DigitalInput1; the boolean list starts with Ignition and resumes at
            // DigitalInput2.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Digital input3
            //------------------------------
            mf = new MessageField("DigitalInput3", "Digital input status 3", deviceNamespace, typeof(bool), Unit.BOOLEAN);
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
            // Analog input1
            //------------------------------
            mf = new MessageField("AnalogInput1", "Analog input 1", deviceNamespace, typeof(double), Unit.VOLT);
            // Typed double in volts, so a reading like 0.75 keeps its fraction.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Virtual Odometer
            //------------------------------
            mf = new MessageField("VirtualOdometer", "Virtual odometer", deviceNamespace, typeof(double), Unit.METER);
            // The only DeviceFieldProperty in this list built with false; all others pass true.
            // The same field name is what OdometerDeltaSignals returns, and its unit is metres.
            listFields.Add(new DeviceFieldProperty(mf, false));

            //------------------------------
            // Speedometer
            //------------------------------
            mf = new MessageField("Speedometer", "Speedometer", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            // The unit is metres per second: a vehicle at 36 km/h reports 10.
            listFields.Add(new DeviceFieldProperty(mf, true));

            // -------------------
            // PCB temperature
            // -------------------
            mf = new MessageField("PcbTemperature", "PCB temperature", deviceNamespace, typeof(double), Unit.DEGREE);
            // Present in this definition but not in FM1200; a double in degrees.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Temperature Sensor (1 Wire)
            //------------------------------
            mf = new MessageField("TemperatureSensor", "Temperature sensor1 (72)", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            // Sensors 2 and 3 repeat the first sensor's pattern, changing only the suffix in name
            // and description.
            mf = new MessageField("TemperatureSensor2", "Temperature sensor2 (73)", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            mf = new MessageField("TemperatureSensor3", "Temperature sensor3 (74)", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            // Each _Valid field pairs by name with a sensor above; these are bool with Unit.NONE
            // and no description, whereas the digital inputs use Unit.BOOLEAN.
            mf = new MessageField("TemperatureSensor_Valid", "", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            mf = new MessageField("TemperatureSensor2_Valid", "", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            mf = new MessageField("TemperatureSensor3_Valid", "", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // IButton
            //------------------------------
            mf = new MessageField("IButton", "IButton in hex format", deviceNamespace, typeof(string), Unit.NONE);
            // Stored as a string of hex text, not as a number, so leading zeros stay intact.
            listFields.Add(new DeviceFieldProperty(mf, true));

            // Same description as IButton, so the field name is the only thing that separates
            // them.
            mf = new MessageField("IButton_Reverse", "IButton in hex format", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            mf = new MessageField("IButton_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Power supply voltage
            //------------------------------
            mf = new MessageField("PowerSupplyVoltage", "Power supply voltage", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Battery voltage
            //------------------------------
            mf = new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(double), Unit.VOLT);
            // Supply and battery voltages are separate double fields in volts.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Battery current
            //------------------------------
            mf = new MessageField("BatteryCurrent", "Battery charge current", deviceNamespace, typeof(double), Unit.NONE);
            // Added only in this definition; declared with Unit.NONE, so the current is a bare
            // number with no unit attached.
            listFields.Add(new DeviceFieldProperty(mf, true));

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
            // Held as double rather than an integer; counts such as 9 are represented exactly.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // GSM Signal Strength
            //------------------------------
            mf = new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5", deviceNamespace, typeof(double), Unit.NONE);
            // The 0 to 5 limit is stated only in the description; this method does not enforce it.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // GSM Cell ID
            //------------------------------
            mf = new MessageField("CellID", "Cell ID", deviceNamespace, typeof(double), Unit.NONE);
            // Cell ID, LAC, MCC, MNC and operator code are codes typed double; any integer up to
            // 2^53 is stored without rounding.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // LAC
            //------------------------------
            mf = new MessageField("LAC", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // MCC Code
            //------------------------------
            mf = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // MNC Code
            //------------------------------
            mf = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Operator Code
            //------------------------------
            mf = new MessageField("OperatorCode", "Current Operator Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Trip
            //------------------------------
            mf = new MessageField("Trip", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            // Trip, Immobilizer, AuthorizedDriving and both geofence entries are bool fields with
            // Unit.BOOLEAN and empty descriptions.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Immobilizer
            //------------------------------
            mf = new MessageField("Immobilizer", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Authorized Driving
            //------------------------------
            mf = new MessageField("AuthorizedDriving", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Geofence Exit
            //------------------------------
            mf = new MessageField("AutoGeofenceExit", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Geofence Enter
            //------------------------------
            mf = new MessageField("AutoGeofenceEnter", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Harsh acceleration bit
            //------------------------------
            mf = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            // Each harsh-driving flag has a companion double named with a Value suffix further
            // down, for example HarshCornering and HarshCorneringValue.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Harsh braking bit
            //------------------------------
            mf = new MessageField("HarshBraking", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Harsh cornering bit
            //------------------------------
            mf = new MessageField("HarshCornering", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Harsh acceleration bit value
            //------------------------------
            mf = new MessageField("HarshAccelerationValue", "", deviceNamespace, typeof(double), Unit.NONE);
            // The three Value fields use Unit.NONE, so their magnitudes carry no unit.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Harsh braking bit value
            //------------------------------
            mf = new MessageField("HarshBrakingValue", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Harsh cornering bit value
            //------------------------------
            mf = new MessageField("HarshCorneringValue", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Priority
            //------------------------------
            mf = new MessageField("Priority", "Data priority", deviceNamespace, typeof(double), Unit.NONE);
            // Added last, so with an empty starting list it lands at index 42.
            listFields.Add(new DeviceFieldProperty(mf, true));
        }


        /// <summary>
        /// Always true; it works together with OdometerDeltaSignals below.
        /// </summary>
        [Serialize()]
        public override bool SupportsOdometer
        {
            get { return true; }
        }

        /// <summary>
        /// Each read allocates a new single-item array, so edits by a caller do not persist. The
        /// name must stay identical to the VirtualOdometer field registered in
        /// InstallMessageFields.
        /// </summary>
        [Serialize()]
        public override string[] OdometerDeltaSignals
        {
            get { return new string[] { "VirtualOdometer" }; }
        }

    }
}
