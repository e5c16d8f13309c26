/*
 * Describes the FM4200 device to the platform as a set of overrides of TelDeviceDefinition: a
 * constant identity Guid, a display name and description, the full list of typed message fields
 * the device can report, and the odometer settings. The class holds no state of its own, so every
 * getter builds its value again on each read and returns the same content each time.
 * InstallMessageFields only appends to the list it is handed, putting every field in the namespace
 * passed in. OdometerDeltaSignals names a field that InstallMessageFields installs, so the two
 * must agree on that string.
 */
using System;
using Privitix;
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using System.Collections.Generic;

namespace WelmeRel.Jalterex
{
    #region FM4200DeviceDefinition

    /// <summary>
    /// Device definition for Jalterex FM4200 device
    /// </summary>
    [Serialize, Loadable(Description = "Jalterex FM4200", Installable = true)]
    public class FM4200DeviceDefinition : TelDeviceDefinition
    {
        /// <summary>
        /// Gets the unique device ID. This value should not be changed between versions.
        /// A C# GUID can be generated from tools menu in visual studio.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            // A new Guid is parsed from this literal on every read, but the text is fixed, so each
            // call yields an equal value and comparisons by value between calls always match.
            get { return new Guid("{9F274974-4C24-48f9-8621-EEE5F3734F88}"); }
        }

