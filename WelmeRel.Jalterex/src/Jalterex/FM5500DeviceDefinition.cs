/*
 * Defines the "Jalterex FM5500" device type as a TelDeviceDefinition subclass. It gives the type a
 * fixed identity (GUID, name, description) and a catalogue of message fields that messages from
 * this device can carry. It also declares odometer support, with one delta signal. The class holds
 * no state: every getter returns constants built fresh on each call. InstallMessageFields receives
 * a namespace and a list from its caller and only appends to that list. The one cross-member rule
 * is that the signal name returned by OdometerDeltaSignals must match a field name registered in
 * InstallMessageFields.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Reflection;
using Privitix.Message;
using Privitix.Serialization;

using WelmeRel.Online.Directory;

namespace WelmeRel.Jalterex
{
    /// <summary>
    /// The display text "Jalterex FM5500" appears in three places: this attribute's Description,
    /// the Name getter and the Description getter. Editing one does not update the others, so
    /// change all three together if the label changes.
    /// </summary>
    [Serialize()]
    [Loadable(Installable = true, Description = "Jalterex FM5500")]
    public class FM5500DeviceDefinition : TelDeviceDefinition
    {
        /// <summary>
        /// Builds a new Guid from the same literal on every call, so every caller gets an equal
        /// value even though the instance differs. The value is a fixed identity for this
        /// definition. Editing the literal makes it a different GUID from the one any stored data
        /// may hold.
        /// </summary>
        [Serialize()]
        public override Guid DefaultGuid
        {
            get
            {
                // The braced string form is parsed by the Guid(string) constructor. A malformed
                // literal would throw FormatException on every access of this property rather than
                // at load time.
                return new Guid("{7BC966DB-F417-4C77-A072-6D3A38C53FBB}");
            }
        }

        /// <summary>
        /// Marked for serialization like DefaultGuid. It returns the same literal as Description,
        /// so the two are indistinguishable to callers today.
        /// </summary>
        [Serialize()]
        public override string Name
        {
            get
            {
                return "Jalterex FM5500";
            }
        }

        
        /// <summary>
        /// Unlike DefaultGuid, Name and the odometer members, this override carries no
        /// [Serialize()] attribute. Adding or removing that attribute changes which members the
        /// serializer sees.
        /// </summary>
        public override string Description
        {
            get
            {
                return "Jalterex FM5500";
            }
        }

        /// <summary>
        /// Appends one DeviceFieldProperty per field to listFields, in the order written, and never
        /// clears or reads the list. Entries already in it are kept, and a second call adds the
        /// same names again; no duplicate check is made here. Every entry is bound to
        /// deviceNamespace and pairs a unique name with a description, a CLR value type (bool,
        /// double or string) and a Unit. All but three entries pass true as the DeviceFieldProperty
        /// flag; FuelCounter, RFID and VirtualOdometer pass false. Keep each flag as written when
        /// reordering or copying entries, since its effect lives in DeviceFieldProperty.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            // One variable is reused for every field. Each step assigns a new MessageField before
            // the Add, so each list entry wraps its own instance, and reassigning the variable
            // later does not touch entries already added.
            MessageField messageField;

            // There are four digital inputs, DigitalInput1 to DigitalInput4. Each is typed bool
            // with Unit.BOOLEAN and has an empty description string.
            messageField = new MessageField("DigitalInput1", "",
                    deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));


            messageField = new MessageField("DigitalInput2", "",
                    deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));


            messageField = new MessageField("DigitalInput3", "",
                    deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));


            messageField = new MessageField("DigitalInput4", "",
                    deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // There are four analog inputs typed double in Unit.VOLT. Their descriptions repeat
            // the name in words, "Analog input 1" to "Analog input 4".
            messageField = new MessageField("AnalogInput1", "Analog input 1",
                    deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("AnalogInput2", "Analog input 2",
                    deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("AnalogInput3", "Analog input 3",
                    deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("AnalogInput4", "Analog input 4",
                    deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // Its description gives a range of 0 to 5, but the value type is double and nothing
            // here clamps it. Range checking, if any, happens wherever values are written.
            messageField = new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // A profile number typed double with no unit. Integral values like 1 or 2 are stored
            // as 1.0 and 2.0.
            messageField = new MessageField("CurrentProfile", "Profile number",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // Uses Unit.METER_PER_SECOND, the same unit later used for FMS80_WheelBasedSpeed. A
            // value of 20 therefore stands for 20 m/s, about 72 km/h.
            messageField = new MessageField("Speedometer", "",
                    deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // There are two digital outputs. They follow the same bool and Unit.BOOLEAN pattern as
            // the inputs.
            messageField = new MessageField("DigitalOutput1", "",
                    deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));


            messageField = new MessageField("DigitalOutput2", "",
                    deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // Supply and battery voltages are both typed double in Unit.VOLT, like the analog
            // inputs.
            messageField = new MessageField("PowerSupplyVoltage", "Power supply voltage",
                    deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("BatteryVoltage", "Battery voltage",
                    deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // The unit passed here is Unit.NONE, whatever the description text says. Consumers
            // reading the Unit get no scale from it.
            messageField = new MessageField("BatteryCurrent", "Battery current in Ampare",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // Typed double with Unit.NONE and an empty description. Its encoding is not defined in
            // this method.
            messageField = new MessageField("GNSSstatus", "",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // PcbTemperature and the three sensor readings below use Unit.DEGREE. The two fuel
            // temperatures further down use Unit.CELCIUS.
            messageField = new MessageField("PcbTemperature", "PCB temperature",
                    deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(messageField, true));



            messageField = new MessageField("TemperatureSensor", "Temperature sensor",
                    deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // The numbers in parentheses in these descriptions are part of the description text
            // only. They do not affect the field name or the unit.
            messageField = new MessageField("TemperatureSensor2", "Temperature sensor2 (73)",
                    deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("TemperatureSensor3", "Temperature sensor3 (74)",
                    deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // There are three bool flags, one named after each temperature field:
            // TemperatureSensor, TemperatureSensor2 and TemperatureSensor3. Each is paired with
            // Unit.NONE rather than Unit.BOOLEAN.
            messageField = new MessageField("TemperatureSensor_Valid", "",
                   deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("TemperatureSensor2_Valid", "",
                   deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("TemperatureSensor3_Valid", "",
                   deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // This is the first of the three entries registered with false as the
            // DeviceFieldProperty flag. Its description defines it as a difference of impulse
            // counts, typed double with no unit.
            messageField = new MessageField("FuelCounter", "Difference of generated impulses on two signal lines",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, false));

            // There are two fuel channels, each registered as a level/temperature pair: the level
            // uses Unit.NONE and the temperature uses Unit.CELCIUS.
            messageField = new MessageField("FuelLevelMeter1", "Fuel level meter 1",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("FuelTemperature1", "Fuel temperature 1",
                    deviceNamespace, typeof(double), Unit.CELCIUS);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("FuelLevelMeter2", "Fuel level meter 2",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("FuelTemperature2", "Fuel temperature 2",
                    deviceNamespace, typeof(double), Unit.CELCIUS);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // PDOP, HDOP and SatelliteCount are plain doubles with Unit.NONE. A count such as 8
            // satellites is held as 8.0.
            messageField = new MessageField("PDOP", "",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("HDOP", "",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("SatelliteCount", "Number of satellites used in fix",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // There are ten generic CAN channels, CAN0 to CAN9. All are typed double with
            // Unit.NONE, so any scaling is left to whoever reads them.
            messageField = new MessageField("CAN0", "CAN channel 0",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("CAN1", "CAN channel 1",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("CAN2", "CAN channel 2",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("CAN3", "CAN channel 3",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("CAN4", "CAN channel 4",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("CAN5", "CAN channel 5",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("CAN6", "CAN channel 6",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("CAN7", "CAN channel 7",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("CAN8", "CAN channel 8",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("CAN9", "CAN channel 9",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // Fields prefixed FMS followed by a number keep that number in the name.
            // FMS86_TotalFuelUsed and FMS138_TotalFuelUsed are therefore distinct fields despite
            // the shared suffix.
            messageField = new MessageField("FMS80_WheelBasedSpeed", "wheel based speed",
                    deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // This is the only FMS entry typed bool. It is paired with Unit.BOOLEAN.
            messageField = new MessageField("FMS81_CruiseControlActive", "cruise control active",
                    deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("FMS84_AcceleratorPedalPosition", "Accelerator Pedal Position",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("FMS85_EngineLoad", "Engine Percent Load At Current Speed X",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // FMS86_TotalFuelUsed carries Unit.LITER, while FMS138_TotalFuelUsed further down uses
            // Unit.NONE. The two differ in unit as well as in name.
            messageField = new MessageField("FMS86_TotalFuelUsed", "Engine total fuel used",
                    deviceNamespace, typeof(double), Unit.LITER);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("FMS87_FuelLevel", "%",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("FMS88_EngineRPM", "",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("FMS104_TotalEngineHours", "",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // Uses Unit.METER, the same unit as VirtualOdometer. Both hold distances in metres.
            messageField = new MessageField("FMS112_TotalDistance", "",
                    deviceNamespace, typeof(double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("FMS135_FuelRate", "",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("FMS136_FuelEconomy", "",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("FMS138_TotalFuelUsed", "",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // There are two string fields for the same reader; their descriptions are identical.
            // C# treats typeof(String) and typeof(string) as the same type, so these fields and
            // the tachograph driver IDs share one value type.
            messageField = new MessageField("IButton", "IButton in hex format",
                    deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("IButton_Reverse", "IButton in hex format",
                    deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // A bool with Unit.BOOLEAN. Its name is derived from the IButton field.
            messageField = new MessageField("IButton_Connected", "",
                    deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // This is the second entry registered with false as the DeviceFieldProperty flag. It
            // is a string like the IButton fields.
            messageField = new MessageField("RFID", "RFID in hex format",
                    deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, false));
            
            // Immobilizer and AuthorizedDriving are both bool with Unit.BOOLEAN and empty
            // descriptions.
            messageField = new MessageField("Immobilizer", "",
                    deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("AuthorizedDriving", "",
                    deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // This is the third entry with the false flag, and the only field named in
            // OdometerDeltaSignals. Renaming it here without changing that array would leave the
            // odometer signal pointing at a name no entry has.
            messageField = new MessageField("VirtualOdometer", "Virtual Odometer",
                    deviceNamespace, typeof(double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(messageField, false));

            // The cell identifiers (CellID, LAC, MCC, MNC and OperatorCode) are all typed double
            // with Unit.NONE rather than integer or string types.
            messageField = new MessageField("CellID", "Cell ID",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("LAC", "",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("MCC", "Mobile Country Code",
                    deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("MNC", "Mobile Network Code",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("OperatorCode", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // Movement and Trip are bool with Unit.BOOLEAN.
            messageField = new MessageField("Movement", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Trip", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // Unlike the harsh-driving flags, this field is a double rather than a bool.
            messageField = new MessageField("Accelerometer", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // There are twenty geozone flags, Geozone01 to Geozone20. Their numbers are
            // zero-padded to two digits, so a new zone would follow as Geozone21 under the same
            // pattern.
            messageField = new MessageField("Geozone01", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone02", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone03", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone04", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone05", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone06", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone07", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone08", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone09", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone10", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone11", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone12", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone13", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone14", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone15", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone16", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone17", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone18", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone19", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Geozone20", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // There are three harsh-driving bool flags. Each is paired with a double field of the
            // same name plus "Value" registered a few entries later.
            messageField = new MessageField("HarshAcceleration", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("HarshBraking", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("HarshCornering", "",
                   deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // HarshIndex and HarshIndexValue are both doubles with Unit.NONE and empty
            // descriptions.
            messageField = new MessageField("HarshIndex", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("HarshIndexValue", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("HarshAccelerationValue", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("HarshBrakingValue", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("HarshCorneringValue", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // There are twelve numeric tachograph fields. The numbers in their names are not
            // contiguous: 111 to 118, then 124, 129, 130 and 131. A missing suffix means no field
            // of that name is registered.
            messageField = new MessageField("Tachograph_111", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Tachograph_112", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Tachograph_113", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Tachograph_114", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Tachograph_115", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Tachograph_116", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Tachograph_117", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Tachograph_118", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Tachograph_124", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Tachograph_129", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Tachograph_130", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Tachograph_131", "",
                   deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            // There are two string fields for tachograph driver identifiers. They are the last
            // entries, so they end the list.
            messageField = new MessageField("Tachograph_Driver1_ID", "",
                   deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Tachograph_Driver2_ID", "",
                   deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(messageField, true));

        }

      /// <summary>
      /// Always returns true. This definition therefore reports odometer support regardless of the
      /// messages received.
      /// </summary>
      [Serialize()]
      public override bool SupportsOdometer
      {
         get
         {
            return true;
         }

      }

      /// <summary>
      /// Returns a new one-element array on every call. Callers that modify it do not affect later
      /// calls.
      /// </summary>
      [Serialize()]
      public override string[] OdometerDeltaSignals
      {
         get
         {
            // The string must equal the MessageField name registered in InstallMessageFields.
            // Matching is by exact spelling, so "VirtualOdometer" must keep the same casing in
            // both places.
            return new string[] { "VirtualOdometer" };
         }
      }
    }
}
