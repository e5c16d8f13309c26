/*
 * Describes the TZ-AVL10 tracker to the BelroVel framework with a fixed GUID and name and the list
 * of message fields it reports. It overrides neither command registration nor status extraction,
 * so both behave as the base class defines them. Only the identity and the field list are specific
 * to this model.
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
    ///  This handles configuration data for a TZ-AVL10
    /// </summary>
	[Serialize()]
    [Loadable(Description = "TZ-AVL10", Installable = true)]
    public class TZAVL10DeviceDefinition : BelroVelDeviceDefinition
	{
		#region iDeviceDefinition Members

		/// <summary>
		/// The Guid is rebuilt from the same literal on each get and differs from every other
		/// model's value alongside it.
		/// </summary>
		[Serialize()]
		public override System.Guid DefaultGuid
		{
			get
			{
				return new System.Guid("{09687EB4-D798-42DD-8A5F-4050F461DECC}");
			}
		}

		/// <summary>
		/// Name, Description and the Loadable description all carry the same text; only Name is
		/// serialized.
		/// </summary>
		[Serialize()]
		public override string Name
		{
			get
			{
				return "TZ-AVL10";
			}
		}

		public override string Description
		{
			get
			{
				return "TZ-AVL10";
			}
		}

		/// <summary>
		/// Appends 16 entries, all with true, and does not call the base, so the caller's list
		/// gains only these. Compared with the TZ-AVL09 list, it has no switch or output flags, no
		/// ADC1 and no RFID.
		/// </summary>
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
		{
			// LowBattery is the only field here with non-empty display text.
			MessageField f = new MessageField("LowBattery", "Low battery", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("AlarmType", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("SOS", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("ButtonA", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));
			
			f = new MessageField("Charging", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("ChargeVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("Temperature", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("HDOP", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("CellID", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			// OdometerAcc uses METER, like the other models' odometer fields.
			f = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Privitix.Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("Digital1", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));

            f = new MessageField("Digital2", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(f, true));

            f = new MessageField("Digital3", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(f, true));

            f = new MessageField("Digital4", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(f, true));

			// ADC0 is this model's only analog input field.
			f = new MessageField("ADC0", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(f, true));

		}

		#endregion
	}
}
