/*
 * Describes a wifi-only Android device type to the framework through overrides: its GUID, display
 * names, the eight message fields it installs in the WelmeRelDevice namespace, and default mapper
 * entries for the two battery fields. It also registers one command, supplies one default settings
 * profile, and lists the GUI inputs to require. The class holds no state. Each member returns a
 * constant or a newly built object, and the upgrade step defers entirely to the base class.
 */
using System;
using System.Collections.Generic;

using Privitix;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ReferenceDevice
{
	/// <summary>
	/// Same as the Android type but keyed on a different GUID, and it asks for an IMEI instead of
	/// an MSISDN.
	/// </summary>
	[Serialize(), LoadableAttribute(Description = "Android", Installable = true)]
	public class AndroidWifiDeviceDefinition : DeviceDefinition
	{
		[Serialize()]
		public override Guid DefaultGuid
		{
			// A new Guid is parsed from the same literal on every call, so the value is constant.
			// It differs from the Android type's GUID only in its first two hex digits, so the two
			// types stay distinct.
			get { return new Guid("{AAB2225B-0AA9-4E63-8BF0-8FA242E5C6D8}"); }
		}

		/// <summary>
		/// No upgrade steps of its own; only the base upgrade runs.
		/// </summary>
		public override void Upgrade(LoadableType typeInfo)
		{
			base.Upgrade(typeInfo);
		}

		[Serialize()]
		public override string Name
		{
			// This serialized Name and the Description below return the same text.
			get { return "Android Wifi Only"; }
		}


		public override string Description
		{
			get { return "Android Wifi Only"; }
		}

		/// <summary>
		/// Same mapping as the Android type; the voltage target name has a space in it.
		/// </summary>
		protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
		{
			// Any inField whose name is not one of the two cases keeps this null, so it gets no
			// default mapping.
			MessageFieldDictionaryEntry? result = null;

			MessageFieldReader reader = MessageFieldReader.GetReader();
			// Targets are looked up in the default namespace, not in the device namespace that
			// InstallMessageFields fills.
			MessageNamespace ns = MessageNamespace.GetDefaultNamespace();

			switch (inField.Name)
			{
				case "BatteryLevel":
					// Source and target share the name BatteryLevel. Only the namespace differs.
					result = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("BatteryLevel", ns).Value, true);
					break;
				case "BatteryVoltage":
					// Because the source name has no space and the target name does, renaming
					// either field breaks this lookup.
					result = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Battery Voltage", ns).Value, true); ;
					break;
			}

			return result;
		}

		/// <summary>
		/// This list must match the Android type, because both use the WelmeRelDevice namespace.
		/// </summary>
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
		{
			// Every field here is added with true. Charging is the only bool. The others are
			// double, and all use Unit.NONE.
			MessageField field = new MessageField("BatteryLevel", "Battery level percentage", deviceNamespace, typeof(double), Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(double), Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("Accuracy", "Accuracy of position", deviceNamespace, typeof(double), Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("Charging", "Attached to external power", deviceNamespace, typeof(bool), Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("MCC", "MCC", deviceNamespace, typeof(double), Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("MNC", "MNC", deviceNamespace, typeof(double), Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("LAC", "LAC", deviceNamespace, typeof(double), Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("CellID", "CellID", deviceNamespace, typeof(double), Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));
		}

		/// <summary>
		/// Only this type overrides the identifier label in the code shown, so its devices show
		/// "App ID" where the Android type keeps the base label.
		/// </summary>
		public override string DeviceIdentifierLabel
		{
			get
			{
				return "App ID";
			}
		}

		protected override string NamespaceName
		{
			get { return "WelmeRelDevice"; }
		}

		protected override string ProtocolID
		{
			get { return "WelmeRel"; }
		}

		/// <summary>
		/// Only _SendNotification is registered, over tcp.
		/// </summary>
		protected override DeviceDefinitionCommandProperty? RegisterCommad(Online.Command.GateCmd gateCommand)
		{
			// The match on gateCommand.Name is exact and case-sensitive.
			DeviceDefinitionCommandProperty? result = null;

			switch (gateCommand.Name)
			{
				case "_SendNotification":
					// Only tcp is offered here, while the external server type allows tcp or http
					// for its command.
					result = new DeviceDefinitionCommandProperty(gateCommand.Name, "tcp");
					break;
			}

			return result;
		}


		[Serialize()]
		public override bool SupportsOdometer
		{
			get { return false; }
		}

		[Serialize()]
		public override bool SupportsPairingService
		{
			get { return true; }
		}

		[Serialize()]
		public override bool SupportsSettingsProfiles
		{
			get { return true; }
		}

		/// <summary>
		/// Same template as the Android type; [DeviceImei] is filled in per device.
		/// </summary>
		public override IEnumerable<ProfileViewObject> SupplyDefaultSettingsProfiles()
		{
			List<ProfileViewObject> result = new List<ProfileViewObject>();

			{
				// The braces only limit the scope of vo. The list ends up with exactly one
				// profile.
				ProfileViewObject vo = new ProfileViewObject();
				vo.Name = "General";
				// Because the Android type builds an identical template, an edit to one string
				// should be mirrored in the other.
				vo.Template = "$FRCMD,[DeviceImei],_SetProfile,Nmea,6[0x0D][0x0A]" +
					"$FRVAL,Id,1[0x0D][0x0A]" +
					"$FRVAL,Name,General[0x0D][0x0A]" +
					"$FRVAL,TrackerInterval,60[0x0D][0x0A]" +
					"$FRVAL,TrackerDistance,400[0x0D][0x0A]" +
					"$FRVAL,TrackerDirectionChange,30[0x0D][0x0A]" +
					"$FRVAL,UploadInterval,0[0x0D][0x0A]";

				// The profile uses tcp, the same transport as the registered command.
				vo.Transport = "tcp";
				result.Add(vo);
			}


			// A new list is built on each call, so a caller that changes it does not affect later
			// calls.
			return result;
		}

		[Serialize()]
		public override bool SupportDeviceMapper
		{
			get { return true; }
		}

		[Serialize()]
		public override IEnumerable<string> RequireGuiInput
		{
			get
			{
				// A new array is returned on every read. IMEI takes the place of the Android
				// type's MSISDN.
				return new string[] { "NAME", "IMEI" };
			}
		}
	}
}
