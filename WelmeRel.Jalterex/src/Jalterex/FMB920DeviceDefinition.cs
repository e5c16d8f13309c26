/*
 * Defines the Jalterex FMB920 as a loadable, installable device model: a constant GUID, a matching
 * name and description, and 25 message fields, each built in the namespace the caller passes and
 * wrapped with a true or false flag. When the previous version is 4.0.0.5172 or lower, Upgrade has
 * a private DAO run eight UPDATE statements that set save_changes_only = 0 for CrashDetection,
 * AxisX, AxisY and AxisZ, and only then runs the base upgrade. Those four are also four of the six
 * fields InstallMessageFields registers with false, so the field list and the SQL share exact
 * names that must stay in step.
 */
using System;
using System.Xml.Serialization;
using WelmeRel.Online.Directory;
using Privitix;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using WelmeRel.Online;

namespace WelmeRel.Jalterex
{
  /// <summary>
  /// Device definition for the Jalterex FMB920.
  /// </summary>
  [Loadable(Description = "Jalterex FMB920", Installable = true)]
    [Serialize]
  public class FMB920DeviceDefinition : TelDeviceDefinition
  {
      /// <summary>
      /// Built anew from the same braced string on each read, so every instance returns an equal
      /// value; each of the five models in these files has its own distinct GUID, so copying one
      /// into another class would give two definitions the same default.
      /// </summary>
      [Serialize]
      public override Guid DefaultGuid
      {
          get
          {
              return new Guid("{56F5BFA4-85B3-44F3-A3DD-542275985722}");
          }
      }

      /// <summary>
      /// Name of device
      /// </summary>
      [Serialize]
      public override string Name
      {
          // The upgrade SQL below finds this definition by the device_name 'Jalterex FMB920', so
          // renaming here also needs the queries changed to match.
          get { return "Jalterex FMB920"; }
      }

      /// <summary>
      /// Description of module
      /// </summary>
      public override string Description
      {
          // Returns the same text as Name and as the Loadable attribute's Description; the three
          // strings are separate copies, so a change to one does not carry over to the others.
          get { return "Jalterex FMB920"; }
      }

