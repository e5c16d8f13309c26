/*
 * Describes the FM3620 device type the same way: constant identity values, a list of message
 * fields, and a fixed set of one-wire temperature variable names. InstallMessageFields appends its
 * own fields, then one Double field for each name yielded by OneWireTemperatureVariables, then
 * passes the list to the base implementation. As a result, this type's entries come before
 * anything the base adds. SupportedOneWireVariables re-yields those same names, so the installed
 * fields and the reported variables come from one source and stay in step.
 */
using System;
using Privitix;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Directory;
using System.Collections.Generic;

namespace WelmeRel.Jalterex
{
    /// <summary>
    /// The attribute description, Name and Description all hold the same text.
    /// </summary>
    [Serialize]
    [Loadable(Installable = true, Description = "Jalterex FM3620")]
    public class FM3620DeviceDefinition : TelDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get
            {
                // A different literal from the FM3400's. It is parsed on every read, so a
                // malformed value would throw FormatException on first access.
                return new Guid("{CA0BA364-F9DE-4EC1-A1C1-7AC9A10111AC}");
            }
        }
        [Serialize]
        public override string Name
        {
            get
            {
                return "Jalterex FM3620";
            }
        }
        public override string Description
        {
            get { return "Jalterex FM3620"; }
        }    
        /// <summary>
        /// Each line builds its MessageField inline and wraps it at once, so the string key is the
        /// only handle other code has on a field. The method only appends to the list; it never
        /// removes entries or checks for ones already present.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            //Extended Data
            
            listFields.Add(new DeviceFieldProperty(new MessageField("DigitalInput1", "Digital input status 1", deviceNamespace, typeof(Boolean), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("DigitalInput2", "Digital input status 2", deviceNamespace, typeof(Boolean), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("DigitalOutput1", "Digital output status 1", deviceNamespace, typeof(Boolean), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("DigitalOutput2", "Digital output status 2", deviceNamespace, typeof(Boolean), Unit.BOOLEAN), true));
            // AnalogInput1 is a Double in volts; the FM3400 list has no analog input field.
            listFields.Add(new DeviceFieldProperty(new MessageField("AnalogInput1", "Analog input 1", deviceNamespace, typeof(Double), Unit.VOLT), true));
            
            listFields.Add(new DeviceFieldProperty(new MessageField("PowerSupplyVoltage", "Power supply voltage", deviceNamespace, typeof(Double), Unit.VOLT), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(Double), Unit.VOLT), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("BatteryCurrent", "Battery charge current", deviceNamespace, typeof(Double), Unit.NONE), true));
            // Keyed "GNSSPower", where the FM3400 uses "GpsPower" with the same description, so
            // code that reads this value by name must use each device's own key.
            listFields.Add(new DeviceFieldProperty(new MessageField("GNSSPower", "States: 0 – short circ., 1 – connected", deviceNamespace, typeof(Double), Unit.NONE), true));
            
            // As in the FM3400, VirtualOdometer is the only field passed false as the second
            // DeviceFieldProperty argument.
            listFields.Add(new DeviceFieldProperty(new MessageField("VirtualOdometer", "Virtual odometer", deviceNamespace, typeof(Double), Unit.METER), false));
            listFields.Add(new DeviceFieldProperty(new MessageField("Speedometer", "Speedometer", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("Movement", "Movement", deviceNamespace, typeof(Boolean), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("PDOP", "PDOP", deviceNamespace, typeof(Double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("HDOP", "HDOP", deviceNamespace, typeof(Double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("SatelliteCount", "Number of satellites used in fix", deviceNamespace, typeof(Double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("Priority", "Data priority", deviceNamespace, typeof(Double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("CellID", "Cell ID", deviceNamespace, typeof(Double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("LAC", "", deviceNamespace, typeof(Double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(Double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(Double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("OperatorCode", "Current Operator Code", deviceNamespace, typeof(Double), Unit.NONE), true));
            
            // IButton and IButton_Reverse are the only String-typed fields here, and they share
            // one description, so only the key tells them apart.
            listFields.Add(new DeviceFieldProperty(new MessageField("IButton", "IButton in hex format", deviceNamespace, typeof(String), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("IButton_Reverse", "IButton in hex format", deviceNamespace, typeof(String), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("IButton_Connected", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN), true));
            // Each of the four temperature fields has a matching Boolean field below whose key
            // adds the "_Valid" suffix. The pairing exists only by name, so adding a sensor means
            // adding both entries.
            listFields.Add(new DeviceFieldProperty(new MessageField("TemperatureSensor", "Temperature sensor", deviceNamespace, typeof(Double), Unit.DEGREE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("TemperatureSensor2", "Temperature sensor2 (73)", deviceNamespace, typeof(Double), Unit.DEGREE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("TemperatureSensor3", "Temperature sensor3 (74)", deviceNamespace, typeof(Double), Unit.DEGREE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("TemperatureSensor4", "Temperature sensor4 (75)", deviceNamespace, typeof(Double), Unit.DEGREE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("TemperatureSensor_Valid", "", deviceNamespace, typeof(Boolean), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("TemperatureSensor2_Valid", "", deviceNamespace, typeof(Boolean), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("TemperatureSensor3_Valid", "", deviceNamespace, typeof(Boolean), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("TemperatureSensor4_Valid", "", deviceNamespace, typeof(Boolean), Unit.NONE), true));

            // The description gives a range of 0 to 5, but the field is declared as an unbounded
            // Double with Unit.NONE, and nothing here limits the value.
            listFields.Add(new DeviceFieldProperty(new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5", deviceNamespace, typeof(Double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("HarshAcceleration", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("HarshBraking", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("HarshCornering", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("HarshAccelerationValue", "", deviceNamespace, typeof(Double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("HarshBrakingValue", "", deviceNamespace, typeof(Double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("HarshCorneringValue", "", deviceNamespace, typeof(Double), Unit.NONE), true));
            
            listFields.Add(new DeviceFieldProperty(new MessageField("DallasTemperature1", "", deviceNamespace, typeof(Double), Unit.DEGREE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("DallasTemperature2", "", deviceNamespace, typeof(Double), Unit.DEGREE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("DallasTemperature3", "", deviceNamespace, typeof(Double), Unit.DEGREE), true));

            // OverSpeeding is declared as a Double in metres per second, unlike the Boolean
            // harsh-driving flags above it.
            listFields.Add(new DeviceFieldProperty(new MessageField("OverSpeeding", "", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("JammingDetection", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN), true));

            // Adds one Double field in Unit.CELCIUS for each yielded name, after all the fixed
            // fields and before the base call. With the three current names, this adds three
            // fields.
            foreach (string S in OneWireTemperatureVariables)
                listFields.Add(new DeviceFieldProperty(new MessageField(S, "", deviceNamespace, typeof(Double), Unit.CELCIUS), true));

            // Called last, so anything the base implementation appends ends up after this type's
            // fields in the same list.
            base.InstallMessageFields(deviceNamespace, listFields);
        }

        /// <summary>
        /// Re-yields OneWireTemperatureVariables lazily, and each enumeration restarts the inner
        /// iterator. Every pass therefore returns the same three names in the same order.
        /// </summary>
        public override IEnumerable<string> SupportedOneWireVariables
        {
            get
            {
                foreach (string S in OneWireTemperatureVariables)
                    yield return S;
            }
        }


        /// <summary>
        /// Not virtual, so a subclass can read this list but not replace it. Adding a name here
        /// both installs a new Double field and reports it as a supported one-wire variable.
        /// </summary>
        protected IEnumerable<string> OneWireTemperatureVariables
        {
            get
            {
                // This order sets the order of the appended fields and of the names returned by
                // SupportedOneWireVariables.
                yield return "SensorTemp1";
                yield return "SensorTemp2";
                yield return "SensorTemp3";
            }
        }

    }
}
