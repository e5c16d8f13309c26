/*
 * Describes the AT1000 tracker to the directory through overrides of TelDeviceDefinition members.
 * A fixed GUID, name and description identify the device type. InstallMessageFields fills the
 * caller's list with the fields this device's messages carry, built in the device namespace the
 * caller passes in. InstallDefaultMapperEntryFor is asked about one of those fields at a time and
 * links only SOS and CriticalBattery to fields of the default namespace.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;
using WelmeRel.Online.Directory;

namespace WelmeRel.Jalterex
{
  /// <summary>
  /// Loadable carries the description shown for this type and flags it as installable, while
  /// Serialize marks the class and its tagged properties for serialization.
  /// </summary>
  [Serialize]
  [Loadable(Description = "Jalterex AT1000", Installable = true)]
  public class AT1000DeviceDefinition : TelDeviceDefinition
  {
    [Serialize()]
    public override Guid DefaultGuid
    {
      // The GUID literal is rebuilt on each get but always yields the same value, which identifies
      // this device type, so it must stay unchanged and distinct from the GUIDs of the other
      // definitions.
      get { return new Guid("{5BB8B47F-1EB0-4ab2-9A81-1EAA1E06C95C}"); }
    }
    [Serialize()]
    public override string Name
    {
      get { return "Jalterex AT1000"; }
    }
    public override string Description
    {
      get { return "Jalterex AT1000"; }
    }

    /// <summary>
    /// Appends fifteen fields in a fixed order, with numeric readings typed double and state flags
    /// typed bool, and each is added with true as the second DeviceFieldProperty argument. The
    /// field variable is reused, so each MessageField is wrapped and added before the next one is
    /// created.
    /// </summary>
    protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace,
                                                 System.Collections.Generic.List<WelmeRel.Online.Directory.DeviceFieldProperty> listFields)
    {
      MessageField field;
      field = new MessageField("BatteryLevel", "(0 to 100%) battery level",
                               deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("BatteryResistance", "Ohms",
                               deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("AnalogInput1", "Analog input 1",
                               deviceNamespace, typeof(double), Privitix.Unit.VOLT);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5",
                               deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CurrentProfile", "Profile number",
                               deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      // SOS and CriticalBattery are matched as string literals in InstallDefaultMapperEntryFor
      // below, so renaming either field here silently drops its default mapping.
      field = new MessageField("SOS", "",
                               deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CriticalBattery", "",
                               deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("GpsTimeout", "",
                               deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("Movement", "",
                               deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("TemperatureSensor", "Temperature sensor1 (72)",
                               deviceNamespace, typeof(double), Privitix.Unit.DEGREE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("TemperatureSensor_Valid", "",
                               deviceNamespace, typeof(bool), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("OverLand", "",
                               deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("OverWater", "",
                               deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("CellID", "",
                               deviceNamespace, typeof(double), Privitix.Unit.NONE);
      listFields.Add(new DeviceFieldProperty(field, true));

      field = new MessageField("RoamingMode", "",
                               deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
      listFields.Add(new DeviceFieldProperty(field, true));
    }

    /// <summary>
    /// Returns the default-namespace counterpart for one device field, or null when it has none.
    /// Any name other than the two cases falls through the switch with entry still null. For
    /// example, the GpsTimeout field yields null, while CriticalBattery yields an entry built by
    /// defaultMapper.NewFieldEntry with true as its third argument.
    /// </summary>
    protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
    {
      MessageFieldDictionaryEntry? entry = null;
      // Get default WelmeRel namespace
      MessageNamespace defNamespace = MessageNamespace.GetDefaultNamespace();
      MessageFieldReader reader = MessageFieldReader.GetReader();
      switch (inField.Name)
      {
        // Get the default message field entry for each default field.
        case "SOS":
          // The lookup result's Value is read without a check, so the default namespace must hold
          // a field with exactly this name.
          entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("SOS", defNamespace).Value, true);
          break;
        case "CriticalBattery":
          // The device and default names differ here, so the match goes by the literal "Low
          // Battery" and not by the device field's own name.
          entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Low Battery", defNamespace).Value, true);
          break;
      }
      return entry;
    }

  }
}
