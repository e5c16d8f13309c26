/*
 * Defines the FM3300 model as a loadable, installable device definition with a constant GUID, name
 * and description, 25 telemetry fields and odometer support. Its first 21 fields repeat FM3200's
 * in the same order. It then appends two string-typed IButton fields, an IButton_Connected flag
 * and GsmSignalStrength. InstallMessageFields only appends to the list the base type passes in,
 * and it holds no state between calls. OdometerDeltaSignals ties odometer support to the
 * VirtualOdometer field by name, so that string and the field name must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Serialization;
using Privitix.Reflection;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix;

namespace WelmeRel.Jalterex
{
    [Serialize]
    [Loadable(Installable = true, Description = "Jalterex FM3300")]
    public class FM3300DeviceDefinition : TelDeviceDefinition
    {
        [Serialize]
        override public Guid DefaultGuid
        {
            // Uses a fixed literal, so each call yields an equal value. It differs from the GUIDs
            // of the other definitions in this document.
            get { return new Guid("{E87F57C7-E9A2-44D0-862A-9926043D7AED}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Jalterex FM3300"; }
        }

        public override string Description
        {
            get { return "Jalterex FM3300"; }
        }

        /// <summary>
        /// Appends all 25 entries in the order written, without reading or clearing the list first,
        /// so a repeated call on one list duplicates them.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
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

            field = new MessageField("BatteryCurrent", "Battery charge current", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            // Numeric rather than boolean, so the described states 0 and 1 are held as Double
            // values.
            field = new MessageField("GpsPower", "States: 0 – short circ., 1 – connected", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("PcbTemperature", "PCB temperature", deviceNamespace, typeof(Double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(field, true));

            // This is the only entry in this method with false as the second DeviceFieldProperty
            // argument.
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

            // IButton and IButton_Reverse are the only String-typed fields in these four
            // definitions. They share the same description text, so only their names tell them
            // apart in the list.
            field = new MessageField("IButton", "IButton in hex format", deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("IButton_Reverse", "IButton in hex format", deviceNamespace, typeof(String), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            // Declared as a bool, separate from the two string fields above, and it has an empty
            // description.
            field = new MessageField("IButton_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));

            // FM1010 declares this field with the same name, type and description, but there it
            // comes second in the list rather than last.
            field = new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
        }


        /// <summary>
        /// Always returns true. The matching field name is given by OdometerDeltaSignals.
        /// </summary>
        [Serialize]
        public override bool SupportsOdometer
        {
            get { return true; }
        }

        /// <summary>
        /// Returns a new array on each call. "VirtualOdometer" must match the field name registered
        /// in InstallMessageFields, or it names no field declared here.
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
