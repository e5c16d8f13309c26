/*
 * Describes the Android device type: its fixed identity and names, the eight device message fields
 * it installs, default mappings for two of them, the one command it registers, a default settings
 * profile and the GUI inputs it requires. Upgrade runs the nested DAO's SQL steps for older
 * installed versions and then hands over to the base upgrade. The eight field names in
 * InstallMessageFields are the same names the first upgrade step matches in the 'WelmeRelDevice'
 * namespace, which is what NamespaceName returns.
 */
using System;
using System.Collections.Generic;

using Privitix;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.DAO;

namespace WelmeRel.Online.Directory.ReferenceDevice
{
	[Serialize(), LoadableAttribute(Description="Android", Installable=true)]
	public class AndroidDeviceDefinition : DeviceDefinition
	{
		[Serialize()]
		public override Guid DefaultGuid
		{
			// Fixed identity; Update_4_0_0_3423 writes the same value in lowercase into the
			// device_def rows of this type.
			get { return new Guid("{ABB2225B-0AA9-4E63-8BF0-8FA242E5C6D8}"); }
		}

		/// <summary>
		/// Runs raw SQL for version upgrades; its base is constructed with null.
		/// </summary>
		private class UpgradeDAO : DAOBase
		{
			public UpgradeDAO()
				:base(null)
			{

			}

			/// <summary>
			/// Sets save_changes_only = 1 on both the device field definitions and the field
			/// dictionary entries for the eight fields of the 'WelmeRelDevice' namespace; both
			/// statements use the same name list, which must stay in step with
			/// InstallMessageFields.
			/// </summary>
			public void Upgrade_4_0_0_2757()
			{
				ExecuteNonQuery("UPDATE device_def_field SET save_changes_only = 1 " +
				"WHERE msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf " +
				"INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'WelmeRelDevice' " +
				"AND mf.name  IN ('BatteryLevel', 'BatteryVoltage', 'Accuracy', 'Charging', 'MCC', " +
				"'MNC', 'LAC', 'CellID'))");

				ExecuteNonQuery("UPDATE msg_field_dictionary_entry SET save_changes_only = 1 " +
				"WHERE in_msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf " +
				"INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'WelmeRelDevice' " +
				"AND mf.name IN ('BatteryLevel', 'BatteryVoltage', 'Accuracy', 'Charging', 'MCC', " +
				"'MNC', 'LAC', 'CellID'))");
			}

			public void Update_4_0_0_3423()
			{
				// Rows are matched by this class's full type name, so renaming or moving the class
				// changes which rows are touched.
				ExecuteNonQuery("UPDATE device_def SET guid='abb2225b-0aa9-4e63-8bf0-8fa242e5c6d8' WHERE bo_type='" + typeof(AndroidDeviceDefinition).FullName + "'");
			}
		}

		public override void Upgrade(LoadableType typeInfo)
		{
			// The Version(string) constructor throws on a string it cannot parse.
			Version oldVersion = new Version(typeInfo.OldVersion);

			// Each step is an independent check, in ascending order: an old version of 4.0.0.2000
			// runs both, 4.0.0.3000 runs only the second, and 4.0.0.3423 or newer runs neither.
			if (oldVersion < new Version(4,0,0,2757))
			{
				UpgradeDAO dao = new UpgradeDAO();
				dao.Upgrade_4_0_0_2757();
			}

			if (oldVersion < new Version(4, 0, 0, 3423))
			{
				UpgradeDAO dao = new UpgradeDAO();
				dao.Update_4_0_0_3423();
			}

			// The base upgrade runs last, after this type's own SQL.
			base.Upgrade(typeInfo);
		}
		

		[Serialize()]
		public override string Name
		{
			get { return "Android"; }
		}

		
		public override string Description
		{
			get { return "Android"; }
		}

		protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
		{
			MessageFieldDictionaryEntry? result = null;

			MessageFieldReader reader = MessageFieldReader.GetReader();
			MessageNamespace ns = MessageNamespace.GetDefaultNamespace();

			// Only the two battery fields get a default mapping; every other field returns null.
			// Battery voltage maps to the default-namespace field named 'Battery Voltage', with a
			// space, unlike the device field's own name.
			switch (inField.Name)
			{
				case "BatteryLevel":
					result = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("BatteryLevel", ns).Value, true);
					break;
				case "BatteryVoltage":
					result = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Battery Voltage", ns).Value, true); ;
					break;
			}

			return result;
		}

		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
		{
			// Every field is added with the flag true; Charging is the only bool, and the rest are
			// double with Unit.NONE.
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

		protected override string NamespaceName
		{
			get { return "WelmeRelDevice"; }
		}

		protected override string ProtocolID
		{
			get { return "WelmeRel"; }
		}

		protected override DeviceDefinitionCommandProperty? RegisterCommad(Online.Command.GateCmd gateCommand)
		{
			DeviceDefinitionCommandProperty? result = null;

			// Only '_SendNotification' is registered, over 'tcp'; any other command yields null.
			switch (gateCommand.Name)
			{
				case "_SendNotification":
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

		public override IEnumerable<ProfileViewObject> SupplyDefaultSettingsProfiles()
		{
			List<ProfileViewObject> result = new List<ProfileViewObject>();

			{
				// Builds the single 'General' profile; [DeviceImei] stays a placeholder in the
				// template, and each line ends with the [0x0D][0x0A] token pair.
				ProfileViewObject vo = new ProfileViewObject();
				vo.Name = "General";
				vo.Template = "$FRCMD,[DeviceImei],_SetProfile,Nmea,6[0x0D][0x0A]" +
					"$FRVAL,Id,1[0x0D][0x0A]" +
					"$FRVAL,Name,General[0x0D][0x0A]" +
					"$FRVAL,TrackerInterval,60[0x0D][0x0A]" +
					"$FRVAL,TrackerDistance,400[0x0D][0x0A]" +
					"$FRVAL,TrackerDirectionChange,30[0x0D][0x0A]" +
					"$FRVAL,UploadInterval,0[0x0D][0x0A]";

				vo.Transport = "tcp";
				result.Add(vo);
			}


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
				return new string[] { "NAME", "MSISDN" };
			}
		}
	}
}
