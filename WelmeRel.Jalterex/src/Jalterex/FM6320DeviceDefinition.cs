/*
 * Defines a loadable, serializable device definition for the Jalterex FM6320 by overriding members
 * of TelDeviceDefinition. The identity members return constants: a fixed GUID and one display
 * string that serves as both name and description. Most of the work is in InstallMessageFields,
 * which appends a fixed, ordered set of typed, unit-tagged message fields, created in the
 * namespace the caller passes in, to a list the caller also supplies. The odometer overrides link
 * back to that set: they report odometer support and name VirtualOdometer, one of the installed
 * fields, as the delta signal. The class holds no state, so every getter builds its result anew on
 * each call.
 */
namespace WelmeRel.Jalterex
{
    using System;
    using System.Collections.Generic;

    using NLog;
    using Privitix.Message;
    using Unit = Privitix.Unit;

    using MessageField = Privitix.Message.MessageField;

    using WelmeRel.Online.Directory;

    using Privitix.Reflection;
    using Privitix.Serialization;
    using Privitix.Threading;

    /// <summary>
    /// Marks the definition for serialization and as loadable and installable. The Loadable
    /// description text is the same string that Name and Description return, so all three must be
    /// edited together to stay in step.
    /// </summary>
    [Serialize]
    [Loadable(Description = "Jalterex FM6320", Installable = true)]
    public class FM6320DeviceDefinition : TelDeviceDefinition
    {
		//--------------------------------------------------------------------------------
        // Serializable props

        [Serialize]
        public override Guid DefaultGuid
        {
            // Parses the same GUID literal on every call, so every caller gets an equal value.
            // Changing the literal gives the definition a different identifier.
            get
            {
                // Guid is a value type, so each caller receives its own copy of the parsed value,
                // and nothing a caller does can change what later calls return.
                return new Guid("{1AE3D9D4-0C3D-412F-A2AD-607E9EADE5FC}");
            }
        }

        /// <summary>
        /// Unlike Description, this property carries the Serialize attribute, so only the name is
        /// marked for serialization even though both return the same text.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get
            {
                return "Jalterex FM6320";
            }
        }

        /// <summary>
        /// Returns the same literal as Name and carries no Serialize attribute; any change here
        /// should be matched in Name and in the Loadable description.
        /// </summary>
        public override string Description
        {
            get
            {
                return "Jalterex FM6320";
            }
        }

