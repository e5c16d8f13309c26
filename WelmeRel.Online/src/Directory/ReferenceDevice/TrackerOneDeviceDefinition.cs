/*
 * Describes one device type to the server: its identity, protocol, message fields, default field
 * mappings, odometer support and supported commands. InstallMessageFields lists the
 * device-specific fields under the device namespace. InstallDefaultMapperEntryFor links four of
 * those fields to fields of the same kind in the default namespace. Install and Upgrade first
 * write the ChatMessage and JobAssignmentState fields into the default namespace, then hand over
 * to the base implementation. The definition is therefore set up the same way on a first install
 * and on an upgrade.
 */
using System;
using System.Collections.Generic;

using Privitix;
using Privitix.Serialization;
using Privitix.Message;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Directory;

using WelmeRel.Online.Net.Http.Push;

namespace WelmeRel.Online.Directory.ReferenceDevice
{
	/// <summary>
	/// The WelmeRel TrackerOne device definition
	/// </summary>
	[SerializeAttribute]
	[LoadableAttribute(Installable = true, Description = "WelmeRel TrackerOne")]
	public class TrackerOneDeviceDefinition : DeviceDefinition {
		/// <summary>
		/// Default GUID for this device definition
		/// <- {E411817E-A812-413e-80B4-4C210A295B9C}
		/// </summary>
		[SerializeAttribute]
		public override Guid DefaultGuid {
			get {
				// A new Guid is parsed from the same literal on each call, so every instance
				// reports the same value.
				return new Guid("{E411817E-A812-413e-80B4-4C210A295B9C}");
			}
		}

		/// <summary>
		/// Name for this device
		/// </summary>
		[SerializeAttribute]
		public override string Name {
			get {
				return "WelmeRel TrackerOne";
			}
		}

		/// <summary>
		/// Returns a description of the device definition
		/// </summary>
		public override string Description {
			get {
				return "WelmeRel TrackerOne";
			}
		}

