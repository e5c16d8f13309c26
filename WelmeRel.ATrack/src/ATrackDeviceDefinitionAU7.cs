/*
 * Describes the AU7 model as a serializable, installable device definition built on
 * ATrackDeviceDefinitionWithCamera, with a fixed GUID and name, an extra boolean meta field, and
 * its own message-field list. Compared with AU5 it adds Input4–5, Output4, AnalogInput2–3,
 * EngineOn, AV1 and the Temperature1 fields, and it leaves out MainPowerLost, HomeNetwork, Motion
 * and Impact. Upgrade also runs a one-time database cleanup, but only when the recorded old
 * version is exactly 3.1.0.5327. That cleanup goes through a private DAO, which deletes the links
 * between seven named message fields and AU7 device definitions before the base upgrade runs.
 */
namespace WelmeRel.ATrack
{
    using UnitType = Privitix.Unit;
    using System;
    using Privitix.DAO;
    using Privitix.Message;
    using Privitix.Reflection;
    using Privitix.Scripting;
    using Privitix.Serialization;
    using WelmeRel;
    using WelmeRel.Online;
    using WelmeRel.Online.Directory;
    using System.Collections.Generic;

    /// <summary>
    /// These attributes work as in the AU5 definition; the Loadable description and the Name and
    /// Description getters all carry the same text.
    /// </summary>
    [Serialize]
    [Loadable(Description = "ATrack AU7", Installable = true)]
    public class ATrackDeviceDefinitionAU7 : ATrackDeviceDefinitionWithCamera
    {

        [Serialize]
        override public Guid DefaultGuid
        {
            get
            {

                // The Guid is parsed from a constant literal on every call, so it is the same for
                // all instances and distinct from the AU5 definition's value.
                return new System.Guid("{75AB9255-AA3A-4016-9A19-157AA720BAB7}");
            }
        }

        /// <summary>
        /// The name of the interpreter.
        /// </summary>
        [Serialize]
        override public string Name
        {
            get
            {
                // Name and Description return identical literals held separately, so a rename has
                // to change both getters and the Loadable attribute.
                return "ATrack AU7";
            }
        }

        /// <summary>
        /// A short description of the interpreter.
        /// </summary>
        override public string Description
        {
            get
            {
                return "ATrack AU7";
            }
        }

        protected override void SetDefaultMetaFields(List<DeviceDefinitionMetaField> listMetaFields)
        {
            // The Iridium meta field is added before base.SetDefaultMetaFields runs, so it comes
            // ahead of the base class's entries in the list; it is typed Boolean with a default
            // value of false.
            listMetaFields.Add(new DeviceDefinitionMetaField("Enable Iridium Communication", typeof(Boolean), false));
            // The base call must stay, otherwise the meta fields the base class contributes would
            // be lost for AU7.
            base.SetDefaultMetaFields(listMetaFields);
        }


        /// <summary>
        /// Installs the device message fields.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // As in AU5, one variable is reused, and each field is wrapped and added before the
            // next assignment, so no two entries share a MessageField.
            MessageField field;

