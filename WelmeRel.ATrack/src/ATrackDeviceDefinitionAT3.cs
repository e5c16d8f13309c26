/*
 * Registers a loadable, serializable device definition for the ATrack AT3 and lists the message
 * fields it exposes. Like the AT1 definition, it derives from ATrackDeviceDefinition and returns
 * constant identity values. InstallMessageFields adds one DeviceFieldProperty per field to the
 * caller's list, creating each field in the supplied namespace. The method holds no state of its
 * own, so output depends only on the arguments, and entries land in the order of the Add calls.
 * Its field set has no analog-voltage fields but carries a larger block of Report flags.
 */
using Unit = Privitix.Unit;
using System;
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Reflection;

namespace WelmeRel.ATrack
{
    /// <summary>
    /// The attributes mark the class for serialization and for loading as an installable
    /// definition. The Loadable description, Name and Description all return the same text.
    /// </summary>
    [Serialize]
    [Loadable(Description = "ATrack AT3", Installable = true)]
    public class ATrackDeviceDefinitionAT3:ATrackDeviceDefinition
    {
        /// <summary>
        /// Each read constructs a new Guid from a fixed literal. Since Guid equality is by value,
        /// every read yields an equal result. The literal is distinct from those of the AT1 and
        /// AT1Pro definitions.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{8D4C2F5F-5E5E-4dd9-BB31-1860D4E8DDEA}"); }
        }
        /// <summary>
        /// Name is serialized and Description is not, even though both return the same string. An
        /// edit to one does not carry over to the other.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get { return "ATrack AT3"; }
        }
        public override string Description
        {
            get { return "ATrack AT3"; }
        }

        #region Private Methods
        /// <summary>
        /// Appends 41 entries in a fixed order, leaving earlier list contents in place and never
        /// checking for duplicates. Two calls on one list give 82 entries. A null list throws a
        /// NullReferenceException at the first Add, before anything is appended.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
                                                     List<DeviceFieldProperty> retListEntries)
        {
            // The single local is reassigned to a newly constructed MessageField each time.
            // Already-added entries therefore keep their own field objects.
            MessageField messageField;


            // Arguments, in order: field name, a second text (empty except for MCC, MNC and LAC),
            // the caller's namespace, the CLR type and a unit. Numeric values are declared as
            // Double throughout.
            messageField = new MessageField("ReportID", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("OdometerAcc", "", deviceNamespace, typeof(Double), Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("HDOP", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // The ignition, input and output flags are bool fields with Unit.BOOLEAN, added with
            // true.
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

            // SatelliteCount follows Output2 directly, because this list has no AnalogInput1.
            messageField = new MessageField("SatelliteCount", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // MainPower and BackupBattery are the only fields declared in volts here, since
            // AnalogInput1 and AV1 are not in this list.
            messageField = new MessageField("MainPower", "", deviceNamespace, typeof(Double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("MainPowerLost", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("BackupBattery", "", deviceNamespace, typeof(Double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("PulseCount", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // MaxSpeed directly follows PulseCount, because no AV1 entry sits between them. It is
            // declared in meters per second.
            messageField = new MessageField("MaxSpeed", "", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // MCC, MNC and LAC are the three fields whose second text is not empty.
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

            // Report101 through Report105, Report121 through Report125 and Report141 through
            // Report145 are the only 15 entries that pass false to DeviceFieldProperty. The other
            // 26 pass true, so 41 = 26 + 15.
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

            // The Report141 to Report145 group appears only in this definition. It follows the
            // same pattern as the other Report entries: bool, Unit.BOOLEAN, false.
            messageField = new MessageField("Report141", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report142", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report143", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report144", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            messageField = new MessageField("Report145", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));

            // Motion comes after the last Report entry and passes true again.
            messageField = new MessageField("Motion", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // DriverID is the only string-typed field and the final entry appended.
            messageField = new MessageField("DriverID", "", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
        }

        #endregion
    }
}