        /// <summary>
        /// Name is marked for serialization while Description below is not, even though both
        /// getters return identical text; changing one string does not change the other.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get
            {
                // This matches the Description text given in the Loadable attribute on the class,
                // so a rename has to be made in both places to keep them alike.
                return "Jalterex FM4200";
            }
        }

        /// <summary>
        /// There is no Serialize attribute here, unlike Name and DefaultGuid, so this value is only
        /// read from the getter.
        /// </summary>
        public override string Description
        {
            get
            {
                return "Jalterex FM4200";
            }
        }

        /// <summary>
        /// Builds each field with a name, a human-readable text, the given namespace, a .NET value
        /// type and a Unit, then wraps it in a DeviceFieldProperty with a true or false flag and
        /// appends it. Nothing is removed or checked, so entries already in listFields stay ahead
        /// of these, and deviceNamespace goes unchecked into every field. Counting the loop, the
        /// method appends 102 entries in the order written.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            // One local is reused for every field that is built before being wrapped. It only
            // carries each new MessageField to the Add call that follows.
            MessageField mf = 
            mf = new MessageField("DigitalInput1", "Digital input status 1", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            // The second argument is true here and for almost every field. Only FuelCounter, RFID,
            // VirtualOdometer and OriginalSMS pass false; the effect of the flag is decided inside
            // DeviceFieldProperty.
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("DigitalInput2", "Digital input status 2", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("DigitalInput3", "Digital input status 3", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("DigitalInput4", "Digital input status 4", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            // The four analog inputs are Double values in Unit.VOLT, while the digital inputs
            // above are Boolean with Unit.BOOLEAN; the type given here is the type the field is
            // declared to carry.
            mf = new MessageField("AnalogInput1", "Analog input 1", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("AnalogInput2", "Analog input 2", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("AnalogInput3", "Analog input 3", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("AnalogInput4", "Analog input 4", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mf, true));
            // The text gives a range of 0 to 5, but the field is declared as Double with no unit,
            // so nothing in this definition limits the value to that range.
            mf = new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("CurrentProfile", "Profile number", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("PowerSupplyVoltage", "Power supply voltage", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("BatteryCurrent", "Battery current in Ampare", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("GpsPower", "States: 0 – short circ., connected", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("GpsShortcut", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("PcbTemperature", "PCB temperature", deviceNamespace, typeof(Double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("TemperatureSensor", "Temperature sensor", deviceNamespace, typeof(Double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("TemperatureSensor2", "Temperature sensor2 (73)", deviceNamespace, typeof(Double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("TemperatureSensor3", "Temperature sensor3 (74)", deviceNamespace, typeof(Double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            // The three _Valid fields are Booleans declared with Unit.NONE, whereas the other
            // Boolean fields use Unit.BOOLEAN. Each one pairs by name with one of the three
            // temperature sensor fields above.
            mf = new MessageField("TemperatureSensor_Valid", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("TemperatureSensor2_Valid", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("TemperatureSensor3_Valid", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            // FuelCounter is the first field to pass false as the DeviceFieldProperty flag.
            mf = new MessageField("FuelCounter", "Difference of generated impulses on two signal lines", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, false));
            mf = new MessageField("PDOP", "PDOP", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("SatelliteCount", "Number of satellites used in fix", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Priority", "Data priority", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("LLSFuelLevel", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("LLSFuelTemperature", "", deviceNamespace, typeof(Double), Unit.CELCIUS);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("LLSFuelLeak", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("LLSAinFuelLevel", "", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mf, true));
            // The bound is inclusive, so i runs from 0 through 9, ten passes that add twenty
            // fields. Each pass appends a Double field and then a string field. With i = 3, for
            // example, the concatenation gives "CAN3" and then "CAN3_HEX", so the list holds CAN0,
            // CAN0_HEX, CAN1, CAN1_HEX and so on in that order.
            for (int i = 0; i <= 9; i++)
            {
                // "CAN" + i turns the int into its decimal text, so the names have no zero
                // padding, unlike the two-digit Geozone names further down.
                listFields.Add(new DeviceFieldProperty(new MessageField("CAN" + i, "CAN channel 0", deviceNamespace, typeof(Double), Unit.NONE), true));
                // The _HEX twin of each channel is declared as string rather than Double, so its
                // value is held as text.
                listFields.Add(new DeviceFieldProperty(new MessageField("CAN" + i + "_HEX", "CAN channel 0", deviceNamespace, typeof(string), Unit.NONE), true));
            }
            mf = new MessageField("IButton", "IButton in hex format", deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            // IButton_Reverse shares the description of IButton but is a separate field, appended
            // right after it.
            mf = new MessageField("IButton_Reverse", "IButton in hex format", deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("IButton_Connected", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("RFID", "RFID in hex format", deviceNamespace, typeof(string), Unit.NONE);
            // RFID passes false as the flag, unlike the IButton fields just above it.
            listFields.Add(new DeviceFieldProperty(mf, false));
            // This name must stay exactly "VirtualOdometer", because OdometerDeltaSignals returns
            // the same string; renaming one without the other would leave the odometer delta list
            // naming a field that is not installed. This field also passes false as the flag.
            mf = new MessageField("VirtualOdometer", "Virtual Odometer", deviceNamespace, typeof(Double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(mf, false));
            // OdometerAcc is measured in Unit.METER like VirtualOdometer but passes true as the
            // flag, and OdometerDeltaSignals does not name it.
            mf = new MessageField("OdometerAcc", "Continuous Odometer", deviceNamespace, typeof(Double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Movement", "Movement", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Accelerometer", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            // The twenty geozone flags Geozone01 to Geozone20 are written out one by one with
            // two-digit numbers, so their names sort in numeric order as text.
            mf = new MessageField("Geozone01", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone02", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone03", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone04", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone05", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone06", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone07", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone08", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone09", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone10", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone11", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone12", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone13", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone14", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone15", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone16", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone17", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone18", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone19", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Geozone20", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            // Each harsh event has a Boolean flag here and a matching Double "Value" field further
            // down, plus HarshIndex and HarshIndexValue as Doubles.
            mf = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("HarshBraking", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("HarshCornering", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("HarshIndex", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("HarshIndexValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("HarshAccelerationValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("HarshBrakingValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("HarshCorneringValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            // The tachograph fields carry numeric suffixes that are not contiguous: 111 to 118,
            // then 124, 129, 130 and 131, all declared as Double with no unit.
            mf = new MessageField("Tachograph_111", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Tachograph_112", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Tachograph_113", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Tachograph_114", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Tachograph_115", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Tachograph_116", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Tachograph_117", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Tachograph_118", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Tachograph_124", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Tachograph_129", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Tachograph_130", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Tachograph_131", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            // Unlike the numbered tachograph fields, the two driver IDs are declared as String.
            mf = new MessageField("Tachograph_Driver1_ID", "", deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            mf = new MessageField("Tachograph_Driver2_ID", "", deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, true));
            // OriginalSMS is the last field appended and the fourth and final one to pass false as
            // the flag.
            mf = new MessageField("OriginalSMS", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mf, false));
        }
        #region Odometer Property

        /// <summary>
        /// If true, that device supports odometer and the odometer synchronization. 
        /// </summary>
        [Serialize]
        public override bool SupportsOdometer
        {
            // The getter is fixed to true, so any code that checks this property always takes the
            // odometer path for this device.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Names of the fields that hold the distance driven since the last message (odometer delta).
        /// </summary>
        [Serialize]
        public override string[] OdometerDeltaSignals
        {
            get
            {
                // The getter returns a new one-element array on every read, so a caller that
                // changes the array it receives does not affect later reads. Its only entry has to
                // match the field name installed in InstallMessageFields.
                return new string[] { "VirtualOdometer" };
            }
        }
        #endregion
    }
    #endregion
}
