/*
 * Describes one device model to the framework as a serializable, installable subclass of
 * TelDeviceDefinition. It supplies a fixed identity (GUID, name and description), declares the 41
 * message fields the device reports, and reports odometer support. InstallMessageFields does the
 * only real work. It builds each MessageField in the namespace the caller passes, wraps it in a
 * DeviceFieldProperty and appends it to the caller's list. The odometer members point back at the
 * VirtualOdometer field declared there, and no member holds state.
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
    /// Marked for serialization and as a loadable, installable component; the Description text
    /// given in the attribute matches what the Description property returns.
    /// </summary>
    [Serialize()]
    [Loadable(Installable=true, Description="Jalterex FM1200")]
    public class FM1200DeviceDefinition : WelmeRel.Jalterex.TelDeviceDefinition
    {
        /// <summary>
        /// A new Guid is parsed from the same braced literal on every read, so all reads compare
        /// equal; a malformed literal would make every read throw FormatException. The value
        /// differs from the GUIDs of the FM1202 and FM2100 definitions.
        /// </summary>
        [Serialize()]
        public override Guid DefaultGuid
        {
			get { return		new Guid ("{F3A767A3-0E00-45CF-802B-AEAC108735CF}"); }
        }

        /// <summary>
        /// Name carries the Serialize attribute while Description below does not; both return the
        /// same fixed text.
        /// </summary>
        [Serialize()]
        public override string Name 
        {
            get { return "Jalterex FM1200"; }
        }


        /// <summary>
        /// Returns the same constant as Name and, unlike Name, has no Serialize attribute.
        /// </summary>
        public override string Description
        {
            get { return "Jalterex FM1200"; }
        }


        /// <summary>
        /// Adds the message fields that the device reports to the list.
        /// </summary>
        protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, System.Collections.Generic.List<DeviceFieldProperty> listFields)
        {	
            // One variable is reused for every field: each MessageField is handed to its
            // DeviceFieldProperty before mf is reassigned, so earlier entries keep their own field
            // object.
            MessageField mf; 
            //------------------------------
            // Ignition
            //------------------------------
            mf = new MessageField("Ignition", "Ignition", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            // Entries are appended after anything already in listFields, in the order written
            // here; the list is not cleared and nothing checks for duplicate names, though the 41
            // names added below are all distinct. Every field shares the deviceNamespace the
            // caller passes.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Digital input2
            //------------------------------
            mf = new MessageField("DigitalInput2", "Digital input status 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            // This list has no DigitalInput1 entry; the boolean inputs begin with Ignition above
            // and continue at DigitalInput2.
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
            // The analog input is a double in volts, so a fractional reading such as 12.4 keeps
            // its decimals.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Virtual Odometer
            //------------------------------
            mf = new MessageField("VirtualOdometer", "Virtual odometer", deviceNamespace, typeof(double), Unit.METER);
            // VirtualOdometer is the only entry here built with false as the second
            // DeviceFieldProperty argument; every other field passes true. It is also the field
            // named by OdometerDeltaSignals, in metres.
            listFields.Add(new DeviceFieldProperty(mf, false));

            //------------------------------
            // Speedometer
            //------------------------------
            mf = new MessageField("Speedometer", "Speedometer", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            // Speed is declared in metres per second, not km/h: 90 km/h corresponds to a value of
            // 25.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // Temperature Sensor (1 Wire)
            //------------------------------
            mf = new MessageField("TemperatureSensor", "Temperature sensor1 (72)", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            // The three sensor fields differ only by the numeric suffix in name and description;
            // each gets a matching _Valid flag just after them.
            mf = new MessageField("TemperatureSensor2", "Temperature sensor2 (73)", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            mf = new MessageField("TemperatureSensor3", "Temperature sensor3 (74)", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mf, true));

            // Validity flags pair with TemperatureSensor, TemperatureSensor2 and
            // TemperatureSensor3 by name; they are typed bool but registered with Unit.NONE and an
            // empty description, unlike the BOOLEAN unit the digital inputs use.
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
            // IButton values are strings holding hex text rather than numbers, so leading zeros
            // are kept.
            listFields.Add(new DeviceFieldProperty(mf, true));

            // IButton_Reverse has the same description text as IButton, so only the field name
            // tells the two apart.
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
            // The satellite count is typed double, not an integer type; whole numbers such as 7
            // are held exactly.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // GSM Signal Strength
            //------------------------------
            mf = new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5", deviceNamespace, typeof(double), Unit.NONE);
            // The 0 to 5 range appears only in the description text; nothing in this method limits
            // the value.
            listFields.Add(new DeviceFieldProperty(mf, true));

            //------------------------------
            // GSM Cell ID
            //------------------------------
            mf = new MessageField("CellID", "Cell ID", deviceNamespace, typeof(double), Unit.NONE);
            // Cell ID, LAC, MCC, MNC and the operator code are numeric codes held as double;
            // integers up to 2^53 fit in a double without loss.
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
            // Trip through AutoGeofenceEnter are bool fields with Unit.BOOLEAN and an empty
            // description.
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
            // The harsh-driving entries come in pairs: a bool flag here and a double of the same
            // name with a Value suffix below, for example HarshBraking and HarshBrakingValue.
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
            // The Value fields carry Unit.NONE, so no physical unit is attached to the magnitude.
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
            // Priority is added last, so it sits at index 40 when listFields starts empty.
            listFields.Add(new DeviceFieldProperty(mf, true));
        }

        /// <summary>
        /// Returns true on every read; paired with OdometerDeltaSignals below.
        /// </summary>
        [Serialize()]
        public override bool SupportsOdometer
        {
            get { return true; }
        }

        /// <summary>
        /// A fresh one-element array is returned on each read, so a caller that changes it does not
        /// affect later reads. Its single name matches the VirtualOdometer field added in
        /// InstallMessageFields; renaming one without the other puts them out of step.
        /// </summary>
        [Serialize()]
        public override string[] OdometerDeltaSignals
        {
            get { return new string[] { "VirtualOdometer" }; }
        }

    }
}
