/*
 * Describes the TZ-AVL19 tracker to the BelroVel framework with a fixed GUID and name. Its field
 * list covers I/O lines, voltages, several card-reader slots, temperature tags and lock cards, and
 * it ends by adding the base class's fields. Command registration allows picture taking over tcp
 * and passes every other command to the base. The field names are plain strings that may start
 * with digits or contain dots, so code that looks fields up by name must use them exactly as
 * written.
 */
using System;
namespace WelmeRel.BelroVel
{
	using System.Collections.Generic;
	using WelmeRel.Online.Directory;
	using Privitix.Reflection;
	using Privitix.Serialization;
	using Privitix.Message;

	/// <summary>
    ///  This handles configuration data for a TZ-AVL19
    /// </summary>
    [Loadable(Description = "TZ-AVL19", Installable = true)]
	[Serialize()]
	public class TZAVL19DeviceDefinition : BelroVelDeviceDefinition
	{
		#region iDeviceDefinition Members

		/// <summary>
		/// The Guid is the same on every get and distinct from the other models defined alongside.
		/// </summary>
		[Serialize()]
		public override System.Guid DefaultGuid
		{
			get
			{
				return new System.Guid("{7C1741DA-EB30-4C03-8B68-5D4F7A996D06}");
			}
		}

		/// <summary>
		/// Name and Description return the same text as the Loadable description; only Name is
		/// serialized.
		/// </summary>
		[Serialize()]
		public override string Name
		{
			get
			{
				return "TZ-AVL19";
			}
		}

		public override string Description
		{
			get
			{
				return "TZ-AVL19";
			}
		}

		/// <summary>
		/// Field set for the TZ-AVL19. Unlike the other models it ends by calling the base, so
		/// shared BelroVel fields are appended after these model fields.
		/// </summary>
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
		{
			// OUT1/OUT2 and IN1/IN2 are the model's output and input flags, named differently from
			// the Output and Digital fields of the other models.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("OUT1", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("OUT2", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("IN1", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("IN2", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			// BatteryVoltage and ExternalBatteryVoltage are both doubles in VOLT.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("ExternalBatteryVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			// ADA is declared in VOLT, while ADB is a unitless double.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("ADA", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("ADB", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			// Card identifiers from the 125K, UHF and M1 readers are strings with two slots per
			// reader type, so an identifier keeps its exact text.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("125K_Card1", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("125K_Card2", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("UHF_Card1", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("UHF_Card2", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("M1_Card1", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("M1_Card2", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));
			
			// Each 2_4G card slot, four in all, is followed by a bool status field of the same
			// prefix, so the identifier and its status stay adjacent in the list.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("2_4G_Card1", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("2_4G_Card1_Status", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("2_4G_Card2", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("2_4G_Card2_Status", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("2_4G_Card3", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("2_4G_Card3_Status", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("2_4G_Card4", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("2_4G_Card4_Status", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));

			// Each TT card is a block of eight fields: a numeric identifier, a battery voltage
			// declared as a unitless double, and three connected-flag and CELCIUS-value pairs.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card1", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card1_BatteryVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card1_Temperature1_Connected", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card1_Temperature1_Value", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card1_Temperature2_Connected", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card1_Temperature2_Value", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card1_Temperature3_Connected", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card1_Temperature3_Value", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS), true));

			// TT_Card2 repeats TT_Card1's eight-field layout with only the prefix changed; keep
			// the same pattern for any further card.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card2", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card2_BatteryVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card2_Temperature1_Connected", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card2_Temperature1_Value", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card2_Temperature2_Connected", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card2_Temperature2_Value", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS), true));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card2_Temperature3_Connected", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("TT_Card2_Temperature3_Value", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS), true));	

			// E_LOCK card identifiers are unitless doubles, each paired with a bool status field,
			// unlike the string identifiers of the other readers.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("2.2_4G_E_LOCK_Card1", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("2.2_4G_E_LOCK_Card1_Status", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("2.2_4G_E_LOCK_Card2", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("2.2_4G_E_LOCK_Card2_Status", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			// KidsGetOn and KindGetOff are unitless doubles, and their names are used exactly as
			// written.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("KidsGetOn", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("KindGetOff", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));

            // Add any new model field above this call so it stays among the model fields; a field
            // added after the call would follow the shared ones.
            base.InstallMessageFields(deviceNamespace, retListEntries);
		}

		/// <summary>
		/// Same command rule as the TZ-AVL09 models: only an exact, case-sensitive "_TakePicture"
		/// is handled here.
		/// </summary>
		protected override DeviceDefinitionCommandProperty? RegisterCommad(Online.Command.GateCmd gateCommand)
		{
			//We must return a tuple of command name and transports that we support for that command.
			DeviceDefinitionCommandProperty? ret = null;

			switch (gateCommand.Name)
			{
				case "_TakePicture":
					// The picture command is offered over tcp only.
					ret = new DeviceDefinitionCommandProperty(gateCommand.Name, new[] { "tcp" });
					break;
			}

			// Any other name goes to the base, whose result is returned unchanged, including null.
			if (!ret.HasValue)
			{
				ret = base.RegisterCommad(gateCommand);
			}

			return ret;
		}

		#endregion
	}
}
