/*
 * Registers a loadable, serializable device definition for the ATrack AT1 and lists the message
 * fields it exposes. The class supplies fixed identity values (a GUID, a name and a description)
 * and overrides InstallMessageFields, which appends one DeviceFieldProperty per field to a list
 * the caller owns. The caller passes in the message namespace, and every field is created inside
 * it. The method keeps no state between calls; the only shared item is the list it fills. The list
 * order matches the order of the Add calls.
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
    /// Serialize and Loadable mark the class for the Privitix serialization and loading machinery,
    /// with Installable set to true. The Loadable description is the same text that Name and
    /// Description return. Apart from that, the class only overrides the members shown here on top
    /// of ATrackDeviceDefinition.
    /// </summary>
    [Serialize]
    [Loadable(Description = "ATrack AT1", Installable = true)]
    public class ATrackDeviceDefinitionAT1:ATrackDeviceDefinition
    {
        /// <summary>
        /// Each read builds a new Guid from the same literal. Because Guid compares by value, every
        /// read equals every earlier one. The AT1, AT1Pro and AT3 definitions each use a different
        /// literal, so their DefaultGuid values never match one another.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{8DDFD753-ECD2-4fb3-8A9F-53731AF75F43}"); }
        }
        /// <summary>
        /// Name carries Serialize but Description does not, although both return the same string.
        /// Changing one without the other makes them differ.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get { return "ATrack AT1"; }
        }
        public override string Description
        {
            get { return "ATrack AT1"; }
        }

        #region Private Methods
        /// <summary>
        /// Appends 38 entries in a fixed order and never reads, clears or deduplicates the list.
        /// Entries already in it stay in front, and a second call on the same list adds all 38
        /// again, giving 76. If retListEntries is null, the first Add throws a
        /// NullReferenceException before any field is recorded.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
                                                     List<DeviceFieldProperty> retListEntries)
        {
            // One local is reused for every field. Each assignment creates a new MessageField, so
            // the entries already added keep their own field and are unaffected by the next
            // reassignment.
            MessageField messageField;


            // Arguments are, in order: the field name, a second text (empty here), the namespace
            // passed in, the CLR value type and a unit. Numeric values are declared as Double,
            // including counters such as this one and SatelliteCount.
            messageField = new MessageField("ReportID", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // OdometerAcc is declared in meters, so its values are expected in that unit.
            messageField = new MessageField("OdometerAcc", "", deviceNamespace, typeof(Double), Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("HDOP", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // Ignition, the inputs and the outputs are bool fields with Unit.BOOLEAN. Every entry
            // up to EngineRPM is added with true as the second DeviceFieldProperty argument.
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

            // AnalogInput1 is one of four Double fields in volts, along with MainPower,
            // BackupBattery and AV1.
            messageField = new MessageField("AnalogInput1", "", deviceNamespace, typeof(Double), Unit.VOLT);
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

            // MaxSpeed is declared in meters per second, not in any other speed unit.
            messageField = new MessageField("MaxSpeed", "", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            messageField = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // MCC, MNC and LAC are the only three fields whose second text is non-empty. It spells
            // out what the abbreviation stands for.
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

            // Report101 through Report105 and Report121 through Report125 are the only ten entries
            // added with false as the second DeviceFieldProperty argument. The other 28 pass true.
            // Any new Report field needs that flag chosen in the same way.
            messageField = new MessageField("Report101", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField,false));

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

            // Motion comes after the Report block and goes back to passing true.
            messageField = new MessageField("Motion", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));

            // DriverID is the only string-typed field and the last entry appended, so it ends up
            // at the tail of the list.
            messageField = new MessageField("DriverID", "", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
        }

        #endregion
    }
}