            // Every field passes true as the DeviceFieldProperty flag except the fifteen Report
            // fields further down, which pass false.
            field = new MessageField("ReportID", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), UnitType.METER);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("HDOP", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Ignition", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input0", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input1", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input2", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input3", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // AU7 extends the digital inputs to Input0 through Input5, where AU5 stops at Input3.
            field = new MessageField("Input4", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input5", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Output1", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Output2", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Output3", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Output4 is present only here; AU5 declares Output1 to Output3.
            field = new MessageField("Output4", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AnalogInput1", "", deviceNamespace, typeof(double), UnitType.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // AnalogInput2 and AnalogInput3 follow AnalogInput1 and share its volt unit.
            field = new MessageField("AnalogInput2", "", deviceNamespace, typeof(double), UnitType.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AnalogInput3", "", deviceNamespace, typeof(double), UnitType.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("DriverID", "", deviceNamespace, typeof(string), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // EngineOn is a bool field kept separate from Ignition; both are listed, and neither
            // depends on the other in this method.
            field = new MessageField("EngineOn", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("SatelliteCount", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("MainPower", "", deviceNamespace, typeof(double), UnitType.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BackupBattery", "", deviceNamespace, typeof(double), UnitType.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("PulseCount", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // AV1 is another volt-valued reading, with no description text.
            field = new MessageField("AV1", "", deviceNamespace, typeof(double), UnitType.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("MaxSpeed", "", deviceNamespace, typeof(double), UnitType.METER_PER_SECOND);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // MCC, MNC and LAC are the only fields with a non-empty description.
            field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("CellID", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("RXLEV", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("GsmStatus", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(bool), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("EngineRPM", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // The Report fields, numbered 101–105, 121–125 and 141–145, are the only ones added
            // with false.
            field = new MessageField("Report101", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report102", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report103", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report104", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report105", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report121", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report122", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report123", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report124", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report125", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report141", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report142", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report143", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report144", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report145", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            // Temperature1 uses the DEGREE unit and is paired with Temp1_Disconnected, so a
            // consumer can tell a missing sensor apart from a real reading; these two are the last
            // fields added.
            field = new MessageField("Temperature1", "", deviceNamespace, typeof(double), UnitType.DEGREE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Temp1_Disconnected", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
        }





        /// <summary>
        /// Upgrade to the given version.
        /// </summary>
        /// <param name="typeInfo">Detailed information about this object.</param>
        public override void Upgrade(LoadableType typeInfo)
        {
            // The comparison is an exact string match, so only an install upgrading from precisely
            // 3.1.0.5327 runs the cleanup; any other old version, whether earlier or later, skips
            // straight to the base upgrade.
            if (typeInfo.OldVersion == "3.1.0.5327")
            {
                // The DAO is created only inside this branch, so other upgrade paths never touch
                // the database here.
                UpgradeDAO upgrade = new UpgradeDAO();
                upgrade.UpgradeFrom5327();
            }

            // The base upgrade runs on every path and after the cleanup, so base logic sees the
            // AU7 field links already removed.
            base.Upgrade(typeInfo);
        } //Upgrade


        /// <summary>Data access objects</summary>
        private class UpgradeDAO : DAOBase
        {
            /// <summary>
            /// Constructor used for this DAO.
            /// </summary>
            public UpgradeDAO()
                : base(null)
            {
            } //UpgradeDAO


            /// <summary>
            /// Upgrades from version 3.1.0.5327.
            /// </summary>
            public void UpgradeFrom5327()
            {
                // Deletes dictionary entries for the seven named fields, but only in dictionaries
                // linked to a device definition whose bo_type is this class's full type name.
                // Renaming the class or namespace would stop this match, and none of the seven
                // names appears in the current InstallMessageFields list.
                ExecuteNonQuery("DELETE FROM msg_field_dictionary_entry WHERE in_msg_field_id IN (SELECT msg_field_id FROM msg_field WHERE name in ('MassAirFlowRate', 'EngineLoad', 'ThrottlePosition', 'EngineCoolantTemperature', 'FuelLevelPercent', 'MIL', 'FuelUsed')) AND msg_field_dict_id IN (SELECT DISTINCT msg_field_dict_id FROM device_def_msg_field_dictionary WHERE dev_def_id IN (SELECT dev_def_id FROM device_def WHERE bo_type = 'WelmeRel.ATrack.ATrackDeviceDefinitionAU7'));");

                // Removes the same seven fields' device_def_field links for AU7 definitions; the
                // msg_field rows themselves are left in place, so other device types that use
                // those names are not affected.
                ExecuteNonQuery("DELETE FROM device_def_field WHERE msg_field_id IN (SELECT msg_field_id FROM msg_field WHERE name in ('MassAirFlowRate', 'EngineLoad', 'ThrottlePosition', 'EngineCoolantTemperature', 'FuelLevelPercent', 'MIL', 'FuelUsed')) AND dev_def_id IN (SELECT dev_def_id FROM device_def WHERE bo_type = 'WelmeRel.ATrack.ATrackDeviceDefinitionAU7')");
            } //UpgradeFrom5327
        } //UpgradeDAO
    } //ATrackDeviceDefinitionAU7
}