      /// <summary>
      /// Appends to the list it is given and never clears it, so entries already in listFields stay
      /// ahead of these 25, which are added in the order written; it does not call the base
      /// InstallMessageFields. The second DeviceFieldProperty argument is true for 19 fields and
      /// false for six: TripOdometer, TotalOdometer, AxisX, AxisY, AxisZ and CrashDetection.
      /// </summary>
      protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
      {
          // One variable is reused for every field, but each MessageField is added to the list
          // right after it is built, so reassigning it never drops an earlier field.
          MessageField msgField;

          msgField = new MessageField("Ignition", "Ignition", deviceNamespace, typeof(bool), Unit.BOOLEAN);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("Movement", "Movement", deviceNamespace, typeof(bool), Unit.BOOLEAN);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          // DataMode, GsmSignalStrength and SleepMode hold small codes (0 to 5, 1 to 5 and 0 to 2
          // per their descriptions) but are declared as double with Unit.NONE; nothing here limits
          // a value to those ranges.
          msgField = new MessageField("DataMode", "Data Mode from 0 to 5", deviceNamespace, typeof(double), Unit.NONE);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("GsmSignalStrength", "GSM signal strength from 1 to 5", deviceNamespace, typeof(double), Unit.NONE);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("SleepMode", "0 - no sleep, 1 - gps sleep, 2 - deep sleep", deviceNamespace, typeof(double), Unit.NONE);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          // GnnssStatus is used as spelled; field names are matched as exact strings, as the
          // upgrade SQL does for four of them, so a spelling change is a name change.
          msgField = new MessageField("GnnssStatus", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("PDOP", "", deviceNamespace, typeof(double), Unit.NONE);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("ExternalVoltage", "External voltage", deviceNamespace, typeof(double), Unit.VOLT);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("Speedometer", "Speedometer", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("CellID", "", deviceNamespace, typeof(double), Unit.NONE);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("LAC", "", deviceNamespace, typeof(double), Unit.NONE);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(double), Unit.VOLT);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("BatteryCurrent", "Battery charge current", deviceNamespace, typeof(double), Unit.NONE);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("OperatorCode", "Current Operator Code", deviceNamespace, typeof(double), Unit.NONE);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          // TripOdometer and TotalOdometer are the two false-flagged fields that the upgrade SQL
          // leaves alone; only the accelerometer axes and CrashDetection are touched there.
          msgField = new MessageField("TripOdometer", "", deviceNamespace, typeof(double), Unit.METER);
          listFields.Add(new DeviceFieldProperty(msgField, false));

          msgField = new MessageField("TotalOdometer", "Total odometer", deviceNamespace, typeof(double), Unit.METER);
          listFields.Add(new DeviceFieldProperty(msgField, false));

          msgField = new MessageField("DigitalInput1", "Digital input status 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
          listFields.Add(new DeviceFieldProperty(msgField, true));
          
          msgField = new MessageField("DigitalOutput1", "Digital output status 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("FuelUsedGPS", "Fuel used", deviceNamespace, typeof(double), Unit.LITER);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          msgField = new MessageField("AvarageFuelUse", "Avarage fuel use (liters / 100km)", deviceNamespace, typeof(double), Unit.LITER);
          listFields.Add(new DeviceFieldProperty(msgField, true));

          // AxisX, AxisY, AxisZ and CrashDetection are the four names Upgrade_4_0_0_5172 matches,
          // so renaming any of them here also means editing its pair of UPDATE statements.
          msgField = new MessageField("AxisX", "Accelerometer X axis", deviceNamespace, typeof(double), Unit.NONE);
          listFields.Add(new DeviceFieldProperty(msgField, false));

          msgField = new MessageField("AxisY", "Accelerometer Y axis", deviceNamespace, typeof(double), Unit.NONE);
          listFields.Add(new DeviceFieldProperty(msgField, false));

          msgField = new MessageField("AxisZ", "Accelerometer Z axis", deviceNamespace, typeof(double), Unit.NONE);
          listFields.Add(new DeviceFieldProperty(msgField, false));

          msgField = new MessageField("CrashDetection", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
          listFields.Add(new DeviceFieldProperty(msgField, false));
      }

      /// <summary>
      /// Parses typeInfo.OldVersion with System.Version, which throws if the string is null or not
      /// a valid version, so a bad value stops the upgrade before any SQL runs. The comparison is
      /// inclusive: 4.0.0.5172 and 4.0.0.5000 run the updates, 4.0.0.5173 and 4.1 do not, and a
      /// shorter string such as 4.0 counts as lower than 4.0.0.5172 because its missing parts
      /// compare as -1.
      /// </summary>
      public override void Upgrade(LoadableType typeInfo)
      {
          System.Version oldVersion = new System.Version(typeInfo.OldVersion);

          if (oldVersion <= new System.Version(4, 0, 0, 5172))
          {
              UpgradeDAO dao = new UpgradeDAO();
              dao.Upgrade_4_0_0_5172();
          }

          // The base upgrade is called after the version-specific SQL and for every old version;
          // if an UPDATE throws, control never reaches it.
          base.Upgrade(typeInfo);
      }

      /// <summary>
      /// Its only member besides the constructor is the one upgrade method, which calls
      /// ExecuteNonQuery inherited from DAOBase; nothing outside Upgrade can create it.
      /// </summary>
      private class UpgradeDAO : DAOBase
      {
          public UpgradeDAO() : base(null) { }

          /// <summary>
          /// Sets save_changes_only = 0 for CrashDetection and for AxisX, AxisY and AxisZ, but only
          /// for this model. Each field is changed in two places: the device definition field row
          /// and the message field dictionary entries linked to the definition. Rows are matched by
          /// field name within the 'Jalterex' namespace and by device_name 'Jalterex FMB920', so
          /// any rename breaks the matching. The updates are idempotent, so running them again
          /// leaves the same result.
          /// </summary>
          public void Upgrade_4_0_0_5172()
          {
              // Changed default value on crash detection.
              ExecuteNonQuery("UPDATE device_def_field SET save_changes_only = 0 WHERE msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Jalterex' AND mf.name IN ('CrashDetection')) AND dev_def_id IN (SELECT dev_def_id FROM device_def WHERE device_name = 'Jalterex FMB920')");
              // Second statement of the CrashDetection pair: it targets dictionary entries whose
              // in_msg_field_id is that field and whose dictionary is tied to an FMB920 definition
              // through device_def_msg_field_dictionary joined to device_def.
              ExecuteNonQuery("UPDATE msg_field_dictionary_entry SET save_changes_only = 0 WHERE in_msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Jalterex' AND mf.name IN ('CrashDetection')) AND msg_field_dict_id IN (SELECT msg_field_dict_id FROM device_def_msg_field_dictionary ddmfd INNER JOIN device_def dd ON ddmfd.dev_def_id = dd.dev_def_id WHERE dd.device_name = 'Jalterex FMB920')");

              // Changed default value on accelerometer x, y and z axis.
              ExecuteNonQuery("UPDATE device_def_field SET save_changes_only = 0 WHERE msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Jalterex' AND mf.name IN ('AxisX')) AND dev_def_id IN (SELECT dev_def_id FROM device_def WHERE device_name = 'Jalterex FMB920')");
              // Each axis gets its own pair with a one-name IN list; the two statements of a pair
              // differ only in the target table and in how they reach device_def.
              ExecuteNonQuery("UPDATE msg_field_dictionary_entry SET save_changes_only = 0 WHERE in_msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Jalterex' AND mf.name IN ('AxisX')) AND msg_field_dict_id IN (SELECT msg_field_dict_id FROM device_def_msg_field_dictionary ddmfd INNER JOIN device_def dd ON ddmfd.dev_def_id = dd.dev_def_id WHERE dd.device_name = 'Jalterex FMB920')");

              ExecuteNonQuery("UPDATE device_def_field SET save_changes_only = 0 WHERE msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Jalterex' AND mf.name IN ('AxisY')) AND dev_def_id IN (SELECT dev_def_id FROM device_def WHERE device_name = 'Jalterex FMB920')");
              ExecuteNonQuery("UPDATE msg_field_dictionary_entry SET save_changes_only = 0 WHERE in_msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Jalterex' AND mf.name IN ('AxisY')) AND msg_field_dict_id IN (SELECT msg_field_dict_id FROM device_def_msg_field_dictionary ddmfd INNER JOIN device_def dd ON ddmfd.dev_def_id = dd.dev_def_id WHERE dd.device_name = 'Jalterex FMB920')");
                
                // The AxisZ pair runs last; a throw from any earlier statement means these two are
                // never executed.
                ExecuteNonQuery("UPDATE device_def_field SET save_changes_only = 0 WHERE msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Jalterex' AND mf.name IN ('AxisZ')) AND dev_def_id IN (SELECT dev_def_id FROM device_def WHERE device_name = 'Jalterex FMB920')");
              ExecuteNonQuery("UPDATE msg_field_dictionary_entry SET save_changes_only = 0 WHERE in_msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Jalterex' AND mf.name IN ('AxisZ')) AND msg_field_dict_id IN (SELECT msg_field_dict_id FROM device_def_msg_field_dictionary ddmfd INNER JOIN device_def dd ON ddmfd.dev_def_id = dd.dev_def_id WHERE dd.device_name = 'Jalterex FMB920')");
          }
      }
  }
}
