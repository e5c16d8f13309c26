/*
 * Declares the generic ATrack device definition, which lists the widest set of message fields of
 * any definition here. Command support comes from the camera and crash layers: _TakePicture is
 * allowed over tcp only, _GetCrashData over tcp, sms and gprs, and any other command name goes on
 * to the base class. DefaultGuid and Name are serialized and fix the identity of the stored
 * definition. InstallMessageFields builds every field in the deviceNamespace passed in and appends
 * it to the caller's list. The list order follows the order of the statements, and it differs from
 * the AY5 order for several shared fields.
 */
namespace WelmeRel.ATrack
{
	using System;
	using System.Collections.Generic;

	using Privitix.Reflection;
	using Privitix.Serialization;

	using WelmeRel.Online.Command;
	using WelmeRel.Online.Directory;

	using Message = Privitix.Message;
	using Unit = Privitix.Unit;

	/// <summary>
	/// Catch-all ATrack definition that declares the widest field set, including temperatures, cell
	/// network values, engine data and RS232 analogs.
	/// </summary>
	[Serialize]
	[Privitix.Reflection.Loadable(Description = "ATrack Generic", Installable = true)]
	public class ATrackDeviceDefinitionGeneric : ATrackDeviceDefinitionWithCamera
	{
		/// <summary>
		/// DefaultGuid and Name both carry Serialize, so changing either one changes the stored
		/// form of this definition.
		/// </summary>
		[Serialize]
		public override Guid DefaultGuid
		{
			// A new Guid is parsed from the same literal on every read, and Guid compares by
			// value, so repeated reads are equal.
			get
			{
				// This GUID identifies the generic definition once serialized; it must stay
				// distinct from the AY5 GUID.
				return new Guid("{0B9D2115-8547-4ffb-92F0-3F62576F5AB2}");
			}
		}

		/// <summary>
		/// Name is serialized next to DefaultGuid, while the Description override below has no
		/// Serialize attribute.
		/// </summary>
		[Serialize]
		public override string Name
		{
			get
			{
				// The same text appears in the Loadable attribute's Description and in the
				// Description property, so renaming the model means editing all three places.
				return "ATrack Generic";
			}
		}

		/// <summary>
		/// Unlike Name, this override carries no Serialize attribute.
		/// </summary>
		public override string Description
		{
			get
			{
				return "ATrack Generic";
			}
		}


