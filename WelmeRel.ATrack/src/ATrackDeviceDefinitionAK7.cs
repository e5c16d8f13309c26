/*
 * Describes the ATrack AK7 device model: a constant Guid, the same text for name and description,
 * and the message fields this model reports. InstallMessageFields appends 38 entries in a fixed
 * order to the list it is handed and removes nothing: 27 numeric and boolean telemetry values, ten
 * ReportNNN flags, then DriverID. The fields and their order match the AK1 definition's list with
 * FuelGauge, AV1, the two text-message fields and the tyre readings left out, so a field added to
 * one model's list does not appear in the other's unless it is added there as well.
 */
using Unit = Privitix.Unit;
using System;
using System.Collections.Generic;

using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;

using WelmeRel.Online.Directory;

namespace WelmeRel.ATrack
{
    /// <summary>
    /// Derives from ATrackDeviceDefinitionWithCamera and overrides only the identity properties and
    /// the field list, inheriting everything else.
    /// </summary>
    [Serialize()]
    [Loadable(Description = "ATrack AK7", Installable = true )]
    public class ATrackDeviceDefinitionAK7 : ATrackDeviceDefinitionWithCamera
    {
        #region Serialization
        /// <summary>
        /// A new Guid is built from a constant string on each read, so every call gives an equal
        /// value; it differs from the AK1 definition's Guid, which keeps the two models distinct by
        /// this property.
        /// </summary>
        [Serialize()]
        public override Guid	DefaultGuid { get { return new Guid( "{F2EE501D-F524-40EA-A798-B86DE7B0D730}" ); } }

        /// <summary>
        /// Serialized, whereas Description returns the same text without a Serialize attribute.
        /// </summary>
        [Serialize()]
        public override String Name { get { return "ATrack AK7"; } }

        public override String Description { get { return "ATrack AK7"; } }

        #endregion

        /// <summary>
        /// Only appends, so a second call on the same list leaves all 38 entries in it twice;
        /// unlike AK1 there is no tyre loop, and the list ends with DriverID.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // Numeric values here, including counts and codes such as SatelliteCount, MCC and
            // CellID, are all declared as Double.
            MessageField messageFieldReportID = new MessageField("ReportID", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldReportID, true));

            // Registered as OdometerAcc and declared in metres.
            MessageField messageFieldOdometer = new MessageField("OdometerAcc", "", deviceNamespace, typeof(Double), Privitix.Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(messageFieldOdometer, true));

            MessageField messageFieldHDOP = new MessageField("HDOP", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldHDOP, true));

            // Ignition and the input and output flags use Unit.BOOLEAN; inputs run 0 to 3 while
            // outputs run 1 to 2.
            MessageField messageFieldIgnition = new MessageField("Ignition", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldIgnition, true));

            MessageField messageFieldInput0 = new MessageField("Input0", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldInput0, true));

            MessageField messageFieldInput1 = new MessageField("Input1", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldInput1, true));

            MessageField messageFieldInput2 = new MessageField("Input2", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldInput2, true));

            MessageField messageFieldInput3 = new MessageField("Input3", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldInput3, true));

            MessageField messageFieldOutput1 = new MessageField("Output1", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldOutput1, true));

            MessageField messageFieldOutput2 = new MessageField("Output2", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldOutput2, true));

            // Declared in volts; this model adds neither FuelGauge nor AV1, so SatelliteCount
            // follows directly.
            MessageField messageFieldAnalogInput1 = new MessageField("AnalogInput1", "", deviceNamespace, typeof(Double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageFieldAnalogInput1, true));

            MessageField messageFieldSatelliteCount = new MessageField("SatelliteCount", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldSatelliteCount, true));

            // MainPower and BackupBattery are both declared in volts.
            MessageField messageFieldMainPower = new MessageField("MainPower", "", deviceNamespace, typeof(Double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageFieldMainPower, true));

            MessageField messageFieldBackupBattery = new MessageField("BackupBattery", "", deviceNamespace, typeof(Double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageFieldBackupBattery, true));

            MessageField messageFieldPulseCount = new MessageField("PulseCount", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldPulseCount, true));

            // Declared in metres per second; nothing is converted here, only the unit is stated.
            MessageField messageFieldMaxSpeed = new MessageField("MaxSpeed", "", deviceNamespace, typeof(Double), Privitix.Unit.METER_PER_SECOND);
            retListEntries.Add(new DeviceFieldProperty(messageFieldMaxSpeed, true));

            MessageField messageFieldGsmSignalLevel = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldGsmSignalLevel, true));

            // MCC, MNC and LAC are the only fields passing a non-empty second argument; all others
            // pass an empty string.
            MessageField messageFieldMCC = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldMCC, true));

            MessageField messageFieldMNC = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldMNC, true));

            MessageField messageFieldLAC = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldLAC, true));

            MessageField messageFieldCellID = new MessageField("CellID", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldCellID, true));

            MessageField messageFieldRXLEV = new MessageField("RXLEV", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldRXLEV, true));

            // Registered as GsmStatus even though the variable is named messageFieldGsmInfo.
            MessageField messageFieldGsmInfo = new MessageField("GsmStatus", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldGsmInfo, true));

            // The three GPS flags are Boolean but use Unit.NONE, unlike the ignition and input and
            // output flags.
            MessageField messageFieldGPSAntennaDisconnected = new MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(Boolean), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldGPSAntennaDisconnected, true));

            MessageField messageFieldGPSAntennaShortCircuit = new MessageField("GpsAntennaShortCircuit", "", deviceNamespace, typeof(Boolean), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldGPSAntennaShortCircuit, true));

            MessageField messageFieldGPSSignalTimeout = new MessageField("GpsSignalTimeout", "", deviceNamespace, typeof(Boolean), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldGPSSignalTimeout, true));

            // EngineRPM is a unitless Double and is the last telemetry value before the report
            // flags.
            MessageField messageFieldEngineRPM = new MessageField("EngineRPM", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldEngineRPM, true));

            // The ten ReportNNN flags (101 to 105 and 121 to 125) are the only entries added with
            // false as the second DeviceFieldProperty argument; every other entry passes true.
            MessageField messageFieldReport101 = new MessageField("Report101", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldReport101, false));
            MessageField messageFieldReport102 = new MessageField("Report102", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldReport102, false));
            MessageField messageFieldReport103 = new MessageField("Report103", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldReport103, false));
            MessageField messageFieldReport104 = new MessageField("Report104", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldReport104, false));
            MessageField messageFieldReport105 = new MessageField("Report105", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldReport105, false));

            MessageField messageFieldReport121 = new MessageField("Report121", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldReport121, false));
            MessageField messageFieldReport122 = new MessageField("Report122", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldReport122, false));
            MessageField messageFieldReport123 = new MessageField("Report123", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldReport123, false));
            MessageField messageFieldReport124 = new MessageField("Report124", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldReport124, false));
            MessageField messageFieldReport125 = new MessageField("Report125", "", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageFieldReport125, false));

            // DriverID is the last entry and the only String-typed field in this model's list.
            MessageField messageFieldDriverID = new MessageField("DriverID", "", deviceNamespace, typeof(String), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldDriverID, true));
        }
    }
}
