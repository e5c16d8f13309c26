/*
 * Defines an installable device type: fixed getters supply its GUID, name and description, and two
 * overrides fill lists owned by the caller. SetDefaultMetaFields adds one boolean meta field and
 * then defers to the base class. InstallMessageFields appends the 169 message fields this type can
 * carry, each tagged with a CLR type and a unit. Upgrade checks the previous installed version
 * and, for exactly 3.1.0.5327, runs the nested UpgradeDAO to delete seven stale field links from
 * the database before calling the base upgrade. Everything not overridden here is inherited from
 * ATrackDeviceDefinitionWithCamera.
 */
using Unit = Privitix.Unit;
using System;
using System.Collections.Generic;
using Privitix.Message;
using Privitix;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online;

namespace WelmeRel.ATrack
{
    /// <summary>
    /// Device Definition for ATrack AT5
    /// </summary>
    [SerializeAttribute()]
    [LoadableAttribute( Installable = true, Description = "ATrack AT5" )]
    public class ATrackDeviceDefinitionAT5 : ATrackDeviceDefinitionWithCamera
    {        
        /// <summary>
        /// Gets the default GUID
        /// </summary>
        [SerializeAttribute()]
        public override System.Guid DefaultGuid
        {
            // The identity is rebuilt from a constant on each read rather than stored in a field.
            get
            {
                // Each call parses the same braced literal into a new Guid. Every read therefore
                // returns an equal value. Guid is a value type, so a caller that changes its copy
                // cannot change the identity of this type.
                return new Guid( "{109B1DF5-F96F-4845-81D6-7D485A797986}" );
            }
        }
        /// <summary>
        /// Gets the name of this type
        /// </summary>
        [SerializeAttribute()]
        public override string Name
        {
            // Serialized with the object, like DefaultGuid.
            get
            {
                // Returns the same literal as Description, but the two are separate overrides, so
                // changing one text leaves the other as it is.
                return "ATrack AT5";
            }
        }
        
		/// <summary>
		/// Gets the description for this type
		/// </summary>
		public override string Description
		{
			// Unlike Name and DefaultGuid, this override carries no SerializeAttribute.
			get
			{
				return "ATrack AT5";
			}
		}
        
		/// <summary>
		/// Install the meta fields
		/// </summary>
		protected override void SetDefaultMetaFields( System.Collections.Generic.List<Online.Directory.DeviceDefinitionMetaField> listMetaFields )
		{
            // The new meta field is appended before the base call, so it comes ahead of anything
            // the base method adds to the same list. It is declared as System.Boolean, and false
            // is passed as its third constructor argument.
            listMetaFields.Add( new WelmeRel.Online.Directory.DeviceDefinitionMetaField( "Enable Iridium Communication", typeof( System.Boolean ), false ) );
		    // Deferring to the base afterwards keeps whatever meta fields the base method
		    // contributes. Without this call, the entry above would be the only one this override
		    // installs.
		    base.SetDefaultMetaFields( listMetaFields );
		}

