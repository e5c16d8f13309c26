/*
 * Defines the ATrack AU7F device model as an installable, serializable definition: a fixed
 * identity (GUID, name, description) plus the catalogue of typed message fields that belong to it.
 * It derives from ATrackDeviceDefinitionWithCamera, and its four members are all overrides of that
 * base. InstallMessageFields receives a message namespace and a list owned by the caller. It
 * creates one MessageField per value in that namespace, wraps each in a DeviceFieldProperty and
 * appends it, keeping no state of its own. The catalogue runs from general telemetry and GSM cell
 * data, through fifteen Report flags and a temperature pair, to FMS vehicle-bus values.
 */
using Unit = Privitix.Unit;
using WelmeRel.Crash;
using WelmeRel.Camera;
using System;
using System.Collections.Generic;


using WelmeRel.Online.Directory;
using Privitix;
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Reflection;

namespace WelmeRel.ATrack
{
    /// <summary>
    /// The Loadable attribute marks the type as installable and gives it the description text
    /// "ATrack AU7F". That is the same string the Name and Description properties return, so a
    /// rename has to touch all three places to keep them matching.
    /// </summary>
    [Serialize()]
    [Loadable(Installable = true, Description = "ATrack AU7F")]
    public class ATrackDeviceDefinitionAU7F : ATrackDeviceDefinitionWithCamera
    {
        #region Public properties

        /// <summary>
        /// Identity of this definition type. Each read builds a new Guid from the same literal, so
        /// every call returns an equal value and comparisons by value stay stable across instances
        /// and sessions.
        /// </summary>
        [Serialize()]
        public override Guid DefaultGuid
        {
            // No backing field: the getter recomputes the value on every access, so nothing set
            // through serialization can change what it returns.
            get
            {
                return new Guid("{392347D4-E894-46C9-A907-CB25B6ADE3D1}");
            }
        }

        /// <summary>
        /// Display name of the model, carrying the Serialize attribute like DefaultGuid.
        /// </summary>
        [Serialize()]
        public override string Name
        {
            get
            {
                // Must stay in step with the Loadable description and with Description, which both
                // hold the identical text.
                return "ATrack AU7F";
            }
        }

        /// <summary>
        /// Unlike Name and DefaultGuid, this override carries no Serialize attribute, yet it
        /// returns the same fixed text as Name.
        /// </summary>
        public override string Description
        {
            get
            {
                return "ATrack AU7F";
            }
        }

        #endregion

        /// <summary>
        /// Appends this model's fields to retListEntries without clearing it or checking for
        /// duplicates, so entries already in the list stay in front and calling twice with the same
        /// list adds every field twice. All fields are created against the deviceNamespace passed
        /// in, and entries land in the list in call order. Every field except the fifteen ReportNNN
        /// flags is wrapped with true as the second DeviceFieldProperty argument; those flags get
        /// false.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // Reused for each field. Every step assigns a freshly constructed MessageField, so
            // reassigning the local never alters an entry already added to the list.
            MessageField fld;
            // Each MessageField takes a name, a description (empty for most here), the namespace,
            // the CLR value type and a unit. ReportID is typed double even though it holds an
            // identifier.
            fld = new MessageField("ReportID", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // The unit attached here is meters, so values stored in OdometerAcc are meant as
            // meters.
            fld = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // Boolean states use typeof(bool) together with Unit.BOOLEAN.
            fld = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // The inputs are numbered Input0 to Input5, while the outputs further down start at
            // Output1, so input and output names do not pair up by index.
            fld = new MessageField("Input0", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Input1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Input2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Input3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Input4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Input5", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Output1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Output2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Output3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Output4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // The analog inputs, AV1, MainPower and BackupBattery are all doubles in volts.
            fld = new MessageField("AnalogInput1", "", deviceNamespace, typeof(double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("AnalogInput2", "", deviceNamespace, typeof(double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("AnalogInput3", "", deviceNamespace, typeof(double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // DriverID is one of the few string-typed fields; the FMS driver IDs at the end are
            // the others.
            fld = new MessageField("DriverID", "", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("EngineOn", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("SatelliteCount", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("MainPower", "", deviceNamespace, typeof(double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("BackupBattery", "", deviceNamespace, typeof(double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("PulseCount", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("AV1", "", deviceNamespace, typeof(double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // Speeds carry Unit.METER_PER_SECOND, the same unit the FMS speed fields use below.
            fld = new MessageField("MaxSpeed", "", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // MCC, MNC and LAC are the only fields in this method with a non-empty description; it
            // is given as the second argument.
            fld = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("CellID", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("RXLEV", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("GsmStatus", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // Typed bool but declared with Unit.NONE, unlike the other boolean fields here, which
            // use Unit.BOOLEAN.
            fld = new MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(bool), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("EngineRPM", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // Start of the fifteen Report flags, in three groups of five: 101–105, 121–125 and
            // 141–145. They are the only entries in this list wrapped with false instead of true,
            // so adding another flag in this style means passing false to match them.
            fld = new MessageField("Report101", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report102", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report103", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report104", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report105", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report121", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report122", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report123", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report124", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report125", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report141", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report142", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report143", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report144", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report145", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            // Temperature1 uses Unit.DEGREE, while the FMS temperatures below use Unit.CELCIUS.
            // Its paired flag Temp1_Disconnected follows it.
            fld = new MessageField("Temperature1", "", deviceNamespace, typeof(double), Unit.DEGREE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Temp1_Disconnected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));

            // FMS
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_CruiseControl", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            // From here each field is built inline inside the Add call instead of going through
            // fld. The outcome is the same: one new MessageField per entry, all wrapped with true.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_BrakePedal", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_ClutchPedal", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AccelerationPedal", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_EngineLoad", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_FuelLevel", "", deviceNamespace, typeof(double), Unit.NONE), true));
            // The driver working-state and driver time values are doubles with Unit.NONE, while
            // the card-present flags just below are booleans.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver1Working", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver2Working", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver1Time", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver2Time", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Motion", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_OverSpeed", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver1Card", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver2Card", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            // The FMS engine coolant and ambient air temperatures are the only Celsius-typed
            // fields in this list.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_EngineCoolantTemp", "", deviceNamespace, typeof(double), Unit.CELCIUS), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_WheelBasedSpeed", "", deviceNamespace, typeof(double), Unit.METER_PER_SECOND), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_EngineRPM", "", deviceNamespace, typeof(double), Unit.NONE), true));
            // FMS_AxelWeight0 to FMS_AxelWeight4 give five indexed axle entries starting at 0, all
            // unitless doubles.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AxelWeight0", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AxelWeight1", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AxelWeight2", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AxelWeight3", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AxelWeight4", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_ServiceDistance", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_TachoVehicleSpeed", "", deviceNamespace, typeof(double), Unit.METER_PER_SECOND), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AmbientAirTemp", "", deviceNamespace, typeof(double), Unit.CELCIUS), true));
            // The fuel rate, fuel economy, total fuel, engine hours and vehicle distance fields
            // are all unitless doubles, so any scaling is not recorded on the field.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_FuelRate", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_FuelEconomy", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_TotalFuelUsed", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_TotalEngineHours", "", deviceNamespace, typeof(double), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_VehicleDistance", "", deviceNamespace, typeof(double), Unit.NONE), true));
            // The two FMS driver identifiers are strings, matching the type of DriverID above.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver1ID", "", deviceNamespace, typeof(string), Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver2ID", "", deviceNamespace, typeof(string), Unit.NONE), true));
        }

    }
}
