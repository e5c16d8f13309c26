/*
 * Supplies the Meitrack T355's identity, field list and analog decoding to the Jalneria framework.
 * CustomInputs takes a parsed Jalneria2Sentence and converts analog fields 0 to 4 from hex
 * hundredths into volts, plus a derived battery level. It writes these to the caller's status
 * dictionary and then passes that dictionary to the base implementation. The keys it writes are
 * among the 24 fields InstallMessageFields registers, so the two methods must be changed together.
 */
using System;
using System.Collections.Generic;
using Privitix.Serialization;
using System.Runtime.InteropServices;
using System.Globalization;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Reflection;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// The Loadable description repeats the string returned by Name and Description.
	/// </summary>
	[Serialize]
	[Loadable(Description = "Meitrack T355", Installable=true)]
	public class T355DeviceDefinition : JalneriaDeviceDefinition
	{
		#region Properties
		/// <summary>
		/// Gets the default GUID for the device.
		/// </summary>
		/// <value>The default GUID.</value>
		[Serialize]
		public override Guid DefaultGuid
		{
			// Fixed identifier literal; every read returns a new Guid with this same value.
			get { return new Guid("{77C7B91F-EFC3-453F-BFC3-A36D41524E4C}"); }
		}
		/// <summary>
		/// Gets the unique identifying name for the device definition.
		/// </summary>
		/// <value>The name.</value>
		[Serialize]
		public override string Name
		{
			get { return "Meitrack T355"; }
		}

		public override string Description
		{
			get { return "Meitrack T355"; }
		}
		
		/// <summary>
		/// Parsing is per field. A missing or non-hex field leaves its key absent from dicStatus,
		/// or keeps whatever value the caller already placed there.
		/// </summary>
		public override void CustomInputs(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
		{
			int resultInt = 0;
            // AD1 to AD3 divide the raw count by 100 and round to two places using Math.Round's
            // default to-even midpoint rule. Example: "64" is 100 and becomes 1.0.
            if (int.TryParse(meiSen.GetAdField(0), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out resultInt))
            {
                //AD1:V1/100
                dicStatus["AD1"] = Math.Round((double)(resultInt) / 100, 2);
            }
            if (int.TryParse(meiSen.GetAdField(1), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out resultInt))
            {
				//AD2:V2/100
				dicStatus["AD2"] = Math.Round((double)(resultInt) / 100, 2);
            }
            if (int.TryParse(meiSen.GetAdField(2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out resultInt))
            {
				//AD3:V3/100
				dicStatus["AD3"] = Math.Round((double)(resultInt) / 100, 2);
            }
            // Example: "17C" is 380, so BatteryVoltage is 3.8 and BatteryLevel is (380-365)*100/45
            // = 33.33. The subtraction happens in int before the cast, and the result is not
            // limited to 0..100.
            if (int.TryParse(meiSen.GetAdField(3), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out resultInt))
            {
				//Battery voltage: V/100
				dicStatus["BatteryVoltage"] = Math.Round((double)(resultInt) / 100, 2);
				//Use formula: =(V-3.65)/0.45
				dicStatus["BatteryLevel"] = Math.Round((double)(resultInt - 365) *100 / 45, 2);
            }
            // ExternalVoltage uses the same /100 scaling. Because the hex is parsed into an int,
            // an eight-digit value starting with 8 to F comes out negative. More than eight digits
            // fails TryParse, and that field is skipped.
            if (int.TryParse(meiSen.GetAdField(4), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out resultInt))
            {
				//External power voltage: V/100
				dicStatus["ExternalVoltage"] = Math.Round((double)(resultInt) / 100, 2);
            }

			//base method has to be the last one to be invoked.
            base.CustomInputs(meiSen, dicStatus);
        }

		/// <summary>
		/// Adds 24 entries, each flagged true, and does not call the base method, so no base fields
		/// are appended here. Every key that CustomInputs writes appears in this list.
		/// </summary>
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
		{
			listField.Add(new DeviceFieldProperty(new MessageField("EventID", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("SatelliteCount", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("GsmSignal", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("HDOP", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Privitix.Unit.METER), true));
			listField.Add(new DeviceFieldProperty(new MessageField("RunTime", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("CellID", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Input1", "Status of Input 1", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Input2", "Status of Input 2", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Input3", "Status of Input 3", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Input4", "Status of Input 4", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Out1", "Status of Output 1", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Out2", "Status of Output 2", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Out3", "Status of Output 3", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Out4", "Status of Output 4", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("AD1", "AD1", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			listField.Add(new DeviceFieldProperty(new MessageField("AD2", "AD2", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			listField.Add(new DeviceFieldProperty(new MessageField("AD3", "AD3", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			listField.Add(new DeviceFieldProperty(new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			listField.Add(new DeviceFieldProperty(new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			listField.Add(new DeviceFieldProperty(new MessageField("BatteryLevel", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));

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
			// Returns GenerationTwo, the same value the T333 definition in this document returns.
			get { return JalneriaProtocolVersion.GenerationTwo; }
		}
		#endregion
	}
}
