/*
 * Describes the device model with OBDII support: a fixed identity and the message fields it
 * registers with the platform. InstallMessageFields first lets the base AFamilyDeviceDefinition
 * fill the caller's list. It then appends a second analog input, a fuel level, a block of OBDII
 * readings, supply and GSM extras, text and picture strings, harsh-driving flags and cell
 * identity. After those come iButton, one Celsius field per inherited OneWireTemperatureVariables
 * name and four sensor connection flags. Each field binds a name to the given namespace with a
 * value type and unit, wrapped in a DeviceFieldProperty whose second argument is false only for
 * the text, picture and harsh-driving fields.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Directory;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// So-called "U1 Plus" is recognized by the name prefix "AU1P". It Has all
    /// hardware features that CAREU U1 has and additionally supports OBDII protocols.
    /// </summary>
    [Serialize]
    [Loadable(Description = "CydaTro CAREU U1 Plus", Installable = true)]
    public class U1PlusDeviceDefinition : AFamilyDeviceDefinition
    {
        #region IDeviceDefinitionStaticInfo Members
        [Serialize]
        public override Guid DefaultGuid
        {
            // A new Guid is parsed from the same constant on each read, so every call returns an
            // equal value.
            get { return new Guid("{8346F3EC-94B0-4E31-9509-53F6BE35E5AD}"); }
        }

        [Serialize]
        public override string Name
        {
            // Name and Description are the same text; only Name is marked for serialization.
            get { return "CAREU U1 Plus"; }
        }

        public override string Description
        {
            get { return "CAREU U1 Plus"; }
        }
        #endregion

        /// <summary>
        /// The base call runs first, so its entries sit ahead of the ones appended here in
        /// listFields. Removing it would leave this model without whatever fields the base
        /// registers.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            base.InstallMessageFields(deviceNamespace, listFields);

            // AnalogInput2 is in volts; the FuelLevel field below is a double with no unit.
            MessageField fld = new MessageField("AnalogInput2", "Analog input 2 in volt", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("FuelLevel", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //OBDII
            fld = new MessageField("OBDII_MIL", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));

            // Every OBDII value is a double except the Boolean OBDII_MIL. Only coolant temperature
            // (Celsius), vehicle speed (meters per second) and control module voltage (volts)
            // carry a unit; the rest use Unit.NONE.
            fld = new MessageField("OBDII_DTC_Count", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_CalculatedEngineLoadValue", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_EngineCoolantTemperature", "", deviceNamespace, typeof(double), Unit.CELCIUS);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_FuelPressure", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_IntakeManifoldAbsolutePressure", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_EngineRPM", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            // Speed is registered in meters per second, so a stored value of 20 stands for 72
            // km/h.
            fld = new MessageField("OBDII_VehicleSpeed", "", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_IntakeAirTemperature", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_MAF_AirFlowRate", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_ThrottlePosition", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_RunTimeSinceEngineStart", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_DistanceWithMIL", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            // OBDII_FuelLevel has its own name, distinct from the FuelLevel field registered
            // above, so the two are kept apart.
            fld = new MessageField("OBDII_FuelLevel", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_BarometicPressure", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_ControlModuleVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_AmbientAirTemperature", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_AccelerationPedalPosition", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            // The supply and battery voltages are in volts, while the Input1 pulse counter and GSM
            // signal level are unitless doubles.
            fld = new MessageField("ExtraData_PowerVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("ExtraData_BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("ExtraData_Input1_PulseCounter", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("ExtraData_GsmSignalLevel", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            // Text and PictureName are strings that pass false as the second argument, like the
            // three harsh-driving flags below.
            fld = new MessageField("Text", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, false));

            fld = new MessageField("PictureName", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, false));

            //Harsh behavior
            fld = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));

            fld = new MessageField("HarshBraking", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));

            fld = new MessageField("HarshCornering", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));

            //MCC MNC LAC CellID
            fld = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE);
            // The cell identity values are doubles without a unit, so they are held as numbers,
            // not as text codes.
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("CellID", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            // iButton is a string field that passes true as the second argument, unlike Text and
            // PictureName.
            listFields.Add(new DeviceFieldProperty(new MessageField("iButton", "", deviceNamespace, typeof(string), Unit.NONE), true));

            // Adds one Celsius field per name in the inherited OneWireTemperatureVariables; if
            // that sequence yields no names, no temperature fields are added.
            foreach (string varName in this.OneWireTemperatureVariables)
            {
                fld = new MessageField(varName, "", deviceNamespace, typeof(double), Unit.CELCIUS);
                listFields.Add(new DeviceFieldProperty(fld, true));
            }

            // The four connection flags are added however many temperature names the loop
            // produced.
            listFields.Add(new DeviceFieldProperty(new MessageField("Sensor1Temperature_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("Sensor2Temperature_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("Sensor3Temperature_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("Sensor4Temperature_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
        }
    }
}
