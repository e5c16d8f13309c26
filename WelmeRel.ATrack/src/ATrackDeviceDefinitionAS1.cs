/*
 * Declares the ATrack AS1 device definition, a loadable and serializable subclass of the plain
 * ATrackDeviceDefinition, with a fixed GUID, a name and a short field list. InstallMessageFields
 * appends 22 DeviceFieldProperty entries to the list the caller passes. Eleven network, GPS and
 * report-ID fields and a Motion flag get a true flag, and ten Report flags get false. Unlike the
 * AL1 and AS3 definitions, it declares no odometer, ignition, input, output or power fields.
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
    /// The attribute's Description is a separate literal from Name, so a rename touches both.
    /// </summary>
    [LoadableAttribute(Description = "ATrack AS1", Installable = true)]
    [Serialize]
    public class ATrackDeviceDefinitionAS1 : ATrackDeviceDefinition
    {
        /// <summary>
        /// Every get parses the same literal, so the value is stable across calls. It is distinct
        /// from the AL1 and AS3 GUIDs and is serialized with the definition.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{A09CCB9C-CB4C-41C6-84FF-21555086A543}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "ATrack AS1"; }
        }

        /// <summary>
        /// Returns Name, so the two always match.
        /// </summary>
        public override string Description
        {
            get { return Name; }
        }  

        /// <summary>
        /// Appends only: existing entries are left in place and not checked for clashing names, so
        /// each call adds all 22 entries again.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            MessageField reportIDField = new MessageField("ReportID", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(reportIDField, true)); //Set App as default

            MessageField gsmSignalLevelField = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(gsmSignalLevelField, true)); //Set App as default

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
        
            // HomeNetwork and GpsAntennaDisconnected are Boolean with Unit.NONE, while Motion
            // further down uses Unit.BOOLEAN.
            MessageField homeNetworkField = new MessageField("HomeNetwork", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(homeNetworkField, true)); //Set App as default                                        

            MessageField gpsAntennaDisconnectedField = new MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(gpsAntennaDisconnectedField, true)); //Set App as default                

            // HDOP comes after the network fields here, whereas AL1 and AS3 list it near the top.
            // The only ordering this method sets is the order of appending.
            MessageField hdopField = new MessageField("HDOP", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(hdopField, true)); //Set App as default

            // The ten Report flags, 101 to 105 and 121 to 125, reuse one variable and are the only
            // entries passed false.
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
            
            // Motion is appended last, after the Report flags, and has a true flag.
            MessageField motionField = new MessageField("Motion", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(motionField, true)); //Set App as default                                        
        }
    }
}