		/// <summary>
		/// Same contract as the AY5 override: it only appends to the caller's list, and the report
		/// flags pass false while all other fields pass true.
		/// </summary>
		protected override void InstallMessageFields(Message.MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> retListEntries)
		{
			// The local variable field is reassigned for each entry, and every DeviceFieldProperty
			// is built right after its MessageField. Each pair must stay together, or a property
			// would wrap the previous field. The constructor arguments are the name, the
			// description text, the namespace, the CLR value type and the unit.
			Message.MessageField field = new Message.MessageField("ReportID", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// OdometerAcc is the only field declared in Unit.METER; ReportID and HDOP are unitless
			// doubles.
			field = new Message.MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// ReportID through Input3 match the AY5 list in name, type, unit and order. After
			// Input3 the two lists diverge.
			field = new Message.MessageField("Ignition", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Input0", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Input1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Input2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Input3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// Input4, Input5 and Output3 exist only in this definition, not in the AY5 one.
			field = new Message.MessageField("Input4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Input5", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// Output1 to Output4 form a contiguous run here, whereas AY5 skips Output3.
			field = new Message.MessageField("Output1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Output2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Output3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Output4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// AnalogInput1 is declared in Unit.VOLT, while the RS232 analogs further down have no
			// unit.
			field = new Message.MessageField("AnalogInput1", "", deviceNamespace, typeof(double), Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// DriverID comes right after the analog input here, but near the end of the AY5 list,
			// so the position of a shared field is not the same between definitions.
			field = new Message.MessageField("DriverID", "", deviceNamespace, typeof(string), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// Temperature 1,2,3,4
			field = new Message.MessageField("Temperature1", "", deviceNamespace, typeof(double), Unit.DEGREE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// Each temperature is followed by its own disconnected flag, which gives four pairs in
			// the order 1, 2, 3, 4.
			field = new Message.MessageField("Temp1_Disconnected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// The pairs use two spellings: the value is named TemperatureN and the flag
			// TempN_Disconnected, so deriving one name from the other needs both patterns.
			field = new Message.MessageField("Temperature2", "", deviceNamespace, typeof(double), Unit.DEGREE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Temp2_Disconnected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Message.MessageField("Temperature3", "", deviceNamespace, typeof(double), Unit.DEGREE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Temp3_Disconnected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Message.MessageField("Temperature4", "", deviceNamespace, typeof(double), Unit.DEGREE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Temp4_Disconnected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// TextMessage and TextMessage2 are built inline without the field variable. Both are
			// unitless strings with empty descriptions.
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(new Message.MessageField("TextMessage", "", deviceNamespace, typeof(string), Unit.NONE), true));
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(new Message.MessageField("TextMessage2", "", deviceNamespace, typeof(string), Unit.NONE), true));
			// EngineOn is declared separately from Ignition, and both are kept.
			field = new Message.MessageField("EngineOn", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// SatelliteCount is a count, yet it is declared as a double with Unit.NONE, as on AY5.
			field = new Message.MessageField("SatelliteCount", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// MainPower and BackupBattery both use Unit.VOLT. This list has no MainPowerLost flag,
			// which AY5 declares.
			field = new Message.MessageField("MainPower", "", deviceNamespace, typeof(double), Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("BackupBattery", "", deviceNamespace, typeof(double), Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// PulseCount is a unitless double, the same declaration as on AY5.
			field = new Message.MessageField("PulseCount", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// AV1 is a volt-valued double alongside AnalogInput1, and both are declared.
			field = new Message.MessageField("AV1", "", deviceNamespace, typeof(double), Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// MaxSpeed is declared in Unit.METER_PER_SECOND, as on AY5.
			field = new Message.MessageField("MaxSpeed", "", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// VIN is one of five fields with a non-empty description; the others are MCC, MNC, LAC
			// and MassAirFlowRate.
			field = new Message.MessageField("VIN", "Vehicle identification number", deviceNamespace, typeof(string), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// GsmSignalLevel and RXLEV are both unitless doubles declared in this definition.
			field = new Message.MessageField("GsmSignalLevel", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// MCC, MNC, LAC, CellID and RXLEV are numeric network values stored as double with no
			// unit.
			field = new Message.MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("CellID", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("RXLEV", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// GsmStatus is a double, while HomeNetwork is a bool that also uses Unit.NONE instead
			// of Unit.BOOLEAN.
			field = new Message.MessageField("GsmStatus", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("HomeNetwork", "", deviceNamespace, typeof(bool), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// The GPS antenna and timeout flags use Unit.NONE, even though their type is bool.
			field = new Message.MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(bool), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// GpsAntennaShortCircuit and GpsSignalTimeout appear only in this definition; AY5
			// declares only GpsAntennaDisconnected.
			field = new Message.MessageField("GpsAntennaShortCircuit", "", deviceNamespace, typeof(bool), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("GpsSignalTimeout", "", deviceNamespace, typeof(bool), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// EngineRPM is a unitless double in both definitions.
			field = new Message.MessageField("EngineRPM", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// The unit is given only in the description text, as grams per second, because the
			// field itself is declared with Unit.NONE.
			field = new Message.MessageField("MassAirFlowRate", "grams per second", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("EngineLoad", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("ThrottlePosition", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// The coolant temperature uses Unit.CELCIUS, while Temperature1 to Temperature4 use
			// Unit.DEGREE.
			field = new Message.MessageField("EngineCoolantTemperature", "", deviceNamespace, typeof(double), Unit.CELCIUS);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// Percent and ratio values such as FuelLevelPercent, EngineLoad and ThrottlePosition
			// carry Unit.NONE.
			field = new Message.MessageField("FuelLevelPercent", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// MIL is a bool with Unit.BOOLEAN, unlike the unitless engine values around it.
			field = new Message.MessageField("MIL", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// FuelUsed is the only field declared in Unit.LITER.
			field = new Message.MessageField("FuelUsed", "", deviceNamespace, typeof(double), Unit.LITER);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// RS232_Analog1 to RS232_Analog3 are unitless doubles, in contrast to AnalogInput1 and
			// AV1, which use Unit.VOLT.
			field = new Message.MessageField("RS232_Analog1", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("RS232_Analog2", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("RS232_Analog3", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// All reports
			field = new Message.MessageField("Report101", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			// The same fifteen report IDs are declared here as on AY5, in the groups 101 to 105,
			// 121 to 125 and 141 to 145.
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			// Each report flag, including this one, passes false to DeviceFieldProperty, matching
			// Report101 above.
			field = new Message.MessageField("Report102", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report103", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report104", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report105", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report121", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report122", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report123", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report124", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report125", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report141", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report142", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report143", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report144", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report145", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			// Motion and Impact come after the report flags but pass true. Impact is appended
			// last, so it ends the list this method adds.
			field = new Message.MessageField("Motion", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Impact", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
		}
	}
}
