using System;
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using Unit = Privitix.Unit;

namespace WelmeRel.VelvoTro
{
	/// <summary>
	/// Device definition of VelvoTro units: puts the fields that VelvoTroMsgApplication reports in
	/// the "VelvoTro" namespace (the protocol's StringID), so their reports can be stored.
	/// </summary>
	[Serialize]
	[Loadable(Description = "VelvoTro Generic", Installable = true)]
	public class VelvoTroDeviceDefinition : DeviceDefinition
	{
		/// <summary>
		/// The same GUID on every call; new Guid() would give a different one each time.
		/// </summary>
		[Serialize]
		public override Guid DefaultGuid
		{
			get { return new Guid("{1652C759-8D0F-4DAD-A2E6-B7AF63F69D36}"); }
		}

		[Serialize]
		public override string Name
		{
			get { return "VelvoTro Generic"; }
		}

		public override string Description
		{
			get { return "VelvoTro Generic"; }
		}

		protected override string NamespaceName
		{
			// The fields installed below are created in this namespace.
			get { return "VelvoTro"; }
		}

		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
		{
			// The unit sends its alerts only when they are raised, never cleared: every value is saved, and a
			// message without one clears it (as the Xexun alarms).
			listFields.Add(new DeviceFieldProperty(new MessageField("SOS", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), false));
			listFields.Add(new DeviceFieldProperty(new MessageField("Vibration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), false));
			listFields.Add(new DeviceFieldProperty(new MessageField("AlarmLink", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), false));
			listFields.Add(new DeviceFieldProperty(new MessageField("LowBattery", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), false));
			// This gives Input1 to Input6.
			for (int i = 1; i <= 6; i++)
			{
				listFields.Add(new DeviceFieldProperty(new MessageField("Input" + i, "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			}
			listFields.Add(new DeviceFieldProperty(new MessageField("Output1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("Output2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("PulseCounter", "", deviceNamespace, typeof(double), Unit.NONE), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("A2D_Voltage", "", deviceNamespace, typeof(double), Unit.VOLT), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("A2D_Temperature", "", deviceNamespace, typeof(double), Unit.CELCIUS), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("UnitType", "", deviceNamespace, typeof(double), Unit.NONE), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("UsingBattery", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Unit.VOLT), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("InternalTemp", "", deviceNamespace, typeof(double), Unit.CELCIUS), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("RFID_Attached", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("RFID_Detached", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("RFID", "", deviceNamespace, typeof(string), Unit.NONE), false));
			// This gives SensorTemp1 to SensorTemp8.
			for (int i = 1; i <= 8; i++)
			{
				listFields.Add(new DeviceFieldProperty(new MessageField("SensorTemp" + i, "", deviceNamespace, typeof(double), Unit.CELCIUS), true));
			}
			listFields.Add(new DeviceFieldProperty(new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("LAC", "", deviceNamespace, typeof(double), Unit.NONE), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("CellID", "", deviceNamespace, typeof(double), Unit.NONE), true));
			listFields.Add(new DeviceFieldProperty(new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(double), Unit.NONE), true));
		}

		protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
		{
			MessageFieldDictionaryEntry? result = null;
			// The fields mapped to are looked up in the default namespace, not in the VelvoTro
			// one.
			MessageNamespace mapNamespace = MessageNamespace.GetDefaultNamespace();
			MessageFieldReader mfReader = MessageFieldReader.GetReader();

			switch (inField.Name)
			{
				case "SOS":
					result = defaultMapper.NewFieldEntry(inField, mfReader.FindMessageField("SOS", mapNamespace).Value, true);
					break;
				case "LowBattery":
					// The default field is named "Low Battery", with a space, unlike the device's
					// "LowBattery".
					result = defaultMapper.NewFieldEntry(inField, mfReader.FindMessageField("Low Battery", mapNamespace).Value, true);
					break;
			}
			// Every field other than SOS and LowBattery gets no default mapping.
			return result;
		}

		/// <summary>
		/// No command of the gateway has a VelvoTro implementation.
		/// </summary>
		protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
		{
			return null;
		}
	}
}
