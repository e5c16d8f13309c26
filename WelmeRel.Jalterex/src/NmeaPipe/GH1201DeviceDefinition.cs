/*
 * Describes the GH1201 tracker, deriving from GHDeviceDefinition rather than TelDeviceDefinition.
 * A fixed GUID, name and description identify the device type. InstallMessageFields lists fourteen
 * fields covering an alarm point, satellite and GSM cell data, battery and USB state, uptime and
 * GPS precision values. DefaultDevicePassword is also overridden.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;
using WelmeRel.Online.Directory;
using WelmeRel.Jalterex;

namespace WelmeRel.NmeaPipe
{
  [Serialize]
  [Loadable(Description = "Jalterex GH1201", Installable = true)]
  public class GH1201DeviceDefinition : WelmeRel.Jalterex.GHDeviceDefinition
  {
    [Serialize()]
    public override Guid DefaultGuid
    {
      get { return new Guid("{EA7B0A10-2371-420e-B087-E857018B1694}"); }
    }
    [Serialize()]
    public override string Name
    {
      get { return "Jalterex GH1201"; }
    }
    public override string Description
    {
      get { return "Jalterex GH1201"; }
    }

    /// <summary>
    /// Adds each field to the caller's list in deviceNamespace, in the order written. Readings are
    /// doubles and states are bools, and every field, flags included, uses Unit.NONE.
    /// </summary>
    protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace,
                                                 System.Collections.Generic.List<WelmeRel.Online.Directory.DeviceFieldProperty> listFields)
    {
      MessageField field;

      // SOS is the only field here added with false as the second DeviceFieldProperty argument;
      // the other thirteen pass true.
      field = new MessageField("SOS", "Alarm point",
           deviceNamespace, typeof(bool), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, false));

      field = new MessageField("SatelliteCount", "Satellite count",
           deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      // The 0-31 range appears only in the description. Nothing in this definition checks or
      // limits it.
      field = new MessageField("SignalQuality", "Signal quality, range 0-31",
           deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CellID", "Cell ID",
           deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("LAC", "",
           deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("MCC", "Mobile Country Code",
           deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("MNC", "Mobile Network Code",
           deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("OperatorCode", "Operator code",
           deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("BatteryLevel", "Battery level 0 to 100",
           deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("UsbConnected", "USB connected",
           deviceNamespace, typeof(bool), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      // The seconds unit appears only in the description, because the field itself is declared
      // with Unit.NONE.
      field = new MessageField("LiveTime", "Device work time after last reboot (seconds).",
          deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      // HDOP, VDOP and PDOP are the horizontal, vertical and position dilution of precision of a
      // GPS fix, stored as unitless doubles.
      field = new MessageField("HDOP", "HDOP",
         deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("VDOP", "VDOP",
         deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("PDOP", "PDOP",
         deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));
    }

    /// <summary>
    /// Overrides the base default with a constant literal that every get returns unchanged. It is
    /// serialized with the definition like the identity properties.
    /// </summary>
    [Serialize()]
    //No password sent
    public override string DefaultDevicePassword
    {
      get { return ""; }
    } 
  }
}
