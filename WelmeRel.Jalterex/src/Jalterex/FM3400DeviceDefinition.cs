/*
 * Describes the FM3400 tracker as a loadable, installable device type: its identity values (GUID,
 * name, description), the message fields its messages can carry, and odometer support. Every
 * property returns a constant, so all instances report the same values. InstallMessageFields
 * builds each field in the namespace it is given and appends it to the caller's list. The odometer
 * properties refer to one of those fields by its string name, so a change to that name must be
 * made in both places.
 */
using System;
using Privitix;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using System.Collections.Generic;
using WelmeRel.Online.Directory;

namespace WelmeRel.Jalterex
{
    /// <summary>
    /// The attribute description, Name and Description all hold the same text, so a change to the
    /// label means editing all three.
    /// </summary>
    [Serialize]
    [Loadable(Installable = true, Description = "Jalterex FM3400")]
    public class FM3400DeviceDefinition : TelDeviceDefinition
    {
        /// <summary>
        /// Parses a fixed literal on every read, so the value never changes; the FM3620 definition
        /// uses a different literal.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get
            {
                // The string is parsed at run time, so a malformed literal would only throw
                // FormatException on the first read of this property.
                return new Guid("{679139D0-9B6D-4F7E-A19F-0DE2104F800F}");
            }
        }
        [Serialize]
        public override string Name
        {
            get
            {
                return "Jalterex FM3400";
            }
        }
        public override string Description
        {
            get { return "Jalterex FM3400"; }
        }
        /// <summary>
        /// Appends one DeviceFieldProperty per signal to the caller's list and returns nothing.
        /// Entries already in the list stay ahead of these, and nothing here checks for names that
        /// are already present, so adding an existing key twice leaves two entries. The first
        /// MessageField argument is the key; the locals serve only the next line. For example, the
        /// GPSJamming local registers a field keyed "Jamming".
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            //Extended data fields
            MessageField DigitalInput1 = new MessageField("DigitalInput1", "Digital input status 1", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            // Every field in this method passes true as the second DeviceFieldProperty argument
            // except VirtualOdometer below.
            listFields.Add(new DeviceFieldProperty(DigitalInput1, true));

            MessageField DigitalInput2 = new MessageField("DigitalInput2", "Digital input status 2", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(DigitalInput2, true));

            MessageField DigitalOutput1 = new MessageField("DigitalOutput1", "Digital output status 1", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(DigitalOutput1, true));

            MessageField DigitalOutput2 = new MessageField("DigitalOutput2", "Digital output status 2", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(DigitalOutput2, true));

            MessageField GPSJamming = new MessageField("Jamming", "GPS jamming", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(GPSJamming, true));

            // The voltage readings are declared Double with Unit.VOLT, while the status flags
            // above pair typeof(Boolean) with Unit.BOOLEAN.
            MessageField PowerSupplyVoltage = new MessageField("PowerSupplyVoltage", "Power supply voltage", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(PowerSupplyVoltage, true));

            MessageField BatteryVoltage = new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(BatteryVoltage, true));

            MessageField BatteryCurrent = new MessageField("BatteryCurrent", "Battery charge current", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(BatteryCurrent, true));

            // The key is "GpsPower"; the FM3620 registers a field with the same description under
            // "GNSSPower", so lookups by name differ between the two devices.
            MessageField GPSPower = new MessageField("GpsPower", "States: 0 – short circ., 1 – connected", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(GPSPower, true));

            MessageField PCBTemperature = new MessageField("PcbTemperature", "PCB temperature", deviceNamespace, typeof(Double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(PCBTemperature, true));

            //Generic data fields
            MessageField VirtualOdometer = new MessageField("VirtualOdometer", "Virtual odometer", deviceNamespace, typeof(Double), Unit.METER);
            // VirtualOdometer is the only field passed false, and its key is the exact string that
            // OdometerDeltaSignals returns, so renaming it here means changing that array too.
            listFields.Add(new DeviceFieldProperty(VirtualOdometer, false));

            MessageField Speedometer = new MessageField("Speedometer", "Speedometer", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(Speedometer, true));

            MessageField Movement = new MessageField("Movement", "Movement", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(Movement, true));

            // The dilution values, satellite count, priority and cell identifiers are all declared
            // Double with Unit.NONE, including values that are whole numbers.
            MessageField PDOP = new MessageField("PDOP", "PDOP", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(PDOP, true));

            MessageField HDOP = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(HDOP, true));

            MessageField SatelliteCount = new MessageField("SatelliteCount", "Number of satellites used in fix", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(SatelliteCount, true));

            MessageField Priority = new MessageField("Priority", "Data priority", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(Priority, true));

            MessageField CellID = new MessageField("CellID", "Cell ID", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(CellID, true));

            MessageField LAC = new MessageField("LAC", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(LAC, true));

            MessageField MCC = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(MCC, true));

            MessageField MNC = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(MNC, true));

            MessageField OperatorCode = new MessageField("OperatorCode", "Current Operator Code", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(OperatorCode, true));

            MessageField HarshAcceleration = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(HarshAcceleration, true));

            MessageField HarshBraking = new MessageField("HarshBraking", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(HarshBraking, true));

            MessageField HarshCornering = new MessageField("HarshCornering", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(HarshCornering, true));

            MessageField HarshAccelerationValue = new MessageField("HarshAccelerationValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(HarshAccelerationValue, true));

            MessageField HarshBrakingValue = new MessageField("HarshBrakingValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(HarshBrakingValue, true));

            MessageField HarshCorneringValue = new MessageField("HarshCorneringValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(HarshCorneringValue, true));
        }
        /// <summary>
        /// Constant true, the same for every FM3400 instance whatever its state.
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
        /// A new one-element array is built on each read, so a caller that changes the returned
        /// array does not affect later reads.
        /// </summary>
        [Serialize]
        public override String[] OdometerDeltaSignals
        {
            get
            {
                // Must match the "VirtualOdometer" key installed in InstallMessageFields exactly,
                // including case.
                return new String[] { "VirtualOdometer" };
            }
        }
    }
}
