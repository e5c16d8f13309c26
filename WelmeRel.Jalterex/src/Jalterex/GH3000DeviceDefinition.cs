/*
 * Defines the Jalterex GH3000 as a loadable, installable model on the GH base, so it keeps the
 * base's password support and default of 0000. Besides a constant GUID and matching name and
 * description, it lists 16 message fields in the caller's namespace: the 15 that MH2000 lists, in
 * the same order, plus OriginalSMS at the end.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Directory;

namespace WelmeRel.Jalterex
{
  /// <summary>
  /// Device definition for the Jalterex GH3000.
  /// </summary>
  [Loadable(Description = "Jalterex GH3000", Installable = true)]
  [Serialize]
  public class GH3000DeviceDefinition : GHDeviceDefinition
  {
    [Serialize]
    public override Guid DefaultGuid {
      get {
        // Distinct from the other models' GUIDs and rebuilt from the same string on each read.
        return new Guid("{0099B1F9-511A-4fdd-A2E7-FA6E830FA857}");
      }
    }

    /// <summary>
    /// Name of device
    /// </summary>
    [Serialize]
    public override string Name {
      get { return "Jalterex GH3000"; }
    }

    /// <summary>
    /// Description of module
    /// </summary>
    public override string Description {
      // Kept identical to Name and the Loadable description by hand.
      get { return "Jalterex GH3000"; }
    }

    /// <summary>
    /// Adds to listFields without clearing it and without calling the base method; a null list
    /// would throw on the first Add.
    /// </summary>
    protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
    {
        MessageField msgField;

        // SOS and OriginalSMS are the two fields flagged false; the other 14 are true.
        msgField = new MessageField("SOS", "Alarm point", deviceNamespace, typeof(bool), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, false));

        msgField = new MessageField("SatelliteCount", "Satellite count", deviceNamespace, typeof(double), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        // SignalQuality comes right after SatelliteCount here, ahead of the cell fields, unlike in
        // GH1202.
        msgField = new MessageField("SignalQuality", "Signal quality, range 0-31", deviceNamespace, typeof(double), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        msgField = new MessageField("CellID", "Cell ID", deviceNamespace, typeof(double), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        msgField = new MessageField("LAC", "", deviceNamespace, typeof(double), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        msgField = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        msgField = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        msgField = new MessageField("OperatorCode", "Operator code", deviceNamespace, typeof(double), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        msgField = new MessageField("BatteryLevel", "Battery level 0 to 100", deviceNamespace, typeof(double), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        msgField = new MessageField("UsbConnected", "USB connected", deviceNamespace, typeof(bool), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        // LiveTime holds seconds since the last reboot per its description, declared as a double
        // with Unit.NONE.
        msgField = new MessageField("LiveTime", "Device work time after last reboot (seconds).", deviceNamespace, typeof(double), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        msgField = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(double), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        msgField = new MessageField("VDOP", "VDOP", deviceNamespace, typeof(double), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        msgField = new MessageField("PDOP", "PDOP", deviceNamespace, typeof(double), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        msgField = new MessageField("Movement", "Movement", deviceNamespace, typeof(bool), Unit.BOOLEAN);
        listFields.Add(new DeviceFieldProperty(msgField, true));

        // OriginalSMS is the only string-typed field in these definitions; GH4000 declares it too,
        // while GH1202 and MH2000 do not.
        msgField = new MessageField("OriginalSMS", "", deviceNamespace, typeof(string), Unit.NONE);
        listFields.Add(new DeviceFieldProperty(msgField, false));
    }
  }
}
