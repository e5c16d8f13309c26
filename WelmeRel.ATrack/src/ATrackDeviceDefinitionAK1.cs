/*
 * Describes the ATrack AK1 device model: a constant Guid, the same text for name and description,
 * and the list of message fields this model reports. InstallMessageFields receives a namespace and
 * a list from its caller and only appends to that list, so entries land in exactly the order
 * written here and nothing already present is removed. One call adds 86 entries: 29 numeric and
 * boolean telemetry values, ten ReportNNN flags, three String fields, and 44 tyre readings
 * produced by a loop. The set is the AK7 definition's set plus FuelGauge, AV1, the two
 * text-message fields and the tyre readings.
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
    /// the field list, so all other behaviour is inherited.
    /// </summary>
    [Serialize()]
    [Loadable(Description = "ATrack AK1", Installable = true )]
    public class ATrackDeviceDefinitionAK1 : ATrackDeviceDefinitionWithCamera
    {
        #region Serialization
        /// <summary>
        /// Constructs a new Guid from a constant string on every read, so each call yields an equal
        /// value; it differs from the AK7 definition's value, which keeps the two models apart by
        /// this property.
        /// </summary>
        [Serialize()]
        public override Guid	DefaultGuid { get { return new Guid( "{B831957F-20EE-4C27-90DE-F9DCE55D81C7}" ); } }

        /// <summary>
        /// Serialized, unlike Description, which returns the same text but has no Serialize
        /// attribute.
        /// </summary>
        [Serialize()]
        public override String Name { get { return "ATrack AK1"; } }

        public override String Description { get { return "ATrack AK1"; } }

        #endregion

        /// <summary>
        /// Appends one DeviceFieldProperty per field to retListEntries without reading or clearing
        /// it, so calling twice with the same list leaves every one of the 86 entries in it twice.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // ReportID is a Double, as is every numeric field here, including counts and codes
            // such as SatelliteCount, MCC, LAC and CellID.
            MessageField messageFieldReportID = new MessageField("ReportID", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldReportID, true));

            // Registered under the name OdometerAcc and declared in metres; the name string, not
            // the variable name, is what identifies the field.
            MessageField messageFieldOdometer = new MessageField("OdometerAcc", "", deviceNamespace, typeof(Double), Privitix.Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(messageFieldOdometer, true));

            MessageField messageFieldHDOP = new MessageField("HDOP", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldHDOP, true));

            // Ignition and the input and output flags use Unit.BOOLEAN; inputs are numbered 0 to 3
            // while outputs are numbered 1 and 2.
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

            // AnalogInput1, MainPower, BackupBattery and AV1 are declared in volts, while
            // FuelGauge, added next, has no unit.
            MessageField messageFieldAnalogInput1 = new MessageField("AnalogInput1", "", deviceNamespace, typeof(Double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageFieldAnalogInput1, true));

            MessageField messageFieldFuelGauge = new MessageField("FuelGauge", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldFuelGauge, true));

            MessageField messageFieldSatelliteCount = new MessageField("SatelliteCount", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldSatelliteCount, true));

            MessageField messageFieldMainPower = new MessageField("MainPower", "", deviceNamespace, typeof(Double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageFieldMainPower, true));

            MessageField messageFieldBackupBattery = new MessageField("BackupBattery", "", deviceNamespace, typeof(Double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageFieldBackupBattery, true));

            MessageField messageFieldPulseCount = new MessageField("PulseCount", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldPulseCount, true));

            MessageField messageFieldAV1 = new MessageField("AV1", "", deviceNamespace, typeof(Double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageFieldAV1, true));

            // Declared in metres per second; this method only declares the unit and converts no
            // values.
            MessageField messageFieldMaxSpeed = new MessageField("MaxSpeed", "", deviceNamespace, typeof(Double), Privitix.Unit.METER_PER_SECOND);
            retListEntries.Add(new DeviceFieldProperty(messageFieldMaxSpeed, true));

            MessageField messageFieldGsmSignalLevel = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldGsmSignalLevel, true));

            // MCC, MNC and LAC are the only fields given a non-empty second argument; every other
            // field passes an empty string.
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

            // The variable is named messageFieldGsmInfo, but the field is registered as GsmStatus.
            MessageField messageFieldGsmInfo = new MessageField("GsmStatus", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldGsmInfo, true));

            // These three GPS flags are Boolean yet use Unit.NONE, unlike Ignition and the input
            // and output flags, which use Unit.BOOLEAN.
            MessageField messageFieldGPSAntennaDisconnected = new MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(Boolean), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldGPSAntennaDisconnected, true));

            MessageField messageFieldGPSAntennaShortCircuit = new MessageField("GpsAntennaShortCircuit", "", deviceNamespace, typeof(Boolean), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldGPSAntennaShortCircuit, true));

            MessageField messageFieldGPSSignalTimeout = new MessageField("GpsSignalTimeout", "", deviceNamespace, typeof(Boolean), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldGPSSignalTimeout, true));

            MessageField messageFieldEngineRPM = new MessageField("EngineRPM", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldEngineRPM, true));

            // The ten ReportNNN flags (101 to 105 and 121 to 125, nothing from 106 to 120) are the
            // only entries built with false as the second DeviceFieldProperty argument; every
            // other entry passes true.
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

            // DriverID, TextMessage and TextMessage2 are the only String-typed fields; the two
            // text-message fields appear in this model and not in AK7.
            MessageField messageFieldDriverID = new MessageField("DriverID", "", deviceNamespace, typeof(String), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageFieldDriverID, true));

            MessageField messageTextMessage = new MessageField("TextMessage", "", deviceNamespace, typeof(String), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageTextMessage, true));

            MessageField messageTextMessage2 = new MessageField("TextMessage2", "", deviceNamespace, typeof(String), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageTextMessage2, true));

            // Runs for i = 1 through 22 inclusive, adding a pressure entry then a temperature
            // entry per index, so the list ends TyrePressure1, TyreTemperature1, up to
            // TyrePressure22, TyreTemperature22: 44 entries, none numbered 0.
            for (int i = 1; i <= 22; i++)
            {
                // The name comes from concatenation, so i = 7 gives TyrePressure7; pressure is
                // declared in pascals.
                MessageField messagePressure = new MessageField("TyrePressure" + i, "", deviceNamespace, typeof(Double), Privitix.Unit.PASCAL);
                retListEntries.Add(new DeviceFieldProperty(messagePressure, true));

                // Temperature uses Unit.DEGREE and, like pressure, is added with true as the
                // second argument.
                MessageField messageTemperature = new MessageField( "TyreTemperature" + i, "", deviceNamespace, typeof(Double), Privitix.Unit.DEGREE);
                retListEntries.Add(new DeviceFieldProperty(messageTemperature, true));
            }
        }

    }

}
