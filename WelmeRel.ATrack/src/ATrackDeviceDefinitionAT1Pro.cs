/*
 * Registers a loadable, serializable device definition for the ATrack AT1Pro and lists its message
 * fields. It derives from ATrackDeviceDefinitionWithCamera rather than ATrackDeviceDefinition, and
 * it imports WelmeRel.Camera. It returns fixed identity values and fills a caller-owned list in
 * InstallMessageFields. Each field is built inside the namespace the caller supplies and wrapped
 * in a DeviceFieldProperty. Nothing is cached, so every call builds fresh field objects and
 * appends them in the same order.
 */
using Unit = Privitix.Unit;
using WelmeRel.Camera;
using System;
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Reflection;

namespace WelmeRel.ATrack
{
    /// <summary>
    /// Serialize and Loadable mark the class for loading and serialization, with Installable set to
    /// true. The Loadable description, Name and Description all return identical text. The only
    /// overrides here are the three properties and InstallMessageFields.
    /// </summary>
    [Serialize]
    [Loadable(Description="ATrack AT1Pro", Installable = true)]
    public class ATrackDeviceDefinitionAT1Pro:ATrackDeviceDefinitionWithCamera
    {
        #region Overrides
        #region Public Properties
        /// <summary>
        /// A new Guid is built from the same literal on every read, so repeated reads compare
        /// equal. The literal differs from the ones used by the AT1 and AT3 definitions.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{632EA456-B2EE-4B53-82BD-723596E3E284}"); }
        }
        /// <summary>
        /// Only Name is marked Serialize. Description returns the same string without that
        /// attribute, so the two must be kept in step by hand.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get { return "ATrack AT1Pro"; }
        }
        public override string Description
        {
            get { return "ATrack AT1Pro"; }
        }
        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// Appends 40 entries in a fixed order without clearing, reading or deduplicating the list.
        /// Existing entries stay ahead of them, and calling twice on one list yields 80 entries. A
        /// null list makes the first Add throw a NullReferenceException, leaving nothing added. The
        /// list matches the AT1 list except for FuelGauge and Impact.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // The local is overwritten for each field. Each overwrite holds a new MessageField, so
            // earlier DeviceFieldProperty entries keep the field they were given.
            MessageField messageField;


            // The constructor takes the field name, a second text, the caller's namespace, the CLR
            // value type and a Privitix unit, in that order. Numeric readings use Double even when
            // they are whole counts.
            messageField = new MessageField("ReportID", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("OdometerAcc", "", deviceNamespace, typeof(Double), Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("HDOP", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // The bool inputs and outputs use Unit.BOOLEAN. Everything before the Report block
            // passes true to DeviceFieldProperty.
            messageField = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Input0", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Input1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Output1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("Output2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // Four fields are declared in volts: AnalogInput1, MainPower, BackupBattery and AV1.
            messageField = new MessageField("AnalogInput1", "", deviceNamespace, typeof(Double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // FuelGauge is a Double with no unit, placed right after AnalogInput1. Because of it,
            // every later entry sits one position further along than in the AT1 list.
            messageField = new MessageField("FuelGauge", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("SatelliteCount", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("MainPower", "", deviceNamespace, typeof(Double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("MainPowerLost", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("BackupBattery", "", deviceNamespace, typeof(Double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("PulseCount", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("AV1", "", deviceNamespace, typeof(Double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // MaxSpeed uses METER_PER_SECOND, and OdometerAcc above uses METER. Values are stored
            // under those declared units.
            messageField = new MessageField("MaxSpeed", "", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // Only MCC, MNC and LAC pass a non-empty second text, which expands the abbreviation.
            messageField = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("CellID", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("RXLEV", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("GsmStatus", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("HomeNetwork", "", deviceNamespace, typeof(bool), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(bool), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("EngineRPM", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // The ten Report entries (101 to 105 and 121 to 125) are the only ones passing false
            // to DeviceFieldProperty. The remaining 30 pass true, so 40 = 30 + 10.
            messageField = new MessageField("Report101", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report102", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report103", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report104", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report105", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report121", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report122", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report123", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report124", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report125", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            // Motion follows the Report block and passes true again.
            messageField = new MessageField("Motion", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // Impact is a bool with Unit.BOOLEAN, added with true between Motion and DriverID.
            // Apart from FuelGauge, it is the only entry the AT1 list lacks.
            messageField = new MessageField("Impact", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // DriverID is the only string field, and it is appended last.
            messageField = new MessageField("DriverID", "", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
        }

        #endregion
    }
}
