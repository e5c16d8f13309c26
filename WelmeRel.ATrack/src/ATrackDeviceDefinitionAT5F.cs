/*
 * Declares the installable ATrack AT5F device definition, a subclass of
 * ATrackDeviceDefinitionWithCamera whose identity members return fixed literals and whose
 * InstallMessageFields override appends this model's message fields to a list the caller supplies.
 * Each field is built as a Privitix MessageField from a name, an optional description, the device
 * namespace, a CLR value type and a unit. Each field is then wrapped in a DeviceFieldProperty
 * together with a boolean flag. The class holds no state of its own, so repeated calls to any
 * member give equal results. Entries reach the list in the order they are written below.
 */
using Unit = Privitix.Unit;
using System;
using System.Collections.Generic;

using Privitix.Serialization;
using WelmeRel.Online.Directory;

namespace WelmeRel.ATrack
{
	#region ATrackDeviceDefinition

	///<summary>
	///ATrack Device Server Definition class.
	///</summary>
    [Serialize()]
    [Privitix.Reflection.Loadable(Description = "ATrack AT5F", Installable = true)]
	public class ATrackDeviceDefinitionAT5F  : ATrackDeviceDefinitionWithCamera
    {
        /// <summary>
        /// Marked Serialize like Name. The getter parses the same braced literal on every call
        /// rather than caching a Guid, so each call returns a new but equal value.
        /// </summary>
        [Serialize()]
        public override Guid DefaultGuid
        {
            get { return new Guid("{6550D4A1-32EC-481B-AEDF-184D4E744229}"); }
        }

        /// <summary>
        /// Holds the same text as the Loadable attribute's Description and the Description property
        /// below. Changing one of the three leaves the others with the old text unless they are
        /// edited too.
        /// </summary>
        [Serialize()]
        public override string Name
        {
            get { return "ATrack AT5F"; }
        }

