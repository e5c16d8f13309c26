/*
 * Describes one tracker model to the host as a loadable, installable device definition. It
 * supplies a fixed identity (a constant GUID, a name and a description), declares the telemetry
 * fields the model can report, and marks odometer support. The base type's InstallMessageFields
 * hook receives a namespace and a list to fill; this class only appends to that list and keeps no
 * state of its own. OdometerDeltaSignals refers back to one of those fields by its name string, so
 * the two must stay in step. Unlike the other three definitions here, it also reports the OBDII
 * property namespace and adds vehicle-bus and driving-event fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using Privitix.Message;
using Privitix;

namespace WelmeRel.Jalterex
{
    [Serialize]
    [Loadable(Installable = true, Description = "Jalterex FM1010")]
    public class FM1010DeviceDefinition : TelDeviceDefinition
    {
        /// <summary>
        /// Builds a new Guid from the same literal on every call, so the value is always equal
        /// between calls. The literal differs from that of each other definition in this document.
        /// </summary>
        [Serialize]
        override public Guid DefaultGuid
        {
            get { return new Guid("{1EF405FB-9B2A-4F3D-9941-CE53C1F3420F}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Jalterex FM1010"; }
        }

        public override string Description
        {
            get { return "Jalterex FM1010"; }
        }

        /// <summary>
        /// Appends 30 entries to the caller's list in the order written and returns nothing. It
        /// never reads, checks or clears what the list already holds, so calling it twice on one
        /// list adds every field twice.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            // Reused for each field. Each assignment creates a new MessageField, so entries
            // already added to the list keep referring to their own objects.
            MessageField field;

            field = new MessageField("DigitalInput1", "Digital input status 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));
            
            // This is the only entry in this method built with false as the second
            // DeviceFieldProperty argument; every other field here passes true.
            field = new MessageField("VirtualOdometer", "Virtual odometer", deviceNamespace, typeof(Double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Speedometer", "Speedometer", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("PowerSupplyVoltage", "Power supply voltage", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(Double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BatteryCurrent", "Battery charge current", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Movement", "Movement", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("PDOP", "PDOP", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("SatelliteCount", "Number of satellites used in fix", deviceNamespace, typeof(Double), Unit.NONE);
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

            // From here to OBD_CodeClearDistance the fields carry the OBD_ prefix, which matches
            // the OBDII value returned by PropertyNamespace below.
            field = new MessageField("OBD_CoolantTemperature", "", deviceNamespace, typeof(Double), Unit.CELCIUS);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OBD_EngineRPM", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OBD_ThrottlePosition", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OBD_VehicleSpeed", "", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OBD_FuelLevel", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OBD_MIL_Distance", "", deviceNamespace, typeof(Double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OBD_CodeClearDistance", "", deviceNamespace, typeof(Double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(field, true));

            // Boolean and bool are the same type, so these event flags are declared exactly like
            // DigitalInput1 and Movement despite the different spelling.
            field = new MessageField("Trip", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("HarshBraking", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("HarshCornering", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(field, true));

            // Each of the three Value fields is a Double that is paired by name with a boolean
            // flag above it. Each one carries Unit.NONE, so no unit is declared for it.
            field = new MessageField("HarshAccelerationValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("HarshBrakingValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("HarshCorneringValue", "", deviceNamespace, typeof(Double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(field, true));

        }
        
        /// <summary>
        /// Of the four definitions in this document, only this one overrides this property; the
        /// other three keep whatever the base type returns.
        /// </summary>
        public override PropertyNamespace PropertyNamespace
        {
            get
            {
                return PropertyNamespace.OBDII;
            }
        }

        /// <summary>
        /// Always returns true. The matching signal name comes from OdometerDeltaSignals below.
        /// </summary>
        [Serialize]
        public override bool SupportsOdometer
        {
            get { return true; }
        }

        /// <summary>
        /// Returns a fresh single-element array on each call, so a caller that changes the array
        /// does not affect later calls. The string must equal the name given to the VirtualOdometer
        /// field in InstallMessageFields; renaming either one alone leaves this pointing at no
        /// field declared by this class.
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
