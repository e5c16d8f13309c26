/*
 * Describes the FM4100 tracker in the NmeaPipe namespace while deriving from TelDeviceDefinition
 * of the Jalterex namespace. A fixed GUID, name and description identify the device type.
 * InstallMessageFields fills the caller's list with 41 named fields plus 20 geozone flags, 61 in
 * all, covering inputs, power, temperature, CAN channels, iButton values and movement. It does not
 * override InstallDefaultMapperEntryFor, but it turns on odometer support, and
 * OdometerDeltaSignals names the VirtualOdometer field installed here as its delta signal.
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
  /// <summary>
  /// The Loadable description, Name and Description are three separate literals with the same text,
  /// so a rename has to touch all three.
  /// </summary>
  [Serialize]
  [Loadable(Description = "Jalterex FM4100", Installable = true)]
  public class FM4100DeviceDefinition : WelmeRel.Jalterex.TelDeviceDefinition
  {
    [Serialize()]
    public override Guid DefaultGuid
    {
      // This GUID differs from those of the AT1000 and GH1201 definitions, and it must stay fixed
      // because it identifies the device type.
      get { return new Guid("{1BFE245C-3E4D-4783-A235-1E56DA6C1F14}"); }
    }
    [Serialize()]
    public override string Name
    {
      get { return "Jalterex FM4100"; }
    }
    public override string Description
    {
      get { return "Jalterex FM4100"; }
    }

    /// <summary>
    /// Builds every field in deviceNamespace with a type and a unit. Inputs, voltages, counters and
    /// channels are doubles, status flags are bools, and the two iButton values are strings. The
    /// order of the Add calls sets the order of the list.
    /// </summary>
    protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace,
                                                 System.Collections.Generic.List<WelmeRel.Online.Directory.DeviceFieldProperty> listFields)
    {
      MessageField field;
      field = new MessageField("DigitalInput1", "Digital input status 1",
                              deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("DigitalInput2", "Digital input status 2",
      deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("DigitalInput3", "Digital input status 3",
      deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("DigitalInput4", "Digital input status 4",
      deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("AnalogInput1", "Analog input 1",
      deviceNamespace, typeof(double), Privitix.Unit.VOLT);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("AnalogInput2", "Analog input 2",
      deviceNamespace, typeof(double), Privitix.Unit.VOLT);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("AnalogInput3", "Analog input 3",
      deviceNamespace, typeof(double), Privitix.Unit.VOLT);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("AnalogInput4", "Analog input 4",
      deviceNamespace, typeof(double), Privitix.Unit.VOLT);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("CurrentProfile", "Profile number",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("PowerSupplyVoltage", "Power supply voltage",
      deviceNamespace, typeof(double), Privitix.Unit.VOLT);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("BatteryVoltage", "Battery voltage",
      deviceNamespace, typeof(double), Privitix.Unit.VOLT);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("BatteryCurrent", "Battery current in Ampare",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      // GpsPower is typed double even though its description names only two states, 0 and 1, and
      // the short-circuit condition also has its own bool field, GpsShortcut, just below.
      field = new MessageField("GpsPower", "States: 0 – short circ., 1 – connected",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("GpsShortcut", "",
      deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("PcbTemperature", "PCB temperature (70)",
      deviceNamespace, typeof(double), Privitix.Unit.DEGREE);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      // Each temperature sensor has a matching bool flag further down. Sensor1 carries no digit,
      // so TemperatureSensor pairs with TemperatureSensor_Valid and TemperatureSensor2 pairs with
      // TemperatureSensor2_Valid.
      field = new MessageField("TemperatureSensor", "Temperature sensor1 (72)",
      deviceNamespace, typeof(double), Privitix.Unit.DEGREE);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("TemperatureSensor2", "Temperature sensor2 (73)",
      deviceNamespace, typeof(double), Privitix.Unit.DEGREE);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      field = new MessageField("TemperatureSensor3", "Temperature sensor3 (74)",
      deviceNamespace, typeof(double), Privitix.Unit.DEGREE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("TemperatureSensor_Valid", "",
      deviceNamespace, typeof(bool), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("TemperatureSensor2_Valid", "",
      deviceNamespace, typeof(bool), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("TemperatureSensor3_Valid", "",
      deviceNamespace, typeof(bool), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      // FuelCounter and VirtualOdometer are the only two fields in this list added with false as
      // the second DeviceFieldProperty argument; every other field passes true.
      field = new MessageField("FuelCounter", "Difference of generated impulses on two signal lines",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, false));


      field = new MessageField("SatelliteCount", "Number of satellites used in fix",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("Priority", "Data priority",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      // The ten CAN channels, CAN0 to CAN9, are written out one by one as unitless doubles rather
      // than built in a loop like the geozones.
      field = new MessageField("CAN0", "CAN channel 0",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CAN1", "CAN channel 1",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CAN2", "CAN channel 2",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CAN3", "CAN channel 3",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CAN4", "CAN channel 4",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CAN5", "CAN channel 5",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CAN6", "CAN channel 6",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CAN7", "CAN channel 7",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CAN8", "CAN channel 8",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CAN9", "CAN channel 9",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));
      
      // IButton and IButton_Reverse share one description and are both strings, and
      // IButton_Connected is the matching bool flag.
      field = new MessageField("IButton", "IButton in hex format",
      deviceNamespace, typeof(string), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("IButton_Reverse", "IButton in hex format",
      deviceNamespace, typeof(string), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("IButton_Connected", "",
      deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));

      // This name must match the literal returned by OdometerDeltaSignals exactly. Its unit is
      // meters.
      field = new MessageField("VirtualOdometer", "Virtual Odometer",
      deviceNamespace, typeof(double), Privitix.Unit.METER);
      listFields.Add(new DeviceFieldProperty(field, false));

        field = new MessageField("Movement", "Movement",
      deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("Accelerometer", "",
      deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      // Adds twenty bool flags whose names carry a two-digit zone number. The {0:00} format pads 1
      // to Geozone01 and leaves 20 as Geozone20, so the names sort in zone order as text. A value
      // of 100 or more would produce a three-digit name.
      for(int iZone = 1; iZone <= 20; iZone ++)
      {
        field = new MessageField(String.Format("Geozone{0:00}", iZone), "",
        deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
        listFields.Add(new DeviceFieldProperty(field, true));
      }
    }

    [Serialize()]
    public override bool SupportsOdometer
    {
      // A constant true, serialized with the definition, which marks this device type as
      // supporting an odometer.
      get { return true; }
    }

    [Serialize()]
    public override string[] OdometerDeltaSignals
    {
      // Builds a new one-element array on every get, so a caller that changes the returned array
      // does not affect later reads.
      get
      {
          return new string[]{ "VirtualOdometer" };
      }
    }

  }
}
