/*
 * Defines the FM3200 model for the host as a loadable, installable device definition: a constant
 * GUID, name and description, 21 telemetry fields and odometer support. Its field list is FM2200's
 * with BatteryVoltage and BatteryCurrent inserted after PowerSupplyVoltage. Everything else
 * matches, including the order and the false flag on VirtualOdometer. The class keeps no state:
 * InstallMessageFields only appends to the caller's list, and OdometerDeltaSignals refers to the
 * VirtualOdometer field by its name string.
 */
using System;
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Reflection;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix;

namespace WelmeRel.Jalterex
{
    [Serialize]
    [Loadable(Installable = true, Description = "Jalterex FM3200")]
    public class FM3200DeviceDefinition : TelDeviceDefinition
    {
        [Serialize]
        override public Guid DefaultGuid
        {
            // Built from one fixed literal on each call, and it differs from the other three
            // definitions in this document.
            get { return new Guid("{FB3D3A72-F189-490e-AA24-F42A8EEDB788}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Jalterex FM3200"; }
        }

        /// <summary>
        /// Unlike Name above, this property carries no [Serialize] attribute, although both return
        /// the same text.
        /// </summary>
        public override string Description
        {
            get { return "Jalterex FM3200"; }
        }

        /// <summary>
        /// Adds entries in the order written and never checks for duplicates, so calling it again
        /// on the same list repeats all 21.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            // A single variable is reused for every field. Each assignment makes a new
            // MessageField, so earlier list entries are not changed.
            MessageField field;

            field = new MessageField("DigitalInput1", "Digital input status 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("DigitalInput2", "Digital input status 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("DigitalOutput1", "Digital output status 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("DigitalOutput2", "Digital output status 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("PowerSupplyVoltage", "Power supply voltage", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(field, true));

            // Declared as a Double with Unit.NONE, while the two voltages above use Unit.VOLT.
            field = new MessageField("BatteryCurrent", "Battery charge current", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("GpsPower", "States: 0 – short circ., 1 – connected", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("PcbTemperature", "PCB temperature", deviceNamespace, typeof(Double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(field, true));

            // This is the only entry here with false as the second DeviceFieldProperty argument;
            // all the others pass true.
            field = new MessageField("VirtualOdometer", "Virtual odometer", deviceNamespace, typeof(Double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Speedometer", "Speedometer", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Movement", "Movement", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("PDOP", "PDOP", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("SatelliteCount", "Number of satellites used in fix", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Priority", "Data priority", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("CellID", "Cell ID", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("LAC", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OperatorCode", "Current Operator Code", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
        }

        /// <summary>
        /// Always returns true. OdometerDeltaSignals supplies the field name that goes with it.
        /// </summary>
        [Serialize]
        public override bool SupportsOdometer
        {
            get { return true; }
        }

        /// <summary>
        /// Returns a fresh one-element array on each call. Its string must stay identical to the
        /// VirtualOdometer field name above, or it refers to no field this class declares.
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
