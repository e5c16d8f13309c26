/*
 * Describes one telematics device type to the hosting framework. It gives a fixed identity (a
 * Guid, a name and a description) and a property namespace, and it adds one message field for each
 * signal the unit can report. InstallMessageFields receives a namespace and a list and only
 * appends to that list. Each entry pairs a MessageField (name, description, namespace, value type,
 * unit) with a boolean flag on its DeviceFieldProperty wrapper. The odometer properties return
 * name arrays that resolve only if the same strings were registered by InstallMessageFields, so
 * the two parts of the class must stay in step.
 */
using System;
using System.Collections.Generic;
using NLog;
using Privitix;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;
using WelmeRel.Online.Directory;
namespace WelmeRel.Jalterex
{
	/// <summary>
	/// Device definition for the Jalterex FM5300. It registers every signal the unit can report
	/// under the device namespace and names the signals the odometer is built from. Field names are
	/// plain strings, and the odometer arrays below refer back to them by exact text. A renamed
	/// field must be renamed in both places.
	/// </summary>
	[Serialize]
	[Loadable( Installable = true, Description = "Jalterex FM5300" )]
	public class FM5300DeviceDefinition : TelDeviceDefinition
	{
		#region Public accessors

		/// <summary>
		/// Serialized identity of this definition. It is meant to stay the same across runs, so the
		/// literal must not be edited once definitions have been stored.
		/// </summary>
		[Serialize]
		public override Guid DefaultGuid
		{
			// A new Guid is parsed from the same literal on every read, so every call yields an
			// equal value even though it is a fresh struct each time.
			get { return new Guid( "{1F225D79-176A-4D50-A103-A20F46FC68EF}" ); }
		}

		/// <summary>
		/// Serialized display name. It currently carries the same text as Description and as the
		/// Loadable attribute on the class.
		/// </summary>
		[Serialize]
		public override string Name
		{
			// Constant string with no per-instance state, so every instance reports the same name.
			get { return "Jalterex FM5300"; }
		}

		/// <summary>
		/// Unlike Name and DefaultGuid, this override has no [Serialize] attribute, so only the
		/// getter supplies it.
		/// </summary>
		public override string Description
		{
			// Same text as Name. Changing one does not change the other or the Loadable
			// attribute's Description.
			get { return "Jalterex FM5300"; }
		}



