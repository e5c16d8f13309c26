/*
 * Describes the Meitrack T333 tracker to the Jalneria framework: fixed identity values, the
 * message fields the device can report, and the conversion of its analog readings. CustomInputs
 * reads five hex-encoded analog fields from a parsed Jalneria2Sentence. It scales each one to
 * volts and stores it in the caller's status dictionary under keys that match fields registered by
 * InstallMessageFields. It then hands the same dictionary to the base class. Any analog field that
 * fails to parse is skipped, so its key is neither added nor overwritten.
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
	/// Both attributes carry the description string that Name and Description also return, so a
	/// rename has to change all three.
	/// </summary>
	[Serialize]
	[Loadable(Description="Meitrack T333", Installable=true) ]
	public class T333DeviceDefinition : JalneriaDeviceDefinition
	{
		#region Properties
		/// <summary>
		/// Gets the default GUID for the device.
		/// </summary>
		/// <value>The default GUID.</value>
		[Serialize]
		public override Guid DefaultGuid
		{
			// A new Guid is built on each read from the same literal, so every instance reports
			// one identical value; changing the literal gives the definition a different identity.
			get { return new Guid("{88C2EA7D-03CE-4382-9776-6361E1BD78F1}"); }
		}
		/// <summary>
		/// Gets the unique identifying name for the device definition.
		/// </summary>
		/// <value>The name.</value>
		[Serialize]
		public override string Name
		{
			// Returns the same text as the Loadable description and the Description property.
			get { return "Meitrack T333"; }
		}
	
		public override string Description
		{
			get { return "Meitrack T333"; }
		}



		/// <summary>
		/// Each of the five analog fields is parsed on its own with invariant hex rules, so one bad
		/// field does not block the others. The entries are written into dicStatus before the base
		/// call, so they are already present when it runs.
		/// </summary>
		public override void CustomInputs(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
		{
			// Reused as the out target of every TryParse; a failed parse sets it to 0, but the
			// value is read only inside a success branch.
			int resultInt = 0;
            // HexNumber accepts bare hex digits with no 0x prefix, and an empty or null field
            // returns false. Example: "1A4" parses to 420 and is stored as 4.2.
            if (int.TryParse(meiSen.GetAdField(0), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out resultInt))
            {
				//AD1:V1/100
                dicStatus["AD1"] = Math.Round((double)(resultInt) / 100, 2);
            }
            if (int.TryParse(meiSen.GetAdField(1), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out resultInt))
            {
				//AD2:V2/100
				dicStatus["AD2"] = Math.Round((double)(resultInt) /100, 2);
            }
            if (int.TryParse(meiSen.GetAdField(2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out resultInt))
            {
				//AD3:V3/100
				dicStatus["AD3"] = Math.Round((double)(resultInt) / 100, 2);
            }
            // Field 3 feeds two keys. Example: "190" is 400, giving BatteryVoltage 4.0 and
            // BatteryLevel (400-365)*100/45 = 77.78. The level is not clamped, so readings under
            // 365 give negative values and readings over 410 exceed 100.
            if (int.TryParse(meiSen.GetAdField(3), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out resultInt))
            {
				//Battery voltage: V/100
				dicStatus["BatteryVoltage"] = Math.Round((double)(resultInt) / 100, 2);
				//Use formula: =(V-3.65)/0.45
				dicStatus["BatteryLevel"] = Math.Round((double)(resultInt - 365) * 100 / 45, 2);
            }
            // Uses the same hundredths scaling: "4B0" is 1200, stored as 12.0.
            if (int.TryParse(meiSen.GetAdField(4), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out resultInt))
            {
				//External power voltage: V/100
				dicStatus["ExternalVoltage"] = Math.Round((double)(resultInt) / 100, 2);
            }

			//base method has to be the last one to be invoked.
            base.CustomInputs(meiSen, dicStatus);
        }

		/// <summary>
		/// Registers 30 fields without calling the base method, so the list holds only these. RFID
		/// and CustomizedData are passed false as the second DeviceFieldProperty argument, and all
		/// the others true. The AD, voltage and level names must match the dictionary keys that
		/// CustomInputs writes.
		/// </summary>
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
		{
			listField.Add(new DeviceFieldProperty(new MessageField("SatelliteCount", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("GsmSignal", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Privitix.Unit.METER), true));
			listField.Add(new DeviceFieldProperty(new MessageField("RunTime", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("CellID", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("EventID", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("HDOP", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("LowBattery", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			listField.Add(new DeviceFieldProperty(new MessageField("SOS", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Input1", "Status of Input 1", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Input2", "Status of Input 2", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Input3", "Status of Input 3", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Input4", "Status of Input 4", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Input5", "Status of Input 4", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Out1", "Status of Output 1", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Out2", "Status of Output 2", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Out3", "Status of Output 3", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Out4", "Status of Output 4", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("Out5", "Status of Output 4", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
			listField.Add(new DeviceFieldProperty(new MessageField("AD1", "AD1", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			listField.Add(new DeviceFieldProperty(new MessageField("AD2", "AD2", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			listField.Add(new DeviceFieldProperty(new MessageField("AD3", "AD3", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			listField.Add(new DeviceFieldProperty(new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			listField.Add(new DeviceFieldProperty(new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
			listField.Add(new DeviceFieldProperty(new MessageField("BatteryLevel", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
			listField.Add(new DeviceFieldProperty(new MessageField("RFID", "RFID", deviceNamespace, typeof(string), Privitix.Unit.NONE), false));
			listField.Add(new DeviceFieldProperty(new MessageField("CustomizedData", "Customized data", deviceNamespace, typeof(string), Privitix.Unit.NONE), false));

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
			// Returns GenerationTwo; CustomInputs is written against Jalneria2Sentence.
			get { return JalneriaProtocolVersion.GenerationTwo; }
		}
		#endregion
	}
}
