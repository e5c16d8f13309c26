/*
 * Declares the ATrack AS3 device definition, a loadable and serializable subclass of
 * ATrackDeviceDefinitionWithCrash, with a fixed GUID, a name and its field list.
 * InstallMessageFields appends 33 DeviceFieldProperty entries to the list the caller passes, in a
 * fixed order. The first 21 cover report ID, odometer, HDOP, ignition, two inputs, two outputs,
 * satellites, power, speed, and GSM and network state. Ten Report flags passed false follow, then
 * Motion and DriverID. Its fields overlap AL1's, but it has no tyre, text-message, fuel or engine
 * fields, and like AS1 it adds HomeNetwork and Motion.
 */
using Unit = Privitix.Unit;
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using Privitix.Message;
using Privitix.Serialization;

namespace WelmeRel.ATrack
{
    /// <summary>
    /// The attribute's Description is its own literal and is separate from the Name property.
    /// </summary>
    [LoadableAttribute(Description = "ATrack AS3", Installable = true)]
    [Serialize]
    public class ATrackDeviceDefinitionAS3 : ATrackDeviceDefinitionWithCrash
    {
        /// <summary>
        /// Each get parses the same literal, so every call gives an equal GUID, distinct from the
        /// AL1 and AS1 ones. Because the property is serialized, changing the literal changes what
        /// is serialized for this definition.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{2361D462-F37A-491F-A72E-28B4B777E97A}"); }
        }

        /// <summary>
        /// A constant name, which Description also returns.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get { return "ATrack AS3"; }
        }

        public override string Description
        {
            get { return Name; }
        }

        /// <summary>
        /// Appends to the caller's list without reading or clearing it, so earlier entries stay in
        /// front and repeated calls duplicate all 33 entries.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            MessageField reportIDField = new MessageField("ReportID", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(reportIDField, true)); //Set App as default

            // The odometer value is declared in Unit.METER, as on AL1.
            MessageField odometerAccField = new MessageField("OdometerAcc", "", deviceNamespace, typeof(Double), Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(odometerAccField, true)); //Set App as default

            MessageField hdopField = new MessageField("HDOP", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(hdopField, true)); //Set App as default

            MessageField ignitionField = new MessageField("Ignition", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(ignitionField, true)); //Set App as default

            // Only Input0 and Input1 are declared here, against Input0 to Input3 on AL1, while
            // Output1 and Output2 keep their numbering starting at 1.
            MessageField input0Field = new MessageField("Input0", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(input0Field, true)); //Set App as default

            MessageField input1Field = new MessageField("Input1", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(input1Field, true)); //Set App as default

            MessageField output1Field = new MessageField("Output1", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(output1Field, true)); //Set App as default

            MessageField output2Field = new MessageField("Output2", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(output2Field, true)); //Set App as default
                        
            MessageField satelliteCountField = new MessageField("SatelliteCount", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(satelliteCountField, true)); //Set App as default

            // MainPower and BackupBattery are Double in Unit.VOLT.
            MessageField mainPowerField = new MessageField("MainPower", "", deviceNamespace, typeof(Double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(mainPowerField, true)); //Set App as default

            MessageField backupBatteryField = new MessageField("BackupBattery", "", deviceNamespace, typeof(Double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(backupBatteryField, true)); //Set App as default

            // Declared in Unit.METER_PER_SECOND, as on AL1.
            MessageField maxSpeedField = new MessageField("MaxSpeed", "", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
            retListEntries.Add(new DeviceFieldProperty(maxSpeedField, true));  //Set App as default

            MessageField gsmSignalLevelField = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(gsmSignalLevelField, true)); //Set App as default

            // MCC, MNC and LAC are the only entries with a non-empty second argument.
            MessageField mccField = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(mccField, true)); //Set App as default

            MessageField mncField = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(mncField, true));  //Set App as default

            MessageField lacField = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(lacField, true));  //Set App as default

            MessageField cellIDField = new MessageField("CellID", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(cellIDField, true));  //Set App as default

            MessageField rxlevField = new MessageField("RXLEV", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(rxlevField, true)); //Set App as default    
            
            MessageField gsmStatusField = new MessageField("GsmStatus", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(gsmStatusField, true)); //Set App as default                
        
            // HomeNetwork and GpsAntennaDisconnected pair Boolean with Unit.NONE, while the
            // Boolean inputs, outputs and Motion use Unit.BOOLEAN.
            MessageField homeNetworkField = new MessageField("HomeNetwork", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(homeNetworkField, true)); //Set App as default                                        

            MessageField gpsAntennaDisconnectedField = new MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(gpsAntennaDisconnectedField, true)); //Set App as default                

            // From Report101 to Report125 one variable is reused and the flag is false, and these
            // are the only such entries. Numbers 106 to 120 are not declared.
            MessageField otherField = new MessageField("Report101", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(otherField, false));

            otherField = new MessageField("Report102", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(otherField, false));

            otherField = new MessageField("Report103", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(otherField, false));

            otherField = new MessageField("Report104", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(otherField, false));

            otherField = new MessageField("Report105", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(otherField, false));

            otherField = new MessageField("Report121", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(otherField, false));

            otherField = new MessageField("Report122", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(otherField, false));

            otherField = new MessageField("Report123", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(otherField, false));

            otherField = new MessageField("Report124", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(otherField, false));

            otherField = new MessageField("Report125", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(otherField, false));

            // Motion and DriverID come after the Report flags and go back to a true flag.
            MessageField motionField = new MessageField("Motion", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(motionField, true)); //Set App as default                                        

            // DriverID is the only String field in this definition.
            MessageField driverIDField = new MessageField("DriverID", "", deviceNamespace, typeof(String), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(driverIDField, true)); //Set App as default                                        
        }
    }
}
