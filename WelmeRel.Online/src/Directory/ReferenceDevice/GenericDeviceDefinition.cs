/*
 * Describes a generic tracker device type to the framework and builds its full field list: 16
 * switches, 4 buttons, 32 analog values, HDOP, 4 text fields, 4 cell fields and DriverID, 62
 * fields in all. It registers no commands and maps no fields by default. Its upgrade first renames
 * stored device_def rows from the old type name, and only then hands over to the base upgrade.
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
	/// <summary>
	/// Generic tracker type with a fixed set of switch, button, analog, text, cell and driver
	/// fields.
	/// </summary>
	[Serialize(), LoadableAttribute(Description = "WelmeRel Generic Device", Installable = true)]
	public class GenericDeviceDefinition : DeviceDefinition
	{
		[Serialize()]
		public override Guid DefaultGuid
		{
			// The GUID is parsed from a fixed literal, so it is the same on every call.
			get { return new Guid("{E372DF53-C9D2-4123-AB38-BBB872653699}"); }
		}

		[Serialize()]
		public override string Name
		{
			// Name and Description return the same text.
			get { return "WelmeRel Generic Device"; }
		}

		public override string Description
		{
			get { return "WelmeRel Generic Device"; }
		}


		/// <summary>
		/// This override returns the field list instead of filling a passed list, unlike the
		/// Android types.
		/// </summary>
		protected override IEnumerable<DeviceFieldProperty> InstallMessageFields(MessageNamespace deviceNamespace)
		{
			// A new list is built on each call and returned whole. No list is passed in to be
			// filled.
			List<DeviceFieldProperty> result = new List<DeviceFieldProperty>();
			MessageField field;

			// Each switch is a bool with Unit.BOOLEAN, an empty description and the flag true.
			field = new MessageField("Switch1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch5", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch6", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch7", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch8", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch9", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch10", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch11", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch12", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch13", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch14", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch15", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch16", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, true));

			// Buttons are registered with false, unlike every other field here.
			field = new MessageField("Button1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, false));
			field = new MessageField("Button2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, false));
			field = new MessageField("Button3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, false));
			field = new MessageField("Button4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			result.Add(new DeviceFieldProperty(field, false));

			// Creates Analog1 through Analog32; the bounds are inclusive, so there are 32 fields.
			for (int i = 1; i <= 32; ++i)
			{
				// The name is built by string concatenation. For example, i = 7 gives "Analog7",
				// and there is no zero padding.
				field = new MessageField("Analog" + i, "", deviceNamespace, typeof(double), Unit.NONE);
				result.Add(new DeviceFieldProperty(field, true));	
			}

			// HDOP is the only field in this list with a non-empty description.
			field = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(double), Unit.NONE);
			result.Add(new DeviceFieldProperty(field, true));

			// The four text fields are the only string fields apart from DriverID.
			field = new MessageField("Text1", "", deviceNamespace, typeof(string), Unit.NONE);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Text2", "", deviceNamespace, typeof(string), Unit.NONE);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Text3", "", deviceNamespace, typeof(string), Unit.NONE);
			result.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Text4", "", deviceNamespace, typeof(string), Unit.NONE);
			result.Add(new DeviceFieldProperty(field, true));

			// Cell ID related fields
			result.Add(new DeviceFieldProperty(new MessageField("MCC", "", deviceNamespace, typeof(double), Unit.NONE), true));
			// MCC, MNC, LAC and CellID also exist in the Android types under the same
			// WelmeRelDevice namespace, but there they have non-empty descriptions.
			result.Add(new DeviceFieldProperty(new MessageField("MNC", "", deviceNamespace, typeof(double), Unit.NONE), true));
			result.Add(new DeviceFieldProperty(new MessageField("LAC", "", deviceNamespace, typeof(double), Unit.NONE), true));
			result.Add(new DeviceFieldProperty(new MessageField("CellID", "", deviceNamespace, typeof(double), Unit.NONE), true));

			// Driver
			result.Add(new DeviceFieldProperty(new MessageField("DriverID", "", deviceNamespace, typeof(string), Unit.NONE), true));

			// The list holds 62 entries: 16 + 4 + 32 + 1 + 4 + 4 + 1.
			return result;
		}

		/// <summary>
		/// This nested DAO only runs the one-time SQL for this type's upgrade. A new instance is
		/// made for each upgrade run.
		/// </summary>
		private class UpgradeDAO : DAOBase
		{
			public UpgradeDAO()
				: base(null)
			{
			}

			/// <summary>
			/// Renames rows still stored under the old type name so that they load as this class.
			/// </summary>
			public void Upgrade_4_0_0_2747()
			{
				// The new bo_type literal must equal this class's full type name. Moving or
				// renaming the class without editing this string leaves the renamed rows pointing
				// at a type that no longer exists.
				ExecuteNonQuery(@"UPDATE device_def SET bo_type = 'WelmeRel.Online.Directory.ReferenceDevice.GenericDeviceDefinition' WHERE bo_type = 'WelmeRel.Online.Directory.GenericWelmeRelDeviceDefinition';");
			}
		}

		public override void Upgrade(LoadableType typeInfo)
		{
			Version oldVersion = new Version(typeInfo.OldVersion);

			// Uses <=, so an installed version equal to 4.0.0.2747 also runs the step; the update
			// only touches rows with the old name, so running it again is harmless.
			if (oldVersion <= new Version(4, 0, 0, 2747))
				new UpgradeDAO().Upgrade_4_0_0_2747();
			
			// Runs after the rename, so the base upgrade sees rows already stored under this
			// class's name.
			base.Upgrade(typeInfo);
		}

		/// <summary>
		/// No commands are registered for this type.
		/// </summary>
		protected override DeviceDefinitionCommandProperty? RegisterCommad(Online.Command.GateCmd gateCommand)
		{
			// Null is returned for every gate command, including _SendNotification, which the
			// Android types register.
			return null;
		}

		/// <summary>
		/// Every field, including the battery-less set here, gets no default mapper entry.
		/// </summary>
		protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
		{
			// No field mapping
			return null;
		}

		protected override string NamespaceName
		{
			// This namespace is shared with the Android and external server types, so same-named
			// fields from several types end up in one namespace.
			get { return "WelmeRelDevice"; }
		}

		protected override string ProtocolID
		{
			get { return "WelmeRel"; }
		}
	}
}