		/// <summary>
		/// List of all Fields used in this device
		/// </summary>
		protected override IEnumerable<DeviceFieldProperty> InstallMessageFields(MessageNamespace deviceNamespace) {
			// The boolean given with each field is false for SosButton, BatteryLow, Motion,
			// Button1 to Button4, ChatMessage and JobAssignmentState, and true for all other
			// fields. Its meaning is defined by DeviceFieldProperty.
			List<DeviceFieldProperty> list = new List<DeviceFieldProperty>();

			// Add boolean Fields
			MessageField field = new MessageField("SosButton", "SOS button", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			list.Add(new DeviceFieldProperty(field, false));
			field = new MessageField("BatteryLow", "Battery low", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			list.Add(new DeviceFieldProperty(field, false));
			field = new MessageField("Motion", "Sent when device wakes up and travels 50 meters", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			list.Add(new DeviceFieldProperty(field, false));

			// Add odomter field
			field = new MessageField("Odometer", "Traveled distance for device", deviceNamespace, typeof(double), Unit.NONE);
			// "Odometer" is the name returned by OdometerAccSignals, so renaming this field
			// requires the same change there.
			list.Add(new DeviceFieldProperty(field, true));

			// Add boolean Fields
			field = new MessageField("Button1", "Button1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			list.Add(new DeviceFieldProperty(field, false));
			field = new MessageField("Button2", "Button2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			list.Add(new DeviceFieldProperty(field, false));
			field = new MessageField("Button3", "Button3", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			list.Add(new DeviceFieldProperty(field, false));
			field = new MessageField("Button4", "Button4", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			list.Add(new DeviceFieldProperty(field, false));
			// The switches get true, unlike the buttons above, even though both are booleans.
			field = new MessageField("Switch1", "Switch1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			list.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch2", "Switch2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			list.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch3", "Switch3", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			list.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Switch4", "Switch4", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			list.Add(new DeviceFieldProperty(field, true));

			// Add analog fields
			field = new MessageField("Analog1", "Analog1", deviceNamespace, typeof(double), Unit.NONE);
			list.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Analog2", "Analog2", deviceNamespace, typeof(double), Unit.NONE);
			list.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Analog3", "Analog3", deviceNamespace, typeof(double), Unit.NONE);
			list.Add(new DeviceFieldProperty(field, true));

			// Add Text fields
			field = new MessageField("Text1", "", deviceNamespace, typeof(string), Unit.NONE);
			list.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Text2", "", deviceNamespace, typeof(string), Unit.NONE);
			list.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Text3", "", deviceNamespace, typeof(string), Unit.NONE);
			list.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("Text4", "", deviceNamespace, typeof(string), Unit.NONE);
			list.Add(new DeviceFieldProperty(field, true));
			field = new MessageField("ChatMessage", "Chat text", deviceNamespace, typeof(string), Unit.NONE);
			list.Add(new DeviceFieldProperty(field, false));

			// Add HDOP fields
			field = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(double), Unit.NONE);
			list.Add(new DeviceFieldProperty(field, true));

			// Job assignment status
			field = new MessageField("JobAssignmentState", "Job assignment state", deviceNamespace, typeof(string), Unit.NONE);
			list.Add(new DeviceFieldProperty(field, false));

			// MCC, MNC, LAC and CellID are stored as doubles with no unit and have no default
			// mapping below.
			list.Add(new DeviceFieldProperty(new MessageField("MCC", "", deviceNamespace, typeof(double), Unit.NONE), true));
			list.Add(new DeviceFieldProperty(new MessageField("MNC", "", deviceNamespace, typeof(double), Unit.NONE), true));
			list.Add(new DeviceFieldProperty(new MessageField("LAC", "", deviceNamespace, typeof(double), Unit.NONE), true));
			list.Add(new DeviceFieldProperty(new MessageField("CellID", "", deviceNamespace, typeof(double), Unit.NONE), true));

			// This DriverID is a device field in the device namespace. It is separate from the
			// DriverID in the user's static data.
			list.Add(new DeviceFieldProperty(new MessageField("DriverID", "", deviceNamespace, typeof(string), Unit.NONE), true));

			return list;
		}

		/// <summary>
		/// Returns a MessageFieldDictionaryEntry for the specifed field
		/// </summary>
		/// <param name="inField">The field</param>
		/// <param name="defaultMapper">The default mapper</param>
		/// <returns>MessageFieldDictionaryEntry</returns>
		protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper) {
			MessageFieldDictionaryEntry? entry;
			entry = null;

			// The mapping targets are looked up by name in the default namespace, not in the
			// device namespace the fields were created in.
			MessageNamespace ns = MessageNamespace.GetDefaultNamespace();
			MessageFieldReader reader = MessageFieldReader.GetReader();
			// Only SosButton, BatteryLow, ChatMessage and JobAssignmentState get a default
			// mapping. Any other field name leaves the entry null.
			switch (inField.Name) {
				case "SosButton":
					// SosButton maps to the default field "SOS" and BatteryLow to "Low Battery".
					// Both read the lookup's Value directly.
					entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("SOS", ns).Value, false);
					break;
				case "BatteryLow":
					entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Low Battery", ns).Value, false);
					break;
				case "ChatMessage":
					var messageNsResult = reader.FindMessageField("ChatMessage", ns);
					// The lookup result is checked before use. If the field is not found, no entry
					// is made and null is returned.
					if (messageNsResult != null) {
						entry = defaultMapper.NewFieldEntry(inField, messageNsResult.Value, false);
					}

					break;
				case "JobAssignmentState":
					// Same pattern as ChatMessage: the target is one of the two default fields
					// that m_InstallMessageField writes.
					var jobAssignmentNsResult = reader.FindMessageField("JobAssignmentState", ns);
					if (jobAssignmentNsResult != null) {
						entry = defaultMapper.NewFieldEntry(inField, jobAssignmentNsResult.Value, false);
					}
					break;
			}

			return entry;
		}

		/// <summary>
		/// The namespace name used with these Fields.
		/// </summary>
		protected override string NamespaceName {
			get {
				return "WelmeRelDevice";
			}
		}

		/// <summary>
		/// Protocol id: "WelmeRel"
		/// </summary>
		protected override string ProtocolID {
			get {
				return "WelmeRel";
			}
		}

		/// <summary>
		/// This device supports odometer signals
		/// </summary>
		[SerializeAttribute]
		public override bool SupportsOdometer {
			get {
				return true;
			}
		}

		/// <summary>
		/// These signals are used for acummulated odometer signals
		/// </summary>
		[SerializeAttribute]
		public override String[] OdometerAccSignals {
			get {
				return new String[] { "Odometer" };
			}
		}

		/// <summary>
		/// Adds supported commands
		/// </summary>
		protected override DeviceDefinitionCommandProperty? RegisterCommad(WelmeRel.Online.Command.GateCmd gateCommand) {
			DeviceDefinitionCommandProperty? dcmd;
			dcmd = null;
			// Only these four command names are registered, and any other command returns null.
			// _GprsSettings is offered over sms only. The tracking and poll commands are offered
			// over sms or gprs.
			switch (gateCommand.Name) {
				case "_GprsSettings":
					dcmd = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
					break;
				case "_StartTracking":
					dcmd = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms", "gprs" });
					break;
				case "_StopTracking":
					dcmd = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms", "gprs" });
					break;
				case "_PollPosition":
					dcmd = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms", "gprs" });
					break;
			}
			return dcmd;
		}

		/// <summary>
		/// Installs default Fields during server first time installation
		/// </summary>
		/// <param name="typeInfo">The loadable type info</param>
		public override void Install(LoadableType typeInfo) {
			// The default-namespace fields are written before the base install runs.
			m_InstallMessageField();
			base.Install(typeInfo);
		}

		/// <summary>
		/// Installs Fields when the server is upgraded
		/// </summary>
		/// <param name="typeInfo">The loadable type info</param>
		public override void Upgrade(LoadableType typeInfo) {
			// Repeats the same step as Install, so a server that is upgraded instead of newly
			// installed also gets both fields.
			m_InstallMessageField();
			base.Upgrade(typeInfo);
		}

		/// <summary>
		/// Install Job assignment state field and chat message field
		/// </summary>
		private static void m_InstallMessageField() {			
			// Both fields go into the default namespace and not into the device namespace used by
			// InstallMessageFields.
			MessageNamespace defaultnamespace = MessageNamespace.GetDefaultNamespace();
			// Each field gets its own writer, and Update runs right after Add, so the two fields
			// are written one at a time.
			MessageFieldWriter writer = new MessageFieldWriter();
			writer.Add(new MessageField(0, defaultnamespace.ID, "ChatMessage", "Chat text", typeof(string), Unit.NONE, "ChatMessage"));
			writer.Update();

			writer = new MessageFieldWriter();
			writer.Add(new MessageField(0, defaultnamespace.ID, "JobAssignmentState", "Job assignment state", typeof(string), Unit.NONE, "JobAssignmentState"));
			writer.Update();
		}
	}
}