        /// <summary>
        /// Appends one DeviceFieldProperty per field to listFields, in the order written, and
        /// neither clears the list nor checks it for existing names first. A second call with the
        /// same list therefore adds every field again. In total the method adds 113 entries: 110
        /// are built with true and 3 with false (FuelCounter, RFID and VirtualOdometer). The
        /// MessageField arguments are, in order: field name, description text (often empty), the
        /// caller's namespace, the CLR value type (bool, double or string), and a unit.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            // The single local variable is reassigned before each Add, and each assignment creates
            // a new MessageField, so every DeviceFieldProperty wraps its own field object.
            // Reordering a pair of lines can therefore only change list order, never share one
            // field between entries.
            MessageField field = new MessageField("DigitalInput1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("DigitalInput2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("DigitalInput3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("DigitalInput4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            // The two analog inputs are doubles tagged in volts. The digital inputs above are
            // bools tagged BOOLEAN and have empty descriptions.
            field = new MessageField("AnalogInput1", "Analog input 1", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("AnalogInput2", "Analog input 2", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(field, true));
            // Stored as a double with no unit. The 0-to-5 range appears only in the description
            // text, and nothing in this method enforces it.
            field = new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // The profile number is typed as a double rather than an integer, like most of the
            // counters and identifiers in this list.
            field = new MessageField("CurrentProfile", "Profile number", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // The speedometer value is tagged in metres per second, the same unit used later for
            // FMS80_WheelBasedSpeed.
            field = new MessageField("Speedometer", "", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(field, true));
            // These four output flags mirror the four digital inputs in type, unit and naming
            // pattern, numbered 1 to 4.
            field = new MessageField("DigitalOutput1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("DigitalOutput2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("DigitalOutput3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("DigitalOutput4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            // Supply and battery voltages are doubles tagged in volts, the same as the analog
            // inputs.
            field = new MessageField("PowerSupplyVoltage", "Power supply voltage", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("BatteryCurrent", "Battery current in Ampare", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("GNSSstatus", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // The PCB temperature and the four temperature sensor fields use Unit.DEGREE, while
            // the fuel temperature fields further down use Unit.CELCIUS.
            field = new MessageField("PcbTemperature", "PCB temperature", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("TemperatureSensor", "Temperature sensor", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("TemperatureSensor2", "Temperature sensor2 (73)", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("TemperatureSensor3", "Temperature sensor3 (74)", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("TemperatureSensor4", "Temperature sensor3 (75)", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // One bool validity flag for each of the four temperature sensors. Each flag is named
            // by adding the suffix _Valid to the sensor field's name, so renaming a sensor breaks
            // that pairing unless its flag is renamed too.
            field = new MessageField("TemperatureSensor_Valid", "", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("TemperatureSensor2_Valid", "", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("TemperatureSensor3_Valid", "", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("TemperatureSensor4_Valid", "", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // FuelCounter is the first of the three fields passed false as the second
            // DeviceFieldProperty argument; every other field in this method is passed true.
            field = new MessageField("FuelCounter", "Difference of generated impulses on two signal lines", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, false));
            // Each fuel level meter is followed by its matching fuel temperature, numbered 1 and
            // 2. The level is unitless and the temperature is in Celsius.
            field = new MessageField("FuelLevelMeter1", "Fuel level meter 1", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("FuelTemperature1", "Fuel temperature 1", deviceNamespace, typeof(double), Unit.CELCIUS);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("FuelLevelMeter2", "Fuel level meter 2", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("FuelTemperature2", "Fuel temperature 2", deviceNamespace, typeof(double), Unit.CELCIUS);
            listFields.Add(new DeviceFieldProperty(field, true));
            // PDOP, HDOP and the satellite count are unitless doubles. The satellite count is a
            // whole number stored as a double.
            field = new MessageField("PDOP", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("SatelliteCount", "Number of satellites used in fix", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // Ten generic CAN channel fields, CAN0 to CAN9, all unitless doubles. The numbering
            // starts at zero here, while the inputs, outputs and geozones elsewhere start at one.
            field = new MessageField("CAN0", "CAN channel 0", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CAN1", "CAN channel 1", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CAN2", "CAN channel 2", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CAN3", "CAN channel 3", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CAN4", "CAN channel 4", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CAN5", "CAN channel 5", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CAN6", "CAN channel 6", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CAN7", "CAN channel 7", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CAN8", "CAN channel 8", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CAN9", "CAN channel 9", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // The FMS-prefixed fields each put a number in their name; each field name has to be
            // reproduced exactly wherever the value is looked up. Wheel-based speed is in metres
            // per second, and cruise control is a bool flag.
            field = new MessageField("FMS80_WheelBasedSpeed", "wheel based speed", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("FMS81_CruiseControlActive", "cruise control active", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("FMS84_AcceleratorPedalPosition", "Accelerator Pedal Position", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("FMS85_EngineLoad", "Engine Percent Load At Current Speed X", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // Two fields are named for total fuel used: this one is tagged in litres, while
            // FMS138_TotalFuelUsed further down has no unit.
            field = new MessageField("FMS86_TotalFuelUsed", "Engine total fuel used", deviceNamespace, typeof(double), Unit.LITER);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("FMS87_FuelLevel", "%", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("FMS88_EngineRPM", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("FMS104_TotalEngineHours", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // The total distance is tagged in metres, the same unit as VirtualOdometer.
            field = new MessageField("FMS112_TotalDistance", "", deviceNamespace, typeof(double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("FMS135_FuelRate", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("FMS136_FuelEconomy", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("FMS138_TotalFuelUsed", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // The three identifier fields IButton, IButton_Reverse and RFID are typed as strings,
            // with descriptions that call for hex text, rather than as numbers. IButton_Connected
            // is a separate bool flag.
            field = new MessageField("IButton", "IButton in hex format", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("IButton_Reverse", "IButton in hex format", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("IButton_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            // RFID is the second of the three fields passed false.
            field = new MessageField("RFID", "RFID in hex format", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, false));
            // Immobilizer and AuthorizedDriving are plain bool flags tagged BOOLEAN.
            field = new MessageField("Immobilizer", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("AuthorizedDriving", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            // VirtualOdometer is the third field passed false and is tagged in metres. Its name is
            // the exact string that OdometerDeltaSignals returns, so renaming it here without
            // changing that array breaks the link between the two.
            field = new MessageField("VirtualOdometer", "Virtual Odometer", deviceNamespace, typeof(double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(field, false));
            // The cell and network identifiers (cell ID, LAC, MCC, MNC, operator code) are all
            // unitless doubles rather than strings.
            field = new MessageField("CellID", "Cell ID", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("LAC", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("OperatorCode", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // Movement and Trip are bool state flags. Accelerometer, which follows them, is a
            // unitless double.
            field = new MessageField("Movement", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Trip", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Accelerometer", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // Twenty geozone flags, Geozone01 to Geozone20. The names use two-digit, zero-padded
            // numbers, so a new zone must follow the same pattern, as in Geozone21.
            field = new MessageField("Geozone01", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone02", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone03", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone04", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone05", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone06", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone07", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone08", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone09", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone10", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone11", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone12", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone13", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone14", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone15", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone16", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone17", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone18", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone19", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Geozone20", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            // Each of the three harsh-driving events has a bool flag and a matching double that
            // has the same name with the suffix Value. HarshIndex and HarshIndexValue, by
            // contrast, are both doubles.
            field = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("HarshBraking", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("HarshCornering", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("HarshIndex", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("HarshIndexValue", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("HarshAccelerationValue", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("HarshBrakingValue", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("HarshCorneringValue", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // The tachograph fields carry numeric suffixes that are not consecutive (111 to 118,
            // then 124, 129, 130 and 131). All of them are unitless doubles with empty
            // descriptions.
            field = new MessageField("Tachograph_111", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Tachograph_112", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Tachograph_113", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Tachograph_114", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Tachograph_115", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Tachograph_116", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Tachograph_117", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Tachograph_118", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Tachograph_124", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Tachograph_129", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Tachograph_130", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Tachograph_131", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            // The two tachograph driver IDs are strings and are the last entries added, so they
            // sit at the end of the list.
            field = new MessageField("Tachograph_Driver1_ID", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Tachograph_Driver2_ID", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
        }

        /// <summary>
        /// This getter always returns true, so the odometer is reported as supported for every
        /// instance of this definition.
        /// </summary>
        [Serialize]
        public override bool SupportsOdometer
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Names the fields treated as odometer delta signals. The single entry matches the
        /// VirtualOdometer field installed above, which is tagged in metres.
        /// </summary>
        [Serialize]
        public override string[] OdometerDeltaSignals
        {
            get
            {
                // Builds a new one-element array on every call, so a caller that changes the
                // returned array does not affect what later calls return.
                return new string[]
                {
                    "VirtualOdometer",
                };
            }
        }
    }
}
