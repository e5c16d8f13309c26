/*
 * Builds the message field list shared by the Aplicom devices that derive from this class, such as
 * the A1 and A9 definitions. InstallMessageFields appends one field per reported value, each in
 * the device namespace with a value type and unit, to the list passed in by the caller; the mapper
 * in AplicomDeviceDefinition then links the IGN field to the common Ignition field.
 */
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Directory;
using static Privitix.Unit;

namespace WelmeRel.Aplicom
{
	public abstract class AplicomDProtocolDeviceDefinition : AplicomDeviceDefinition
	{
		protected AplicomDProtocolDeviceDefinition()
		{
		}

		/// <summary>
		/// Appends to listFields without clearing it, so entries already present stay ahead of
		/// these. A fresh MessageField is made for each entry, and the single local is only reused
		/// as a variable. Most entries pass true as the second DeviceFieldProperty argument; the
		/// iButton event and the four harsh braking and acceleration entries pass false.
		/// </summary>
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
		{
			// Event identifiers and their data are plain doubles with no unit.
			MessageField field = new MessageField("EventID", "", deviceNamespace, typeof(double), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("EventData", "", deviceNamespace, typeof(double), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			// The six digital inputs, ignition and two outputs are booleans with the BOOLEAN unit.
			field = new MessageField("DigitalInput1", "", deviceNamespace, typeof(bool), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("DigitalInput2", "", deviceNamespace, typeof(bool), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("DigitalInput3", "", deviceNamespace, typeof(bool), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("DigitalInput4", "", deviceNamespace, typeof(bool), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("DigitalInput5", "", deviceNamespace, typeof(bool), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("DigitalInput6", "", deviceNamespace, typeof(bool), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field, true));

			// This name must stay IGN, because InstallDefaultMapperEntryFor matches on it to map
			// the field onto the default Ignition field.
			field = new MessageField("IGN", "", deviceNamespace, typeof(bool), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("Output1", "", deviceNamespace, typeof(bool), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("Output2", "", deviceNamespace, typeof(bool), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("DLKP", "", deviceNamespace, typeof(double), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			// The four analog inputs carry voltages, as do MainPower and ExtBattery below.
			field = new MessageField("AnalogInput1", "", deviceNamespace, typeof(double), VOLT);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("AnalogInput2", "", deviceNamespace, typeof(double), VOLT);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("AnalogInput3", "", deviceNamespace, typeof(double), VOLT);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("AnalogInput4", "", deviceNamespace, typeof(double), VOLT);
			listFields.Add(new DeviceFieldProperty(field, true));

			// Pulse rates and counters come in pairs, one pair per pulse input, without a unit.
			field = new MessageField("PulseRate1", "", deviceNamespace, typeof(double), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("PulseCounter1", "", deviceNamespace, typeof(double), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("PulseRate2", "", deviceNamespace, typeof(double), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("PulseCounter2", "", deviceNamespace, typeof(double), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			// Trip distances and altitude are in meters.
			field = new MessageField("Trip1Distance", "", deviceNamespace, typeof(double), METER);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("Trip2Distance", "", deviceNamespace, typeof(double), METER);
			listFields.Add(new DeviceFieldProperty(field, true));

			// Altitude and IButton are the only fields here given a description; the rest pass an
			// empty string.
			field = new MessageField("Altitude", "Altitude", deviceNamespace, typeof(double), METER);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("SnapshotCounter", "", deviceNamespace, typeof(double), METER);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("MainPower", "", deviceNamespace, typeof(double), VOLT);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("ExtBattery", "", deviceNamespace, typeof(double), VOLT);
			listFields.Add(new DeviceFieldProperty(field, true));

			// The iButton value is the only string field, and its description says it holds hex
			// text.
			field = new MessageField("IButton", "IButton in hex format", deviceNamespace, typeof(string), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("InputChanged", "", deviceNamespace, typeof(double), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			// Several boolean flags from here on use the NONE unit rather than BOOLEAN.
			field = new MessageField("IButtonEvent", "", deviceNamespace, typeof(bool), NONE);
			listFields.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("Software", "", deviceNamespace, typeof(bool), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("Movement", "", deviceNamespace, typeof(bool), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("SpeedLimit", "", deviceNamespace, typeof(bool), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			// Each harsh event has a numeric value field next to its boolean flag.
			field = new MessageField("HarshBreakingValue", "", deviceNamespace, typeof(double), NONE);
			listFields.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("HarshBreaking", "", deviceNamespace, typeof(bool), NONE);
			listFields.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("HarshAccelerationValue", "", deviceNamespace, typeof(double), NONE);
			listFields.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(bool), NONE);
			listFields.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("PosFix", "", deviceNamespace, typeof(bool), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("CurrFx", "", deviceNamespace, typeof(bool), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("SatelitesCount", "", deviceNamespace, typeof(double), NONE);
			listFields.Add(new DeviceFieldProperty(field, true));
		}
	}
}
