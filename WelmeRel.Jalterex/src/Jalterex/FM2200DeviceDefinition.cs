/*
 * Declares the FM2200 tracker model as a loadable, installable device definition with a constant
 * GUID, name and description, 19 telemetry fields and odometer support. The base type's
 * InstallMessageFields hook receives a namespace and a list, and this class only appends to that
 * list, holding no state between calls. OdometerDeltaSignals names the VirtualOdometer field by
 * string, so the two must match. This class does not override PropertyNamespace.
 */
using System;
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using Privitix.Message;
using Privitix;

namespace WelmeRel.Jalterex
{
    [Serialize]
    [Loadable(Installable = true, Description = "Jalterex FM2200")]
    public class FM2200DeviceDefinition : TelDeviceDefinition
    {
        [Serialize]
        override public Guid DefaultGuid
        {
            // Returns the same literal on every call, and it is distinct from the GUIDs of the
            // other definitions in this document.
            get { return new Guid("{761626ED-7966-4a91-B307-0A761BAC11B3}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Jalterex FM2200"; }
        }

        public override string Description
        {
            get { return "Jalterex FM2200"; }
        }

        /// <summary>
        /// Appends 19 entries in order to the list it is given and never removes or checks existing
        /// ones, so a second call on the same list doubles every field. Compared with FM1010, it
        /// adds a second digital input, two digital outputs, GpsPower, PcbTemperature and Priority.
        /// It has no battery, GSM-strength, OBD or harsh-driving fields.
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
            
            // GpsPower is a Double rather than a bool, so its described states 0 and 1 are held as
            // numbers.
            field = new MessageField("GpsPower", "States: 0 – short circ., 1 – connected", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            
            field = new MessageField("PcbTemperature", "PCB temperature", deviceNamespace, typeof(Double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(field, true));
            
            // Passes false as the second DeviceFieldProperty argument, and it is the only field in
            // this method to do so.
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

            // Priority is declared here and in FM3200 and FM3300, but not in FM1010.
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
        /// Always returns true. OdometerDeltaSignals names the field that goes with it.
        /// </summary>
        [Serialize]
        public override bool SupportsOdometer
        {
            get { return true; }
        }

        /// <summary>
        /// Returns a new array on each call. Its single string must match the VirtualOdometer field
        /// name registered above, or it names nothing this class declares.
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
