/*
 * Defines the CAREU UCAN device model as a serializable, installable device definition built on
 * AFamilyDeviceDefinition. It supplies a fixed identity Guid, a name and a description. Through
 * InstallMessageFields it fills the caller's list with the message fields this model reports. Each
 * field is created in the given device namespace with a name, a description, a CLR type and a
 * unit, and is wrapped in a DeviceFieldProperty before it is added. The list ends up in the same
 * order as the Add calls below.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;
using WelmeRel.Online.Directory;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// So-called "UCAN" is recognized by the name prefix "AUCAN". It has CANBUS capabilities
    /// aside from OBDII.
    /// </summary>
    [Serialize]
    [Loadable(Description = "CydaTro CAREU UCAN", Installable = true)]
    public class UCANDeviceDefinition : AFamilyDeviceDefinition
    {
        #region IDeviceDefinitionStaticInfo Members
        [Serialize]
        public override Guid DefaultGuid
        {
            // This fixed Guid is the stored identity of the UCAN model; changing it would detach
            // any devices already saved under it.
            get { return new Guid("{9F509F86-5B2C-4214-AD98-D0172176D897}"); }
        }

        /// <summary>
        /// Name is serialized together with DefaultGuid, while Description below is not, even
        /// though both return the same text.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get { return "CAREU UCAN"; }
        }

        /// <summary>
        /// Description has no Serialize attribute, so it is not stored alongside Name and
        /// DefaultGuid.
        /// </summary>
        public override string Description
        {
            get { return "CAREU UCAN"; }
        }
        #endregion

        /// <summary>
        /// Builds the whole list on its own without calling the base method, so every field this
        /// model reports has to be listed here.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            // The local fld is reused for every field. Each Add wraps the object created on the
            // line just before it, so reusing the variable never changes a field that is already
            // in the list. No check here catches a repeated field name, so a new name must not
            // clash with any name already in this method.
            MessageField fld = new MessageField("Ignition", "Ignition", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            // Every field in this method is added with true as the second argument, except the
            // three harsh-behavior flags further down.
            listFields.Add(new DeviceFieldProperty(fld, true));

            //Engine on/off status
            fld = new MessageField("Engine", "Vehicle status engine", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //Motion on/off status
            fld = new MessageField("Motion", "Vehicle status motion", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));

            // Device power and battery voltages.
            fld = new MessageField("PowerVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            // PowerVoltage and BatteryVoltage also have ExtraData_ counterparts later in the list.
            // These are separate entries with distinct names, both in volts.
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));


            //"MessageID" field, for differentiate data messages from diagnostic messages.
            fld = new MessageField("MessageID", "Message ID field.", deviceNamespace, typeof(double), Unit.NONE);
            // MessageID is declared as double with no unit, not as an integer type.
            listFields.Add(new DeviceFieldProperty(fld, true));

            //HDOP
            fld = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(double), Unit.NONE);
            // HDOP and SatelliteCount are both plain doubles with Unit.NONE, so a satellite count
            // is stored as a floating value, for example 7.0.
            listFields.Add(new DeviceFieldProperty(fld, true));

            //satellites
            fld = new MessageField("SatelliteCount", "Number of satellites", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            // OdometerAcc and OBDII_Odometer, added below, are separate fields, both in meters.
            fld = new MessageField("OdometerAcc", "Odometer", deviceNamespace, typeof(double), Unit.METER);
            // This odometer is in meters, like OBDII_Odometer, so both can be read on the same
            // scale without converting.
            listFields.Add(new DeviceFieldProperty(fld, true));

            //CAN: VIN(Vehicle Identification Number
            listFields.Add(new DeviceFieldProperty(new MessageField("VIN", "", deviceNamespace, typeof(string), Unit.NONE), true));


            //OBDII
            fld = new MessageField("OBDII_MIL", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            // The malfunction indicator is a boolean, while the trouble-code count that follows is
            // a double.
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_DTC_Count", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_CalculatedEngineLoadValue", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            // Coolant temperature is the only OBDII temperature field here with Unit.CELCIUS. The
            // intake air and ambient air temperature fields carry Unit.NONE.
            fld = new MessageField("OBDII_EngineCoolantTemperature", "", deviceNamespace, typeof(double), Unit.CELCIUS);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_FuelPressure", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_IntakeManifoldAbsolutePressure", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_EngineRPM", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            // Vehicle speed is the only field here with a speed unit, meters per second.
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

            fld = new MessageField("OBDII_FuelLevel", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_BarometicPressure", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            // The control module voltage carries Unit.VOLT, the same unit as the power and battery
            // voltage fields.
            fld = new MessageField("OBDII_ControlModuleVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_AmbientAirTemperature", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_AccelerationPedalPosition", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));


            //CAN: Fuel used, Odometer
            fld = new MessageField("OBDII_TotalFuelUsed", "", deviceNamespace, typeof(double), Unit.NONE);
            // Total fuel used has no unit, while the odometer that follows is in meters.
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_Odometer", "", deviceNamespace, typeof(double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //Extra Data: CAREU has additional status values to be reported in real-time.
            fld = new MessageField("ExtraData_PowerVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("ExtraData_BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));

            // The pulse counter for input 1 is a double with no unit, like the GSM signal level
            // after it.
            fld = new MessageField("ExtraData_Input1_PulseCounter", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("ExtraData_GsmSignalLevel", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //Harsh behavior
            fld = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            // The three harsh-behavior flags are the only fields added with false as the second
            // argument. A new field should copy whichever flag value matches the group it belongs
            // to.
            listFields.Add(new DeviceFieldProperty(fld, false));

            fld = new MessageField("HarshBraking", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));

            fld = new MessageField("HarshCornering", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));

            // There are exactly four DTC code fields, stored as strings; a fifth code would need a
            // new field here.
            fld = new MessageField("OBDII_DTC_Code_1", "", deviceNamespace, typeof(string), Unit.NONE);
            // The codes are strings, so each holds a code as text rather than a number.
            // OBDII_DTC_Count is a separate double field, and nothing here ties that count to how
            // many of the four code fields carry a value.
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_DTC_Code_2", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_DTC_Code_3", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("OBDII_DTC_Code_4", "", deviceNamespace, typeof(string), Unit.NONE);
            // This is the last field added, and the method returns nothing. Its only effect is the
            // entries appended to listFields, so any new field needs its own MessageField and Add
            // pair inside this method.
            listFields.Add(new DeviceFieldProperty(fld, true));
        }
    }
}
