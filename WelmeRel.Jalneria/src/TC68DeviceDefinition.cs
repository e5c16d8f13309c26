/*
 * Defines the Meitrack TC68 on top of MVTDeviceDefinition and adds engine and OBD readings.
 * CustomInputs converts two hex counts into battery and external voltages. It then reads a run of
 * decimal fields whose positions shift by one when field 2 of the sentence is "AFF", scales some
 * of them, and writes them all to the status dictionary. InstallMessageFields registers keys
 * matching these values ahead of the base class's fields. The base CustomInputs runs only after
 * all local entries are set.
 */
using System;
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Serialization;
using Privitix.Reflection;
using System.Globalization;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// The Loadable description repeats the text returned by Name and Description below.
	/// </summary>
	[Serialize]
	[Loadable(Description = "Meitrack TC68", Installable=true) ]
	public class TC68DeviceDefinition : MVTDeviceDefinition
	{
		#region Properties
		/// <summary>
		/// Gets the default GUID for the device.
		/// </summary>
		/// <value>The default GUID.</value>
		[Serialize]
		public override Guid DefaultGuid
		{
			// Fixed identifier literal; each read constructs a Guid with this same value.
			get { return new Guid("{DD637033-2543-40C1-8CBE-298564AA31A0}"); }
		}
		/// <summary>
		/// Gets the unique identifying name for the device definition.
		/// </summary>
		/// <value>The name.</value>
		[Serialize]
		public override string Name
		{
			get { return "Meitrack TC68"; }
		}

		public override string Description
		{
			get { return "Meitrack TC68"; }
		}

		/// <summary>
		/// Unlike the T333 and T355 definitions, this override reads no AD1 to AD3 and derives no
		/// battery level. Parse failures are skipped field by field, leaving the corresponding keys
		/// untouched.
		/// </summary>
		public override void CustomInputs(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
		{
			int resultInt = 0;
			// The raw count is divided by 4096, then multiplied by 3.3 and by 2. Example: "800" is
			// 2048, giving 2048/4096*3.3*2 = 3.3.
			if (int.TryParse(meiSen.GetAdField(3), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out resultInt))
			{
				//Battery voltage
				dicStatus["BatteryVoltage"] = Math.Round((double)(resultInt) / 4096 * 3.3 * 2, 2);

			}

			// Same scale with a factor of 16: a count of 2048 gives 0.5*3.3*16 = 26.4.
			if (int.TryParse(meiSen.GetAdField(4), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out resultInt))
			{
				//External power voltage
				dicStatus["ExternalVoltage"] = Math.Round((double)(resultInt) / 4096 * 3.3 * 16, 2);
			}
			double resultDouble = 0;
			int offSet = 0;
			// The == comparison is ordinal and case-sensitive, so only the exact text "AFF" shifts
			// the layout. With the offset, EngineRPM is read from field 23 instead of 22.
			if (meiSen.GetField(2) == "AFF")
			{
				offSet = 1;
			}
			// Float style with invariant info accepts a sign, a '.' decimal point and an exponent,
			// but no thousands separator. An empty field fails and its key is not written. Parsed
			// values are stored without rounding.
			if (double.TryParse(meiSen.GetField(22 + offSet), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultDouble))
				dicStatus["EngineRPM"] = resultDouble;
			if (double.TryParse(meiSen.GetField(23 + offSet), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultDouble))
				dicStatus["EngineLoad"] = resultDouble;
			if (double.TryParse(meiSen.GetField(24 + offSet), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultDouble))
				dicStatus["EngineCoolantTemperature"] = resultDouble;
			// Example: "125" is stored as 12.5 for FuelConsumption, which is registered in liters.
			if (double.TryParse(meiSen.GetField(25 + offSet), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultDouble))
				dicStatus["FuelConsumption"] = resultDouble * 0.1;
			if (double.TryParse(meiSen.GetField(26 + offSet), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultDouble))
				dicStatus["IntakeAirTemperature"] = resultDouble;
			// The three pressures are multiplied by 1000 and registered with the PASCAL unit;
			// "101" becomes 101000.
			if (double.TryParse(meiSen.GetField(27 + offSet), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultDouble))
				dicStatus["OilPressure"] = resultDouble * 1000;
			if (double.TryParse(meiSen.GetField(28 + offSet), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultDouble))
				dicStatus["AtmosphericPressure"] = resultDouble * 1000;
			if (double.TryParse(meiSen.GetField(29 + offSet), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultDouble))
				dicStatus["IntakeTubeAbsolutePressure"] = resultDouble * 1000;
			if (double.TryParse(meiSen.GetField(30 + offSet), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultDouble))
				dicStatus["AirFlow"] = resultDouble;
			if (double.TryParse(meiSen.GetField(31 + offSet), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultDouble))
				dicStatus["ThrottlePosition"] = resultDouble;
			if (double.TryParse(meiSen.GetField(32 + offSet), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultDouble))
				dicStatus["OBDII_Mileage"] = resultDouble;
			// The last field read sits at index 33, or 34 when the "AFF" offset applies.
			if (double.TryParse(meiSen.GetField(33 + offSet), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultDouble))
				dicStatus["FuelLevel"] = resultDouble;

			//base method has to be the last one to be invoked.
			base.CustomInputs(meiSen, dicStatus);
		}

		/// <summary>
		/// Appends 18 fields, all flagged true. Reassigning the local variable does not alter
		/// earlier entries, because each Add receives a newly constructed MessageField.
		/// </summary>
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
		{
			MessageField field = new MessageField("EventID", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Privitix.Unit.METER);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("EngineRPM", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("EngineLoad", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("EngineCoolantTemperature", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("FuelConsumption", "", deviceNamespace, typeof(double), Privitix.Unit.LITER);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("IntakeAirTemperature", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("OilPressure", "", deviceNamespace, typeof(double), Privitix.Unit.PASCAL);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("AtmosphericPressure", "", deviceNamespace, typeof(double), Privitix.Unit.PASCAL);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("IntakeTubeAbsolutePressure", "", deviceNamespace, typeof(double), Privitix.Unit.PASCAL);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("AirFlow", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("ThrottlePosition", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("OBDII_Mileage", "", deviceNamespace, typeof(double), Privitix.Unit.METER);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("FuelLevel", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("GsmSignal", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));

			// Called last, so whatever the base adds follows these entries in listField.
			base.InstallMessageFields(deviceNamespace, listField);
		}
		/// <summary>
		/// Gets the device identifier label for use in the portal. Eg. IMEI, S/N, Unique ID etc.
		/// </summary>
		/// <value>The device identifier label.</value>
		[Serialize]
		public override string DeviceIdentifierLabel
		{
			get { return "IMEI"; }
		}

		/// <summary>
		/// Gets the protocol version.
		/// </summary>
		/// <value>The protocol version.</value>
		public override JalneriaProtocolVersion ProtocolVersion
		{
			// Returns GenerationTwo, in line with the Jalneria2Sentence that CustomInputs reads.
			get { return JalneriaProtocolVersion.GenerationTwo; }
		}
		#endregion
	}
}
