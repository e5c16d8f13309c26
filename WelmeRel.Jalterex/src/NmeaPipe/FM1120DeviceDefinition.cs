/*
 * Describes a second tracker model to the platform, following the same pattern as the FM1100
 * definition. It gives a fixed GUID, name and description, and installs that model's message
 * fields into the namespace and list passed in by the caller. Each field is wrapped in a
 * DeviceFieldProperty and appended in statement order. The odometer properties refer back to
 * installed fields by name string only. Only SupportsOdometer and OdometerDeltaSignals are
 * overridden here; the accumulated-signal property keeps whatever TelDeviceDefinition supplies. No
 * instance state is kept, and each getter returns a newly built value.
 */
using System;
using System.Collections.Generic;

using Privitix.Message;
using Privitix.Serialization;
using Privitix.Reflection;

using WelmeRel.Online.Directory;
using Unit = Privitix.Unit;

using WelmeRel.Jalterex;

namespace WelmeRel.NmeaPipe
{
    /// <summary>
    /// Device definition for the Jalterex FM1120 tracker. Compared with the FM1100, it reports
    /// ignition in place of the first digital input, three temperature sensors, PCB and battery
    /// readings, GPS power state and RS232 tracks. It has no CAN300 or A53 fields.
    /// </summary>
    [Serialize]
    [Loadable(Description="Jalterex FM1120", Installable=true)]

    public class FM1120DeviceDefinition : TelDeviceDefinition
    {
        /// <summary>
        /// Parses the literal into a new Guid on every call. It differs from the FM1100 literal,
        /// which keeps the two model definitions distinct wherever they are compared by GUID.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get
            {
                return new Guid("{F25D2330-2E02-4EE3-942D-F73C95094365}");
            }
        }

        /// <summary>
        /// Name and Description return the same constant text. Only Name carries [Serialize].
        /// </summary>
        [Serialize]
        public override string Name
        {
            get
            {
                return "Jalterex FM1120";
            }
        }
		
		public override string Description
        {
            get
            {
                return "Jalterex FM1120";
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it and without checking whether a name is
        /// already present. Entries land in statement order, each created in the shared
        /// deviceNamespace. A second call on the same list would add every field again. The field
        /// set overlaps heavily with the FM1100 one, so a name changed in one file is not changed
        /// in the other.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
		{
            // The local is reassigned for each field only after the previous value has been
            // wrapped and added, so every list entry holds a distinct MessageField.
            MessageField field;


            // Takes the slot where the FM1100 definition declares DigitalInput1, so no field named
            // DigitalInput1 exists for this model.
            field = new MessageField("Ignition", "Ignition", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("DigitalInput2", "Digital input status 2", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("DigitalInput3", "Digital input status 3", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("DigitalOutput1", "Digital output status 1", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("DigitalOutput2", "Digital output status 2", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));


            // As in the FM1100 definition, every numeric field here is typed Double, including
            // counts, codes and state values such as GpsPower. Every other field is Boolean or
            // String.
            field = new MessageField("AnalogInput1", "Analog input 1", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(field));

            // The only field given false as a second DeviceFieldProperty argument. Its name must
            // stay identical to the string OdometerDeltaSignals returns.
            field = new MessageField("VirtualOdometer", "Virtual odometer", deviceNamespace, typeof(Double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Speedometer", "Speedometer", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(field));

            // PcbTemperature and the three TemperatureSensor fields all use Unit.DEGREE. Each
            // TemperatureSensor field has a matching "_Valid" Boolean further down, all declared
            // with Unit.NONE.
            field = new MessageField("PcbTemperature", "PCB temperature", deviceNamespace, typeof(Double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("TemperatureSensor", "Temperature sensor1 (72)", deviceNamespace, typeof(Double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("TemperatureSensor2", "Temperature sensor2 (73)", deviceNamespace, typeof(Double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("TemperatureSensor3", "Temperature sensor3 (74)", deviceNamespace, typeof(Double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("TemperatureSensor_Valid", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("TemperatureSensor2_Valid", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("TemperatureSensor3_Valid", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            // IButton and IButton_Reverse share the same description text, so only their names
            // separate them.
            field = new MessageField("IButton", "IButton in hex format", deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("IButton_Reverse", "IButton in hex format", deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("IButton_Connected", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("PowerSupplyVoltage", "Power supply voltage", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(field));

            // Sits alongside PowerSupplyVoltage, and both are in volts. This field has no
            // counterpart in the FM1100 definition.
            field = new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("Movement", "Movement", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("PDOP", "PDOP", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("SatelliteCount", "Number of satellites used in fix", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            // Declared as a Double even though its description lists two discrete states. A
            // separate Boolean, GpsShortcut, follows it.
            field = new MessageField("GpsPower", "States: 0 – short circ., 1 – connected", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("GpsShortcut", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("CellID", "Cell ID", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("LAC", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("OperatorCode", "Current Operator Code", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("Trip", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("Immobilizer", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("AuthorizedDriving", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("AutoGeofenceExit", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("AutoGeofenceEnter", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("HarshBraking", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("HarshCornering", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("HarshAccelerationValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("HarshBrakingValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("HarshCorneringValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("Priority", "Data priority", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            // Declared in meters like its FM1100 counterpart. This definition does not name it in
            // any odometer property, so it is not linked to the odometer by anything in this
            // class.
            field = new MessageField("CAN200_VehicleDistance", "", deviceNamespace, typeof(Double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("CAN200_TotalFuelUsed", "", deviceNamespace, typeof(Double), Unit.LITER);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("CAN200_FuelLevelPerCent", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("CAN200_FuelLevel", "", deviceNamespace, typeof(Double), Unit.LITER);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("CAN200_EngineRPM", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("CAN200_VehicleSpeed", "", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("CAN200_AccPedalPosition", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            // The three RS232 track fields are Strings with Unit.NONE and appear only in this
            // definition.
            field = new MessageField("RS232_Track1", "", deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("RS232_Track2", "", deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));

            field = new MessageField("RS232_Track3", "", deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field));
        }

        /// <summary>
        /// Returns true regardless of which fields are installed.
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
        /// Returns a new one-element array on each call, naming the VirtualOdometer field installed
        /// above. Because OdometerAccSignals is not overridden here, whatever TelDeviceDefinition
        /// returns for it applies to this model.
        /// </summary>
        [Serialize]
        public override string[] OdometerDeltaSignals
        {
            get
            {
                return new string[] { "VirtualOdometer" };
            }
        }
    }

}