		///<summary>
		///property Description glue in MP. Does not call base
		///</summary>
		public override string Description 
		{
			// Unlike DefaultGuid and Name, this override carries no Serialize attribute, even
			// though it returns the same literal as Name.
			get {return "ATrack AT5F";}
		}

			
		///<summary>
		///InstallMessageFields
		///Add MessageFields to be installed
		///</summary>
		///<param name="deviceNamespace">
		///MessageNamespace
		///</param>
		///<param name="retListEntries">
		///List of fields to be installed
		///</param>
		protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
		{
			// One local is reused for every field. Reassigning it never changes entries already
			// added, because each Add receives its own newly constructed MessageField before the
			// variable moves on.
			Privitix.Message.MessageField field;
			
			#region ATrack AT5F

			// Identifier-like and count-like values such as ReportID, SatelliteCount, MCC and
			// CellID are declared as double with Unit.NONE rather than as integer types. Code
			// reading them should therefore expect double values.
			field = new Privitix.Message.MessageField("ReportID", "", deviceNamespace,typeof(double),Privitix.Unit.NONE);
			// The second DeviceFieldProperty argument is true for every entry in this method
			// except the Report1xx group further down, which passes false.
			retListEntries.Add(new DeviceFieldProperty(field, true));
				
			// The odometer field is the only one in this method declared with Unit.METER. The unit
			// belongs to the field definition, not to any individual value added here.
			field = new Privitix.Message.MessageField("OdometerAcc", "", deviceNamespace,typeof(double),Privitix.Unit.METER);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("HDOP", "", deviceNamespace,typeof(double),Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// These two string fields are built inline without the shared local. This is
			// equivalent to the assign-then-add pattern used elsewhere, since only the constructed
			// object is passed to Add.
			retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("TextMessage", "", deviceNamespace,typeof(string),Privitix.Unit.NONE), true));
			retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("TextMessage2", "", deviceNamespace,typeof(string),Privitix.Unit.NONE), true));

			// Ignition and EngineOn are separate boolean fields with distinct names, so one is
			// never derived from the other here.
			field = new Privitix.Message.MessageField("Ignition", "", deviceNamespace,typeof(bool),Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
				
			// The digital inputs are numbered Input0 to Input5, while outputs and analog inputs
			// start at 1. The names are literal keys, so renumbering them renames the fields.
			field = new Privitix.Message.MessageField("Input0", "",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
				
			field = new Privitix.Message.MessageField("Input1", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
				
			field = new Privitix.Message.MessageField("Input2", "",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
				
			field = new Privitix.Message.MessageField("Input3", "", deviceNamespace,typeof(bool),Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
				
			field = new Privitix.Message.MessageField("Input4", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
				
			field = new Privitix.Message.MessageField("Input5", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// Four boolean output fields, Output1 to Output4, all with Unit.BOOLEAN and the flag
			// set to true.
			field = new Privitix.Message.MessageField("Output1", "",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
				
			field = new Privitix.Message.MessageField("Output2", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
				
			field = new Privitix.Message.MessageField("Output3", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
				
			field = new Privitix.Message.MessageField("Output4", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// Three analog inputs, AnalogInput1 to AnalogInput3, are declared as double in
			// Unit.VOLT.
			field = new Privitix.Message.MessageField("AnalogInput1", "", deviceNamespace,typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("AnalogInput2", "", deviceNamespace,typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("AnalogInput3", "", deviceNamespace,typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// DriverID is a string field kept apart from the FMS_Driver1ID and FMS_Driver2ID
			// strings registered in the FMS region.
			field = new Privitix.Message.MessageField("DriverID", "", deviceNamespace,typeof(string),Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("EngineOn", "",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("SatelliteCount", "", deviceNamespace,typeof(double),Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// MainPower is a voltage reading. MainPowerLost, two entries later, is a separate
			// boolean, so the two are registered independently.
			field = new Privitix.Message.MessageField("MainPower", "", deviceNamespace,typeof(double),Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("MainPowerLost", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// The backup battery is declared in Unit.VOLT like MainPower and the analog inputs.
			field = new Privitix.Message.MessageField("BackupBattery", "", deviceNamespace,typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("PulseCount", "",deviceNamespace, typeof(double),Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// AV1 is another double in Unit.VOLT, separate from the three AnalogInput fields.
			field = new Privitix.Message.MessageField("AV1", "", deviceNamespace,typeof(double), Privitix.Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// MaxSpeed uses Unit.METER_PER_SECOND, the same unit constant as FMS_WheelBasedSpeed
			// and FMS_TachoVehicleSpeed.
			field = new Privitix.Message.MessageField("MaxSpeed", "",deviceNamespace, typeof(double),Privitix.Unit.METER_PER_SECOND);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("GsmSignalLevel", "", deviceNamespace,typeof(double),Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// MCC, MNC and LAC are the only fields in this method passed a non-empty description
			// string. Every other field gets an empty description.
			field = new Privitix.Message.MessageField("MCC", "Mobile Country Code", deviceNamespace,typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("MNC", "Mobile Network Code", deviceNamespace,typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("LAC", "Local Area Code",deviceNamespace, typeof(double),Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// The cell and radio fields, CellID, RXLEV and GsmStatus, are all declared as double
			// with Unit.NONE.
			field = new Privitix.Message.MessageField("CellID","", deviceNamespace,typeof(double),Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("RXLEV","", deviceNamespace,typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			
			field = new Privitix.Message.MessageField("GsmStatus","",deviceNamespace, typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("HomeNetwork","", deviceNamespace,typeof(bool), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("GpsAntennaDisconnected", "",deviceNamespace,typeof(bool), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// This EngineRPM and FMS_EngineRPM in the FMS region are two separately named fields,
			// both double with Unit.NONE.
			field = new Privitix.Message.MessageField("EngineRPM","", deviceNamespace,typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// The Report fields are the only entries created with the flag set to false. They come
			// in three groups of five: 101–105, 121–125 and 141–145, all boolean.
			field = new Privitix.Message.MessageField("Report101","", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			field = new Privitix.Message.MessageField("Report102", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			field = new Privitix.Message.MessageField("Report103", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			field = new Privitix.Message.MessageField("Report104", "",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			field = new Privitix.Message.MessageField("Report105","", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			// The second Report group, 121 to 125, follows the same shape: a boolean with
			// Unit.BOOLEAN and the flag set to false.
			field = new Privitix.Message.MessageField("Report121", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			field = new Privitix.Message.MessageField("Report122", "",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			field = new Privitix.Message.MessageField("Report123", "",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			field = new Privitix.Message.MessageField("Report124","", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			field = new Privitix.Message.MessageField("Report125", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			// The third Report group, 141 to 145, closes the false-flagged run. Every entry after
			// it uses true again.
			field = new Privitix.Message.MessageField("Report141","", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			field = new Privitix.Message.MessageField("Report142", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			field = new Privitix.Message.MessageField("Report143", "",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			field = new Privitix.Message.MessageField("Report144","", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));

			field = new Privitix.Message.MessageField("Report145", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, false));
			
			// Motion and Impact are plain boolean fields, distinct from FMS_Motion in the FMS
			// region.
			field = new Privitix.Message.MessageField("Motion","", deviceNamespace, typeof(bool),Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("Impact", "", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// Xforce, Yforce and Zforce are three double fields with Unit.NONE, one per axis name.
			field = new Privitix.Message.MessageField("Xforce", "", deviceNamespace,typeof(double), Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("Yforce", "",deviceNamespace, typeof(double),Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("Zforce","", deviceNamespace,typeof(double),Privitix.Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// Temperature1 and Temperature2 use Unit.DEGREE, while the FMS temperature fields use
			// Unit.CELCIUS. Consumers comparing them see two different unit constants. Each
			// temperature is followed by its own Temp_Disconnected boolean.
			field = new Privitix.Message.MessageField("Temperature1", "",deviceNamespace, typeof(double), Privitix.Unit.DEGREE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("Temp1_Disconnected","",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("Temperature2", "",deviceNamespace, typeof(double),Privitix.Unit.DEGREE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			field = new Privitix.Message.MessageField("Temp2_Disconnected","", deviceNamespace,typeof(bool), Privitix.Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			#region FMS Fields

            // Every FMS entry is built inline and flagged true. The FMS_ prefix keeps these names
            // apart from similarly named fields above, such as Motion and EngineRPM.
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_CruiseControl", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_BrakePedal", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_ClutchPedal", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
            // Pedal position, engine load and fuel level are doubles with Unit.NONE, so no unit
            // scaling is attached to them.
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_AccelerationPedal", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_EngineLoad", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_FuelLevel", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            // Driver working state and driver time are doubles, while the driver card fields are
            // booleans and the driver IDs at the end are strings.
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_Driver1Working", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_Driver2Working", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_Driver1Time", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_Driver2Time", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_Motion", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_OverSpeed", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_Driver1Card", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_Driver2Card", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN), true));
            // Coolant and ambient air temperatures carry Unit.CELCIUS, spelled as the constant
            // stands.
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_EngineCoolantTemp", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS), true));
            // Wheel-based speed and tachograph speed both use Unit.METER_PER_SECOND, matching
            // MaxSpeed.
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_WheelBasedSpeed", "", deviceNamespace, typeof(double), Privitix.Unit.METER_PER_SECOND), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_EngineRPM", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            // Five axle weight fields, numbered 0 to 4 and spelled FMS_AxelWeight as they stand,
            // all declared as double with Unit.NONE.
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_AxelWeight0", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_AxelWeight1", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_AxelWeight2", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_AxelWeight3", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_AxelWeight4", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            // The service distance and FMS_VehicleDistance use Unit.NONE, unlike OdometerAcc,
            // which is declared in Unit.METER.
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_ServiceDistance", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_TachoVehicleSpeed", "", deviceNamespace, typeof(double), Privitix.Unit.METER_PER_SECOND), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_AmbientAirTemp", "", deviceNamespace, typeof(double), Privitix.Unit.CELCIUS), true));
            // Fuel rate, fuel economy, total fuel used and total engine hours are all doubles with
            // Unit.NONE.
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_FuelRate", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_FuelEconomy", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_TotalFuelUsed", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_TotalEngineHours", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_VehicleDistance", "", deviceNamespace, typeof(double), Privitix.Unit.NONE), true));
            // The driver IDs are the last entries added. The method returns nothing, so the list
            // passed in is its only output.
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_Driver1ID", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));
            retListEntries.Add(new DeviceFieldProperty(new Privitix.Message.MessageField("FMS_Driver2ID", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));
			#endregion

			#endregion
		
		}

		#endregion	
    }
}
