/*
 * Registers the RX-8 device type through a fixed GUID, a display name and the message fields its
 * devices record. InstallMessageFields appends every field to the caller's list, each flagged true
 * and given a value type and unit. The class overrides neither SupportedOneWireVariables nor
 * Upgrade, so both come from SelvoVelDeviceDefinition, unlike the RV-8 definition.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

using Privitix.Reflection;
using Privitix.Message;
using Unit = Privitix.Unit;
using Privitix.Serialization;

using WelmeRel.Online.Directory;


namespace WelmeRel.SelvoVel
{
	/// <summary>
	/// Registers the EvleTec RX-8 model: two inputs, two outputs, battery, iButton and driving-event
	/// flags, with no tyre sensors.
	/// </summary>
	[Loadable(Description = "EvleTec RX-8", Installable = true)]
	[Serialize]
	public class RX8DeviceDefinition : SelvoVelDeviceDefinition
	{

		[Serialize]
		public override Guid DefaultGuid
		{
			// Fixed identity for this definition; it must differ from the RV-8 GUID.
			get { return new Guid("{939E4B05-BA5E-4BD4-AE7E-E4C55865F934}"); }
		}

		/// <summary>
		/// Name, Description and the Loadable attribute all carry the same text, so a rename has to
		/// change all three to stay consistent.
		/// </summary>
		[Serialize]
		public override string Name
		{
			get { return "EvleTec RX-8"; }
		}

		public override string Description
		{
			get { return "EvleTec RX-8"; }
		}

		/// <summary>
		/// Field names must match the keys the parsed track points report for this model.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Don't understand this VS code analysis error")]
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listEntries)
		{

			// SatelliteCount is typed double although it counts satellites; both names are
			// identical to the RV-8 fields, so the two models share these keys.
			MessageField fieldHDOP = new MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
			listEntries.Add(new DeviceFieldProperty(fieldHDOP, true));
			MessageField fieldSatellites = new MessageField("SatelliteCount", "", deviceNamespace, typeof(double), Unit.NONE);
			listEntries.Add(new DeviceFieldProperty(fieldSatellites, true));

			// Only two inputs and two outputs are installed, against five inputs and six outputs
			// on the RV-8.
			MessageField fieldInput1 = new MessageField("IN1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldInput1, true));
			MessageField fieldInput2 = new MessageField("IN2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldInput2, true));

			MessageField fieldOutput1 = new MessageField("OUT1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldOutput1, true));
			MessageField fieldOutput2 = new MessageField("OUT2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldOutput2, true));

			MessageField fieldRoaming = new MessageField("Roaming", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldRoaming, true));

			// BatteryLow is the only field here with a non-empty second argument; unlike the RV-8
			// there is no BatteryLevel percentage field.
			MessageField fieldBatteryLow = new MessageField("BatteryLow", "Battery low", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldBatteryLow, true));
			MessageField fieldExtVoltage = new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
			listEntries.Add(new DeviceFieldProperty(fieldExtVoltage, true));
			MessageField fieldBatteryVoltage = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
			listEntries.Add(new DeviceFieldProperty(fieldBatteryVoltage, true));

			// The odometer is stored as a double in metres, so a parser that reports kilometres
			// would have to convert the value first.
			MessageField fieldOdometer = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
			listEntries.Add(new DeviceFieldProperty(fieldOdometer, true));

			// The iButton value is kept as a string with no unit.
			listEntries.Add(new DeviceFieldProperty(new MessageField("IButton", "", deviceNamespace, typeof(string), Unit.NONE), true));
			// Only this model has the iButton connected flag alongside the iButton value.
			listEntries.Add(new DeviceFieldProperty(new MessageField("IButton_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));

			// Only four driving-event flags are installed; the RV-8's harsh-turn, online-mode and
			// GSM flags have no field for this model.
			MessageField fieldSuddenAcceleration = new MessageField("SuddenAcceleration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldSuddenAcceleration, true));
			MessageField fieldSpeedLimitAlert = new MessageField("SpeedLimitAlert", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldSpeedLimitAlert, true));
			MessageField fieldHarshBraking = new MessageField("HarshBraking", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldHarshBraking, true));
			MessageField fieldGForce = new MessageField("GForce", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldGForce, true));
		}


	}
}
