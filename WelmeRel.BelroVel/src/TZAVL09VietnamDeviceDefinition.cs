/*
 * Describes the Vietnam variant of the TZ-AVL09 to the BelroVel framework. It has its own GUID and
 * name. Its field list differs from the plain TZ-AVL09: it adds DOP values, a fuel sensor, an SD
 * card flag, driver details and two AD inputs, and it drops RFID. It offers the same single extra
 * command. AddDeviceTypeStatus reads fixed positions of a BelroVelSentence and writes them into
 * the caller's status dictionary. The keys it writes match four of the field names registered in
 * InstallMessageFields, so renaming one side alone breaks the match.
 */
using System;
using System.Globalization;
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
	[Serialize()]
	[Loadable(Description = "TZ-AVL09 (Vietnam)", Installable = true)]
	public class TZAVL09VietnamDeviceDefinition : BelroVelDeviceDefinition
	{
		#region iDeviceDefinition Members

		/// <summary>
		/// A GUID distinct from the plain TZ-AVL09's keeps the two variants separate definitions
		/// even though they share the base model name.
		/// </summary>
		[Serialize()]
		public override System.Guid DefaultGuid
		{
			get
			{
				return new System.Guid("{62B8E953-BBB7-4B9B-9B6D-206A2A5830B0}");
			}
		}

		/// <summary>
		/// Name and Description both return the Loadable description text; only Name is serialized.
		/// </summary>
		[Serialize()]
		public override string Name
		{
			get
			{
				return "TZ-AVL09 (Vietnam)";
			}
		}

		public override string Description
		{
			get
			{
				return "TZ-AVL09 (Vietnam)";
			}
		}

		/// <summary>
		/// Does not call the base, so only these entries are appended to the caller's list. The
		/// inline form and the form that reuses f build the same kind of entry, each with true.
		/// </summary>
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
		{

			// AlarmType is a unitless double, so it can carry a numeric code.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("AlarmType", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));

			// PDOP, HDOP and VDOP are unitless doubles.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("PDOP", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("HDOP", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("VDOP", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("SOS", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("ButtonA", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("Digital1", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("Digital2", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("OutputA", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("OutputB", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("OutputC", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));

			// SDCardInstalled appears only in this variant's list.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("SDCardInstalled", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));

			MessageField f = new MessageField("Charging", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("ChargeVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("AD1", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));

			retListEntries.Add(new DeviceFieldProperty(new MessageField("AD2", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));

			f = new MessageField("ADC0", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("ADC1", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("Temperature", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			// FuelSensor has Unit.NONE because AddDeviceTypeStatus stores the parsed number
			// without scaling.
			f = new MessageField("FuelSensor", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			f = new MessageField("CellID", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			// OdometerAcc is declared in METER; AddDeviceTypeStatus multiplies the sentence value
			// by 1000 before storing it under this name.
			f = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Privitix.Unit.METER);
			retListEntries.Add(new DeviceFieldProperty(f, true));

			// DriverName and DriverLicense are strings, because AddDeviceTypeStatus copies those
			// sentence fields verbatim without parsing.
			retListEntries.Add(new DeviceFieldProperty(new MessageField("DriverName", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new MessageField("DriverLicense", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));

		}

		#region iDeviceDefinition Members

		/// <summary>
		/// Copies model-specific values out of a BelroVel sentence into the status map. Anything other
		/// than a BelroVelSentence, or a null map, is ignored without error.
		/// </summary>
		public override void AddDeviceTypeStatus(object oMessage, Dictionary<string, object> dicStatus)
		{
			// The as-cast yields null for any other message type instead of throwing, which lets
			// the guard below skip it.
			var sentence = oMessage as BelroVelSentence;

			if (sentence != null && dicStatus != null)
			{
				// The starting value does not matter, because each TryParse assigns its out
				// argument before the result is used.
				double uintValue = 0;

				// NumberStyles.Float with invariant culture accepts "12.5" and stores 12500, but
				// rejects "12,5" or "1,234". When parsing fails, OdometerAcc is not written, so
				// any earlier entry under that key stays.
				if (double.TryParse(sentence.GetField(11), NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out uintValue))
					dicStatus["OdometerAcc"] = uintValue * 1000;

				// The fuel value is stored exactly as parsed, so "3.75" becomes 3.75. On a parse
				// failure the FuelSensor key is left untouched.
				if (double.TryParse(sentence.GetField(12), NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out uintValue))
					dicStatus["FuelSensor"] = uintValue;

				// Both driver fields are written unconditionally as raw strings and replace any
				// earlier entry, even when the sentence supplies an empty value.
				dicStatus["DriverName"] = sentence.GetField(15);
				dicStatus["DriverLicense"] = sentence.GetField(16);
			}
		}

		#endregion
		
		/// <summary>
		/// Same rule as the plain TZ-AVL09: "_TakePicture" is allowed over tcp, and every other
		/// command name is resolved by the base.
		/// </summary>
		protected override DeviceDefinitionCommandProperty? RegisterCommad(Online.Command.GateCmd gateCommand)
		{
			//We must return a tuple of command name and transports that we support for that command.
			DeviceDefinitionCommandProperty? ret = null;

			switch (gateCommand.Name)
			{
				case "_TakePicture":
					ret = new DeviceDefinitionCommandProperty(gateCommand.Name, new[] { "tcp" });
					break;
			}

			// When no case matched, the base result is returned as is, including null.
			if (!ret.HasValue)
			{
				ret = base.RegisterCommad(gateCommand);
			}

			return ret;
		}

		#endregion
	}
}
