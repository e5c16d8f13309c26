/*
 * Describes the TZ-AVL09 tracker to the BelroVel device framework: a fixed identity (GUID, name,
 * description), the message fields this model reports, and the gateway commands it accepts. The
 * class keeps no state of its own. The framework reaches it through the overridden members and the
 * Loadable and Serialize attributes. InstallMessageFields only appends to the list it is given and
 * never calls the base, so no shared fields come from here. Command registration answers one
 * command name itself and passes every other name to the base class.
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
    ///  This handles configuration data for a TZ-AVL09
    /// </summary>
    [Loadable(Description = "TZ-AVL09", Installable = true)]
	[Serialize()]
	public class TZAVL09DeviceDefinition : BelroVelDeviceDefinition
	{
		#region iDeviceDefinition Members

		/// <summary>
		/// Builds the Guid from the same literal on every get, so the value never changes between
		/// calls; each of the four device definitions alongside this one uses a different literal,
		/// which keeps the models apart.
		/// </summary>
		[Serialize()]
		public override System.Guid DefaultGuid
		{
			get
			{
				return new System.Guid("{7623CB83-6D57-4205-9712-C8333642F6E0}");
			}
		}

		/// <summary>
		/// Name is the serialized identity text and equals the Loadable description; Description
		/// returns the same string but carries no Serialize attribute.
		/// </summary>
		[Serialize()]
		public override string Name
		{
			get
			{
				return "TZ-AVL09";
			}
		}

		public override string Description
		{
			get
			{
				return "TZ-AVL09";
			}
		}

		/// <summary>
		/// Appends one DeviceFieldProperty per field to the caller's list in the order written. The
		/// list is not cleared first, so entries already in it stay, and nothing checks for a name
		/// that is already present. Flags use Unit.BOOLEAN, analog readings VOLT and distance
		/// METER.
		/// </summary>
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
		{
		    // LowBattery is the only field in this list given non-empty display text; every other
		    // field passes an empty second argument.
		    MessageField f = new MessageField("LowBattery", "Low battery", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(f, true));

			// AlarmType is a unitless double rather than a bool, so it can carry a numeric code
			// instead of a single flag.
			f = new MessageField("AlarmType", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("SOS", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("ButtonA", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));

            f = new MessageField("Switch1", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));

            f = new MessageField("Switch2", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("Digital1", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));

            f = new MessageField("Digital2", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(f, true));

            f = new MessageField("Digital3", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(f, true));

            f = new MessageField("Digital4", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("OutputA", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("OutputB", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("OutputC", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("Charging", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));

            // BatteryVoltage, ChargeVoltage, ADC0 and ADC1 are all doubles in VOLT, while
            // Temperature below uses CELCIUS.
            f = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(f, true));

            f = new MessageField("ChargeVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("ADC0", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(f, true));

            f = new MessageField("ADC1", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("Temperature", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("HDOP", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("CellID", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(f, true));

            f = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Privitix.Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(f, true));

			// RFID is the only string field here and the only entry built with false as the second
			// DeviceFieldProperty argument; every other entry passes true.
			f = new MessageField("RFID", "", deviceNamespace, typeof(string), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(f, false));

		}

		/// <summary>
		/// A null result means this model does not serve the command; a value pairs the command
		/// name with the transports allowed for it.
		/// </summary>
		protected override DeviceDefinitionCommandProperty? RegisterCommad(Online.Command.GateCmd gateCommand)
		{
			//We must return a tuple of command name and transports that we support for that command.
			DeviceDefinitionCommandProperty? ret = null;

			// A C# string switch compares exactly and case-sensitively, so only "_TakePicture"
			// matches; "_takepicture" would go to the base.
			switch (gateCommand.Name)
			{
				case "_TakePicture":
					// The picture command is offered over the "tcp" transport only.
					ret = new DeviceDefinitionCommandProperty(gateCommand.Name, new[] { "tcp" });
					break;
			}

			// Commands not handled here fall through to the shared BelroVel handling, so base
			// commands stay available.
			if (!ret.HasValue)
			{
				ret = base.RegisterCommad(gateCommand);
			}

			return ret;
		}

		#endregion
	}
}
