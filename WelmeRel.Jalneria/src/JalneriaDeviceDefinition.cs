/*
 * Base definition shared by the Jalneria device types. It registers the extra message fields,
 * tells which gate commands go over SMS or over TCP, and maps two device fields onto
 * default-namespace fields. Subclasses must supply the protocol version and may override
 * CustomInputs, which does nothing here.
 */
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Message;
using Privitix.Geo;
using WelmeRel.Online.Command;
using Privitix.Serialization;

namespace WelmeRel.Jalneria
{
	public abstract class JalneriaDeviceDefinition : DeviceDefinition
	{
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
		{
			MessageField field = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			// HDOP and LowBattery are passed true as the second argument, while the three alarm
			// fields are passed false.
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("LowBattery", "Low Battery", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("Movement", "Movement alarm", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("Geofence", "Geofence alarm", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("GpsBlind", "GPS blind area", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(field, false));
		}

		protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
		{
			DeviceDefinitionCommandProperty? prop = null;
			// Only _GprsSettings (sent by SMS) and _ReadLog (sent by TCP) are registered; any
			// other command returns null.
			switch (gateCommand.Name)
			{
				case "_GprsSettings":
					prop = new DeviceDefinitionCommandProperty(gateCommand.Name, "sms");
					break;
				case "_ReadLog":
					prop = new DeviceDefinitionCommandProperty(gateCommand.Name, "tcp");
					break;
				default:
					break;

			}
			return prop;
		}

		protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
		{
			// For devices that predates the default field mapper, add a field mapper entry that simulates the device default field mapper.

			MessageFieldDictionaryEntry? entry = null;
			MessageNamespace mns = MessageNamespace.GetDefaultNamespace();
			MessageFieldReader reader = MessageFieldReader.GetReader();

			// Only LowBattery and Ignition get an entry, and other fields return null. The named
			// default field must exist, because .Value on an empty result throws.
			switch (inField.Name)
			{
				case "LowBattery":
					entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Low Battery", mns).Value, true);
					break;
				case "Ignition":
					entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Ignition", mns).Value, true);
					break;
			}

			return entry;
		}

		public virtual void CustomInputs(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
		{
		}

		[Serialize]
		public override string DeviceIdentifierLabel
		{
			get { return "ID"; }
		}

		protected override string NamespaceName
		{
			get { return "Jalneria"; }
		}

		public abstract JalneriaProtocolVersion ProtocolVersion { get; }
	}
}