		/// <summary>
		/// Appends every field of this device to listFields in a fixed order. It never reads,
		/// clears or de-duplicates the list, so whatever the caller passed in stays in front of
		/// these entries. Every field is created in deviceNamespace, and the second
		/// DeviceFieldProperty argument is true for most fields and false for a few (FuelCounter,
		/// RFID, VirtualOdometer, OriginalSMS and the three DDD_ strings). Field names are the keys
		/// that other code, including the odometer arrays below, looks up, so spelling and case
		/// matter.
		/// </summary>
		protected override void InstallMessageFields( MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields )
		{
            // One local is reused for every field. Each assignment creates a new MessageField, and
            // the list keeps the reference it was given, so reassigning mfld does not change
            // entries already added.
            MessageField mfld;



            // The four digital inputs are boolean with Unit.BOOLEAN and an empty description. The
            // numbering starts at 1, not 0.
            mfld = new MessageField("DigitalInput1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("DigitalInput2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("DigitalInput3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("DigitalInput4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The analog inputs are doubles in volts. Their descriptions are filled in, unlike
            // those of the digital inputs.
            mfld = new MessageField("AnalogInput1", "Analog input 1", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("AnalogInput2", "Analog input 2", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("AnalogInput3", "Analog input 3", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("AnalogInput4", "Analog input 4", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The description says 0 to 5, but the field is a double with no unit and nothing here
            // clamps or checks the range.
            mfld = new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The profile number is stored as a double, not an integer, like most numeric fields
            // in this list.
            mfld = new MessageField("CurrentProfile", "Profile number", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // Speed is registered in metres per second, so any value arriving in another unit must
            // be converted before it is stored in this field.
            mfld = new MessageField("Speedometer", "", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The digital outputs use the same bool/BOOLEAN shape as the inputs.
            mfld = new MessageField("DigitalOutput1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("DigitalOutput2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // Supply and battery voltages are doubles in volts, like the analog inputs.
            mfld = new MessageField("PowerSupplyVoltage", "Power supply voltage", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("BatteryCurrent", "Battery current in Ampare", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // GNSS status is registered as a plain double with no unit.
            mfld = new MessageField("GNSSstatus", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("PcbTemperature", "PCB temperature", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The first temperature sensor has no number suffix. The next three are named
            // TemperatureSensor2 to TemperatureSensor4, so a loop over 1..4 would not reproduce
            // these names.
            mfld = new MessageField("TemperatureSensor", "Temperature sensor", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("TemperatureSensor2", "Temperature sensor2 (73)", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("TemperatureSensor3", "Temperature sensor3 (74)", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("TemperatureSensor4", "Temperature sensor4 (75)", deviceNamespace, typeof(double), Unit.DEGREE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // Four boolean fields whose names repeat the four temperature field names with a
            // _Valid suffix. They are registered right after those fields.
            mfld = new MessageField("TemperatureSensor_Valid", "", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("TemperatureSensor2_Valid", "", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("TemperatureSensor3_Valid", "", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("TemperatureSensor4_Valid", "", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The first field registered with the wrapper flag false. The description calls it a
            // difference of impulses on two lines, and it is kept as a unitless double.
            mfld = new MessageField("FuelCounter", "Difference of generated impulses on two signal lines", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, false));

            // The two fuel level meters are unitless doubles. Each is followed by its temperature
            // in Unit.CELCIUS.
            mfld = new MessageField("FuelLevelMeter1", "Fuel level meter 1", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("FuelTemperature1", "Fuel temperature 1", deviceNamespace, typeof(double), Unit.CELCIUS);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("FuelLevelMeter2", "Fuel level meter 2", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("FuelTemperature2", "Fuel temperature 2", deviceNamespace, typeof(double), Unit.CELCIUS);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // PDOP and HDOP are unitless doubles with empty descriptions.
            mfld = new MessageField("PDOP", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The satellite count is stored as a double, although the description speaks of a
            // count.
            mfld = new MessageField("SatelliteCount", "Number of satellites used in fix", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // Ten generic channels, CAN0 to CAN9, written out one by one, all unitless doubles.
            // Their numbering starts at 0, unlike most numbered groups here.
            mfld = new MessageField("CAN0", "CAN channel 0", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN1", "CAN channel 1", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN2", "CAN channel 2", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN3", "CAN channel 3", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN4", "CAN channel 4", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN5", "CAN channel 5", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN6", "CAN channel 6", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN7", "CAN channel 7", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN8", "CAN channel 8", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN9", "CAN channel 9", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The FMS fields carry a number inside their names (80, 81, 83 and so on). These
            // numbers are part of the lookup key and must be kept verbatim.
            mfld = new MessageField("FMS80_WheelBasedSpeed", "wheel based speed", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // Cruise control is the only boolean in the FMS group. The rest are doubles.
            mfld = new MessageField("FMS81_CruiseControlActive", "cruise control active", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("FMS83_PTO_State", "PTO state", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("FMS84_AcceleratorPedalPosition", "Accelerator Pedal Position", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("FMS85_EngineLoad", "Engine Percent Load At Current Speed X", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // FMS86_TotalFuelUsed is in litres. FMS138_TotalFuelUsed further down has a different
            // name and Unit.NONE, so the two are registered as separate fields.
            mfld = new MessageField("FMS86_TotalFuelUsed", "Engine total fuel used", deviceNamespace, typeof(double), Unit.LITER);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The text "%" is passed as the description argument, while the unit stays NONE.
            mfld = new MessageField("FMS87_FuelLevel", "%", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("FMS88_EngineRPM", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("FMS104_TotalEngineHours", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // Total distance in metres. This name is one of the three accumulating odometer
            // signals listed in OdometerAccSignals, so renaming it here breaks that lookup.
            mfld = new MessageField("FMS112_TotalDistance", "", deviceNamespace, typeof(double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("FMS135_FuelRate", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("FMS136_FuelEconomy", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("FMS138_TotalFuelUsed", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // IButton and IButton_Reverse are strings with the same description text, so only
            // their names tell them apart.
            mfld = new MessageField("IButton", "IButton in hex format", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("IButton_Reverse", "IButton in hex format", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // Connection state of the IButton as a boolean.
            mfld = new MessageField("IButton_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // RFID is a string like the IButton fields, but its wrapper flag is false.
            mfld = new MessageField("RFID", "RFID in hex format", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, false));

            mfld = new MessageField("Immobilizer", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("AuthorizedDriving", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // VirtualOdometer is in metres with the wrapper flag false. It is the only name
            // returned by OdometerDeltaSignals.
            mfld = new MessageField("VirtualOdometer", "Virtual Odometer", deviceNamespace, typeof(double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(mfld, false));

            // The cell ID, LAC, MCC, MNC and operator code are all held as unitless doubles, not
            // strings.
            mfld = new MessageField("CellID", "Cell ID", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("LAC", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("OperatorCode", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // Movement and trip state are booleans.
            mfld = new MessageField("Movement", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Trip", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The accelerometer value is a single unitless double.
            mfld = new MessageField("Accelerometer", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // Geozone01 to Geozone20 are written out by hand with two-digit numbers. A loop like
            // the ones further down would need a "D2" format (i.ToString("D2")) to produce the
            // same names, because plain concatenation gives "Geozone1".
            mfld = new MessageField("Geozone01", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone02", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone03", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone04", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone05", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone06", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone07", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone08", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone09", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone10", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone11", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone12", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone13", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone14", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone15", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone16", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone17", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone18", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone19", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Geozone20", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // Exit and enter of the automatic geofence are separate booleans, not one state field.
            mfld = new MessageField("AutoGeofenceExit", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("AutoGeofenceEnter", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The three harsh-event booleans are followed by matching *Value doubles and by the
            // HarshIndex pair.
            mfld = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("HarshBraking", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("HarshCornering", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("HarshIndex", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("HarshIndexValue", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("HarshAccelerationValue", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("HarshBrakingValue", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("HarshCorneringValue", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // Tachograph_111 to Tachograph_126 and then Tachograph_129 to Tachograph_131 are
            // written out one by one. Numbers 127 and 128 are not registered in this method.
            mfld = new MessageField("Tachograph_111", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_112", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_113", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_114", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_115", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_116", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_117", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_118", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_119", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_120", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_121", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_122", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_123", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_124", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_125", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_126", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_129", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_130", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_131", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The loop runs with i from 183 up to and including 194, which gives twelve fields.
            // For example, i = 192 gives "Tachograph_192", which OdometerAccSignals names. Plain
            // concatenation adds no zero padding. The fields created here are unitless doubles
            // with the flag true, like the hand-written tachograph fields above.
            for (int i = 183; i <= 194; i++)
            {
                mfld = new MessageField("Tachograph_" + i, "", deviceNamespace, typeof(double), Unit.NONE);
                listFields.Add(new DeviceFieldProperty(mfld, true));
            }
            // The loop adds AxleWeight_1 through AxleWeight_15, fifteen fields with no zero
            // padding, so the first name is AxleWeight_1 and not AxleWeight_01, unlike the Geozone
            // names.
            for (int i = 1; i <= 15; i++)
            {
                mfld = new MessageField("AxleWeight_" + i, "", deviceNamespace, typeof(double), Unit.NONE);
                listFields.Add(new DeviceFieldProperty(mfld, true));
            }

            // The two driver IDs and the VIN are strings, not numbers.
            mfld = new MessageField("Tachograph_Driver1_ID", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("Tachograph_Driver2_ID", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("VIN", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The CAN200 vehicle distance is in metres and is the third accumulating odometer
            // signal. The CAN200 total fuel used and fuel level are in litres, while the
            // percentage, RPM and pedal fields are unitless.
            mfld = new MessageField("CAN200_VehicleDistance", "", deviceNamespace, typeof(double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN200_TotalFuelUsed", "", deviceNamespace, typeof(double), Unit.LITER);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN200_FuelLevelPerCent", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN200_FuelLevel", "", deviceNamespace, typeof(double), Unit.LITER);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN200_EngineRPM", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The CAN200 vehicle speed uses metres per second, like Speedometer and
            // FMS80_WheelBasedSpeed.
            mfld = new MessageField("CAN200_VehicleSpeed", "", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("CAN200_AccPedalPosition", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The iBox battery voltage is in volts. The three iBox hour counters are unitless
            // doubles.
            mfld = new MessageField("iBox_BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("iBox_TotalElectricHours", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("iBox_TotalVehicleHours", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            mfld = new MessageField("iBox_TotalEngineHours", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, true));

            // The last four fields (OriginalSMS and the three DDD_ strings) are all strings with
            // the wrapper flag false, which closes the list.
            mfld = new MessageField("OriginalSMS", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, false));

            mfld = new MessageField("DDD_Requested", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, false));

            mfld = new MessageField("DDD_Sent", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, false));

            mfld = new MessageField("DDD_Errors", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(mfld, false));

        }

		/// <summary>
		/// Returns a fixed enum member rather than anything derived from the fields above, and it
		/// is not marked [Serialize].
		/// </summary>
		public override PropertyNamespace PropertyNamespace
		{
			get { return PropertyNamespace.FM5300_LVCAN200; }
		}

		#region Odometer

        /// <summary>
        /// Constant true. It states that the odometer name arrays below are meant to be used for
        /// this device.
        /// </summary>
        [Serialize]
        public override bool SupportsOdometer
        {
            get { return true; }
        }

        /// <summary>
        /// Delta-style odometer inputs. A new array is built on every call, so a caller that
        /// changes the returned array does not affect later reads.
        /// </summary>
        [Serialize]
        public override string[] OdometerDeltaSignals
        {
            // The single entry must equal the name registered for VirtualOdometer in
            // InstallMessageFields, character for character.
            get { return ( new string[] { "VirtualOdometer" } ); }
        }

        /// <summary>
        /// Accumulating odometer inputs, also returned as a fresh array on each read. All three
        /// names are registered in InstallMessageFields: Tachograph_192 by the 183..194 loop, and
        /// the other two as explicit fields in metres.
        /// </summary>
        [Serialize]
        public override string[] OdometerAccSignals
        {
            // Removing Tachograph_192 from the loop range, or renaming FMS112_TotalDistance or
            // CAN200_VehicleDistance, would leave an entry here with no matching registered field.
            get { return ( new string[] { "Tachograph_192", "FMS112_TotalDistance", "CAN200_VehicleDistance" } ); }
        }

		#endregion

		#endregion

	}
}