        /// <summary>
        /// Installs the message fields for the device definition record
        /// </summary>
       protected override void InstallMessageFields( Privitix.Message.MessageNamespace deviceNamespace, System.Collections.Generic.List<WelmeRel.Online.Directory.DeviceFieldProperty> retListEntries )
        {

            // Add the Report ID First
            MessageField messageField = new MessageField( "ReportID", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            // Entries are appended in source order to a list the caller owns. Nothing is cleared
            // first, so entries already in the list stay ahead of these. This override does not
            // call the base method. In total it appends 169 entries: 125 written out one by one
            // and 44 from the tyre loop at the end.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Add the Accumulated Odometer
            messageField = new MessageField( "OdometerAcc", "", deviceNamespace, typeof( double ), Privitix.Unit.METER );
            // The accumulated odometer is a double tagged METER, the same unit used below for
            // CAN_Odometer and CAN_ServiceDistance.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Add the HDOP
            messageField = new MessageField( "HDOP", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            // HDOP is stored as a unitless double, so fractional values such as 1.2 keep their
            // precision.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Add the Text fields
            {
                // The braces only group the two string fields. No local is declared inside them,
                // so they have no effect on scope.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "TextMessage", "", deviceNamespace, typeof( string ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "TextMessage2", "", deviceNamespace, typeof( string ), Privitix.Unit.NONE ), true ) );
            }

            // Add the Inputs
            messageField = new MessageField( "Ignition", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            // Ignition is a boolean of its own, separate from the numbered digital inputs and from
            // EngineOn further down.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            
            // Input 0
            messageField = new MessageField( "Input0", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            // The digital inputs are numbered from zero, Input0 to Input5, six fields in all. The
            // outputs below run Output1 to Output4 and the analog inputs AnalogInput1 to
            // AnalogInput3, so the numbering differs between groups.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // Input 1
            messageField = new MessageField( "Input1", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // Input 2
            messageField = new MessageField( "Input2", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // Input 3
            messageField = new MessageField( "Input3", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // Input 4
            messageField = new MessageField( "Input4", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // Input 5
            messageField = new MessageField( "Input5", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Add the Outputs
            // Output 1
            messageField = new MessageField( "Output1", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            // Four output states, each a bool tagged BOOLEAN like the inputs above.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // Output 2
            messageField = new MessageField( "Output2", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // Output 3
            messageField = new MessageField( "Output3", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // Output 4
            messageField = new MessageField( "Output4", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Analog Values
            // Input 1
            messageField = new MessageField( "AnalogInput1", "", deviceNamespace, typeof( double ), Privitix.Unit.VOLT );
            // The analog inputs are doubles tagged VOLT, so a reading such as 12.4 keeps its
            // decimals.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // Input 2
            messageField = new MessageField( "AnalogInput2", "", deviceNamespace, typeof( double ), Privitix.Unit.VOLT );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // Input 3
            messageField = new MessageField( "AnalogInput3", "", deviceNamespace, typeof( double ), Privitix.Unit.VOLT );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Driver ID
            messageField = new MessageField( "DriverID", "", deviceNamespace, typeof( string ), Privitix.Unit.NONE );
            // DriverID is typed string, not double. An identifier with leading zeros or letters
            // therefore keeps its exact text.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Engine ON
            messageField = new MessageField( "EngineOn", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            // EngineOn is a separate flag from Ignition, so the two can hold different values in
            // one message.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Satellite Count
            messageField = new MessageField( "SatelliteCount", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            // Counts such as the satellite count are declared as double, not as an integer type.
            // The same applies to PulseCount, CellID and the CAN counters below.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Power Monitoring
            messageField = new MessageField( "MainPower", "", deviceNamespace, typeof( double ), Privitix.Unit.VOLT );
            // MainPower and BackupBattery are voltages as doubles. MainPowerLost, added between
            // them, is a bool.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            messageField = new MessageField( "MainPowerLost", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            messageField = new MessageField( "BackupBattery", "", deviceNamespace, typeof( double ), Privitix.Unit.VOLT );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Pulse Count
            messageField = new MessageField( "PulseCount", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            // PulseCount is a unitless double.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // AV1
            messageField = new MessageField( "AV1", "", deviceNamespace, typeof( double ), Privitix.Unit.VOLT );
            // AV1 is another VOLT double, declared apart from AnalogInput1 to AnalogInput3.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Max Speed
            messageField = new MessageField( "MaxSpeed", "", deviceNamespace, typeof( double ), Privitix.Unit.METER_PER_SECOND );
            // MaxSpeed is tagged METER_PER_SECOND. A speed of 72 km/h held in this unit is 72 /
            // 3.6 = 20.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // GSM Level
            messageField = new MessageField( "GsmSignalLevel", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            // The signal level has no unit attached; only its numeric value is kept.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // MCC
            messageField = new MessageField( "MCC", "Mobile Country Code", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            // The cell-network identifiers are doubles, so a code written with leading zeros, such
            // as an MNC of 01, is held only as the number 1.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // MNC
            messageField = new MessageField( "MNC", "Mobile Network Code", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // LAC
            messageField = new MessageField( "LAC", "Local Area Code", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // Cell ID
            messageField = new MessageField( "CellID", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // RXLEV
            messageField = new MessageField( "RXLEV", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // GSM Status
            messageField = new MessageField( "GsmStatus", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            // GsmStatus is a numeric code, not a flag.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // Home Network
            messageField = new MessageField( "HomeNetwork", "", deviceNamespace, typeof( bool ), Privitix.Unit.NONE );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // GPS Antenna Disconnected
            messageField = new MessageField( "GpsAntennaDisconnected", "", deviceNamespace, typeof( bool ), Privitix.Unit.NONE );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Engine RPM
            messageField = new MessageField( "EngineRPM", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            // Engine RPM is tagged Unit.NONE, like CAN_ActualEngineSpeed.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Report IDs
            {
                // The fifteen report flags, 101 to 105, 121 to 125 and 141 to 145, are the only
                // entries in this method wrapped with false rather than true. Each one is a bool
                // tagged BOOLEAN.
                messageField = new MessageField( "Report101", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                messageField = new MessageField( "Report102", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                messageField = new MessageField( "Report103", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                messageField = new MessageField( "Report104", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                messageField = new MessageField( "Report105", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                // The second group of five report flags starts at 121.
                messageField = new MessageField( "Report121", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                messageField = new MessageField( "Report122", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                messageField = new MessageField( "Report123", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                messageField = new MessageField( "Report124", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                messageField = new MessageField( "Report125", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                // The third group of five report flags starts at 141.
                messageField = new MessageField( "Report141", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                messageField = new MessageField( "Report142", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                messageField = new MessageField( "Report143", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                messageField = new MessageField( "Report144", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );

                messageField = new MessageField( "Report145", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
                retListEntries.Add( new DeviceFieldProperty( messageField, false ) );
            }

            // Motion
            messageField = new MessageField( "Motion", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            // Motion and Impact are wrapped with true again, ending the run of report flags.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Impact
            messageField = new MessageField( "Impact", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            // The three force components are unitless doubles that sit beside the Impact flag.
            messageField = new MessageField( "Xforce", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            messageField = new MessageField( "Yforce", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            messageField = new MessageField( "Zforce", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );

            // Temps
            messageField = new MessageField( "Temperature1", "", deviceNamespace, typeof( double ), Privitix.Unit.DEGREE );
            // Four sensor pairs follow, each a Temperature value in DEGREE plus a
            // TempN_Disconnected flag. The two names in a pair use different prefixes, Temperature
            // and Temp, and code that reads them must use the names as written here.
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            messageField = new MessageField( "Temp1_Disconnected", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            messageField = new MessageField( "Temperature2", "", deviceNamespace, typeof( double ), Privitix.Unit.DEGREE );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            messageField = new MessageField( "Temp2_Disconnected", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            messageField = new MessageField( "Temperature3", "", deviceNamespace, typeof( double ), Privitix.Unit.DEGREE );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            messageField = new MessageField( "Temp3_Disconnected", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            messageField = new MessageField( "Temperature4", "", deviceNamespace, typeof( double ), Privitix.Unit.DEGREE );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            messageField = new MessageField( "Temp4_Disconnected", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN );
            retListEntries.Add( new DeviceFieldProperty( messageField, true ) );
            
            // CAN
            {
                // The 59 fields named CAN_ follow. Distances are in METER, fuel volumes in LITER,
                // speeds in METER_PER_SECOND and the turbo pressure in PASCAL.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_Odometer", "", deviceNamespace, typeof( double ), Privitix.Unit.METER ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TotalFuel", "", deviceNamespace, typeof( double ), Privitix.Unit.LITER ), true ) );
                // Engine hours and the CAN_Duration fields below are tagged Unit.NONE, so no time
                // unit is attached to them.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_EngineHours", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_ActualSpeed", "", deviceNamespace, typeof( double ), Privitix.Unit.METER_PER_SECOND ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_ActualEngineSpeed", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_ActualEngineTorque", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_KickdownSwitch", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_AcceleratorPedalPosition", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_BrakeSwitch", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_ClutchSwitch", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_CruiseActive", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN ), true ) );
                // CAN_PTOActive is a double, while the other Active and Switch entries in this run
                // are bools.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_PTOActive", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );

                // CAN_FuelLevel has no unit. CAN_EngineTemperature uses CELCIUS, while
                // Temperature1 to Temperature4 above use DEGREE.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_FuelLevel", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_EngineTemperature", "", deviceNamespace, typeof( double ), Privitix.Unit.CELCIUS ), true ) );

                // Pressures are in PASCAL, so a turbo pressure of 1.5 bar is held as 150000.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TurboPressure", "", deviceNamespace, typeof( double ), Privitix.Unit.PASCAL ), true ) );
                // Four axle weights, numbered 0 to 3, each a unitless double.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_AxleWeight0", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_AxleWeight1", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_AxleWeight2", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_AxleWeight3", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_ServiceDistance", "", deviceNamespace, typeof( double ), Privitix.Unit.METER ), true ) );
                // System.String is the same type as the string keyword used elsewhere, so these
                // two fields are typed exactly like DriverID.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_VehicleID", "", deviceNamespace, typeof( System.String ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_VehicleRegNumber", "", deviceNamespace, typeof( System.String ), Privitix.Unit.NONE ), true ) );

                // The CAN date and time come as eight separate doubles, not one timestamp. Any
                // code that builds a time from them has to combine the parts, including the hour
                // and minute offsets.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_Year", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_Month", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_Day", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_Hours", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_Minutes", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_Seconds", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_LocalMinuteOffset", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_LocalHourOffset", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );

                // Tachograph state: recognition and overspeed are bools, while the work states are
                // numeric codes, one per driver.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoDriveRecognise", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoWorkStateDrive1", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoWorkStateDrive2", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );

                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoOverspeed", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN ), true ) );

                // One card-present flag per driver slot.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoDriver1CardPresent", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoDriver2CardPresent", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN ), true ) );

                // Time states, direction and performance are numeric values.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoTimeStateDriver1", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoTimeStateDriver2", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );

                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoDirection", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoPerformance", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );

                // Handling info and tacho event are bools. The tacho vehicle speed uses
                // METER_PER_SECOND, like CAN_ActualSpeed.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoHandlingInfo", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoEvent", "", deviceNamespace, typeof( bool ), Privitix.Unit.BOOLEAN ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_TachoVehicleSpeed", "", deviceNamespace, typeof( double ), Privitix.Unit.METER_PER_SECOND ), true ) );

                // Both CAN driver IDs are strings, matching DriverID above.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_Driver1ID", "", deviceNamespace, typeof( string ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_Driver2ID", "", deviceNamespace, typeof( string ), Privitix.Unit.NONE ), true ) );

                // Durations, fuel used in LITER and usage counters close the CAN block. The names
                // are kept as written, including the lower-case u in CAN_FuelusedDuringIdle and
                // CAN_FuelusedDuringPTO.
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_DurationDriving", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_DurationCruiseActive", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_IdlingTime", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_FuelusedDuringIdle", "", deviceNamespace, typeof( double ), Privitix.Unit.LITER ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_DurationOfPTO", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_FuelusedDuringPTO", "", deviceNamespace, typeof( double ), Privitix.Unit.LITER ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_NumberOfBrakeApplications", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_THRBrake", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_NumberOfClutchPresses", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_IdleDuration", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_DurationEngineTorque", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_DurationSpeed", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_DurationRPM", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );
                retListEntries.Add( new DeviceFieldProperty( new MessageField( "CAN_DurationOfAcceleration", "", deviceNamespace, typeof( double ), Privitix.Unit.NONE ), true ) );

                // The loop runs i = 1 to 22 inclusive and adds two entries per pass, 44 in all.
                // The order interleaves: TyrePressure1, TyreTemperature1, TyrePressure2 and so on,
                // so any position-based reading must follow this pairing.
                for ( int i = 1; i <= 22; ++i )
                {
                    // Concatenating the int gives unpadded names, for example "TyrePressure" + 7
                    // gives TyrePressure7 and + 22 gives TyrePressure22. The pressure is tagged
                    // PASCAL.
                    retListEntries.Add( new DeviceFieldProperty( new MessageField( "TyrePressure" + i, "", deviceNamespace, typeof( double ), Privitix.Unit.PASCAL ), true ) );
                    // The temperature of the same tyre follows right after its pressure and is
                    // tagged DEGREE, like Temperature1 to Temperature4.
                    retListEntries.Add( new DeviceFieldProperty( new MessageField( "TyreTemperature" + i, "", deviceNamespace, typeof( double ), Privitix.Unit.DEGREE ), true ) );
                }
            }
        }


        /// <summary>
        /// Upgrades the device definition.
        /// </summary>
        /// <param name="typeInfo">The type info.</param>
        public override void Upgrade( LoadableType typeInfo )
        {
            // This is an exact string comparison with one value. An install coming from any other
            // old version, such as 3.1.0.5326, skips the cleanup, and a null OldVersion simply
            // compares as unequal. A null typeInfo would throw NullReferenceException here, before
            // the base is reached.
            if ( typeInfo.OldVersion == "3.1.0.5327" )
                new UpgradeDAO().UpgradeFrom5327();

            // The base upgrade runs in every case, and always after the optional cleanup, so any
            // base steps see the tables with the seven stale links already removed.
            base.Upgrade( typeInfo );
        }

        /// <summary>
        /// Data Access Object for the upgrade
        /// </summary>
        private class UpgradeDAO : Privitix.DAO.DAOBase
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="UpgradeDAO"/> class.
            /// </summary>
            public UpgradeDAO()
                : base( (string)null )
            {
            }

            /// <summary>
            /// Deletes fields in Device Definitions of this type created before
            /// ATrackDeviceDefinitionAT5 3.1.0.5327.
            /// </summary>
            public void UpgradeFrom5327()
            {
                // The first statement deletes dictionary entries that point to any msg_field named
                // one of seven names, but only in dictionaries linked to a device_def whose
                // bo_type equals this class's full name. That type name is a literal, so renaming
                // the class or namespace does not change it. None of the seven names are among the
                // fields InstallMessageFields adds. The msg_field rows themselves are not deleted
                // here.
                ExecuteNonQuery( "DELETE FROM msg_field_dictionary_entry " +
                    "WHERE in_msg_field_id IN " +
                    "(SELECT msg_field_id FROM msg_field WHERE name in " +
                    "('MassAirFlowRate', 'EngineLoad', 'ThrottlePosition'," +
                    " 'EngineCoolantTemperature', 'FuelLevelPercent', 'MIL', 'FuelUsed')) " +
                    "AND msg_field_dict_id IN " +
                    "(SELECT DISTINCT msg_field_dict_id FROM device_def_msg_field_dictionary" +
                    " WHERE dev_def_id IN " +
                    "(SELECT dev_def_id FROM device_def WHERE bo_type = 'WelmeRel.ATrack.ATrackDeviceDefinitionAT5'));" );

                // The second statement removes the matching device_def_field links for the same
                // seven names and the same bo_type, and runs after the dictionary entries are
                // gone. Running the upgrade again deletes nothing more unless such rows have been
                // created since.
                ExecuteNonQuery( "DELETE FROM device_def_field WHERE " +
                    "msg_field_id IN " +
                    "(SELECT msg_field_id FROM msg_field WHERE name in " +
                    "('MassAirFlowRate', 'EngineLoad', 'ThrottlePosition'," +
                    " 'EngineCoolantTemperature', 'FuelLevelPercent', 'MIL', 'FuelUsed')) " +
                    "AND dev_def_id IN " +
                    "(SELECT dev_def_id FROM device_def WHERE bo_type = 'WelmeRel.ATrack.ATrackDeviceDefinitionAT5')" );
            }
        }
    }
}
