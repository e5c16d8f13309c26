/*
 * Describes two ATrack device models, AX7 and AX9, as serializable, installable subclasses of
 * ATrackDeviceDefinitionWithCrash. Each class returns a fixed identifier, name and description.
 * Each also overrides InstallMessageFields to append one DeviceFieldProperty per telemetry field
 * to a list the caller supplies, building every MessageField in the namespace the caller passes.
 * Neither class declares fields of its own, so every call produces the same names, types and
 * units, with new MessageField objects each time. The AX9 list repeats the AX7 list in the same
 * order, inserts three fields after VIN and appends 32 FMS_ fields, so AX7 adds 43 entries and AX9
 * adds 78.
 */
namespace WelmeRel.ATrack {
    using Unit = Privitix.Unit;
    using System;
    using System.Collections.Generic;
    using Privitix.Message;
    using Privitix.Reflection;
    using Privitix.Serialization;
    using WelmeRel.Online.Directory;
    
    
    #line 15 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
    /// <summary>
    /// AX7 model. The description in the LoadableAttribute is a third copy of the text that Name
    /// and Description return, so renaming the model means editing all three. The class declares no
    /// fields, and its behaviour comes entirely from the four overrides below.
    /// </summary>
    [SerializeAttribute()]
    [LoadableAttribute(Description="ATrack AX7", Installable=true)]
    public class ATrackDeviceDefinitionAX7 : ATrackDeviceDefinitionWithCrash {
        
        #line 17 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
        /// <summary>
        /// Each read builds a new Guid value from the braced literal. Guid is a value type compared
        /// by value, so two reads compare equal even though they are separate values. The string is
        /// parsed at run time, so a mistyped literal would throw FormatException on every read
        /// instead of being caught when the code is built.
        /// </summary>
        [SerializeAttribute()]
        public override System.Guid DefaultGuid {
            get {
                // Keep this literal constant. The property is marked for serialization, and any
                // stored copy of the identifier would stop matching a changed value. Each device
                // model needs its own distinct identifier.
                return new System.Guid("{CA76A22F-5B60-49DB-9227-3BE13F0A85EE}");
            }
        }
        
        #line 19 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
        /// <summary>
        /// Returns a constant, so the serialized name is the same for every instance of this class.
        /// </summary>
        [SerializeAttribute()]
        public override string Name {
            get {
                // Name is marked for serialization while Description is not. Name therefore takes
                // part in the stored form, and Description only repeats the same text for display.
                return "ATrack AX7";
            }
        }
        
        #line 20 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
        public override string Description {
            get {
                return "ATrack AX7";
            }
        }
        
        #line 22 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
        /// <summary>
        /// Appends one DeviceFieldProperty per telemetry field of this model to retListEntries, in
        /// the order shown. A new MessageField is built for each entry, so the single local
        /// variable is reassigned without sharing state between fields. Nothing is removed from the
        /// list, so entries added elsewhere stay in place. Every field name must be unique within
        /// deviceNamespace; a repeated name would register two fields under the same name.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries) {
            
            #line 25 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // Stored as a double with no unit. Every AX7 entry, this one included, is passed with
            // true except the Report flags.
            MessageField messageField = new MessageField("ReportID", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            // Entries go into the list in the order of these Add calls, and the list is not
            // cleared first. If the caller passes a list that already holds 2 entries, ReportID
            // lands at index 2 and DriverID, the 43rd entry added here, lands at index 44.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 26 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // Declared in METER, so an accumulated distance has to be stored in meters.
            messageField = new MessageField("OdometerAcc", "", deviceNamespace, typeof(System.Double), Privitix.Unit.METER);
            // Because the unit is METER, a distance held in kilometres has to be scaled before it
            // is stored. For example, 12.5 km becomes 12500.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 27 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // HDOP carries no unit and an empty description, so only its name identifies it in the
            // stored data.
            messageField = new MessageField("HDOP", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 28 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // Ignition pairs the Boolean type with Unit.BOOLEAN. EngineOn, declared further down
            // with the same type and unit, is a separate entry, so the two values are stored
            // independently and this method never derives one from the other.
            messageField = new MessageField("Ignition", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 29 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // The count is declared as a double rather than an integer type. Whole numbers up to
            // 2^53 are exact in a double, so a count such as 12 is stored without rounding.
            messageField = new MessageField("SatelliteCount", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 30 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // Declared in VOLT. In the AX9 class, BackupBattery uses the same unit.
            messageField = new MessageField("MainPower", "", deviceNamespace, typeof(System.Double), Privitix.Unit.VOLT);
            // A supply reading of 12.6 volts is stored as 12.6. A value reported in millivolts,
            // such as 12600, would have to be divided by 1000 first to match the declared unit.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 31 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // VIN is one of only five AX7 fields with a non-empty description; the others are MCC,
            // MNC, LAC and MassAirFlowRate. Every other field passes an empty string.
            messageField = new MessageField("VIN", "Vehicle identification number", deviceNamespace, typeof(string), Privitix.Unit.NONE);
            // Declared as string, so the identifier is kept character for character, including
            // letters and any leading zeros that a numeric type would lose.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 33 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // GsmSignalLevel, RXLEV and GsmStatus are all doubles with no unit, so this definition
            // does not fix their scales.
            messageField = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 34 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // MCC, MNC, LAC and CellID are stored as doubles, not strings. Any leading zeros in a
            // reported code are not kept.
            messageField = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            // For example, a code reported as 05 and one reported as 5 both end up as the double
            // 5, and the two cannot be told apart once stored.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 35 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            // MNC follows the same pattern as MCC, a double with no unit, and takes its text
            // description from the constructor's second argument.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 36 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 37 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // CellID is declared the same way as the three network codes just above it, but with
            // an empty description.
            messageField = new MessageField("CellID", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 38 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // RXLEV has no unit and no description. It is registered next to GsmSignalLevel as a
            // field of its own.
            messageField = new MessageField("RXLEV", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 39 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("GsmStatus", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 40 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // This boolean field uses Unit.NONE, while Ignition, MIL and EngineOn use
            // Unit.BOOLEAN.
            messageField = new MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.NONE);
            // This flag's unit differs from the other booleans, so code that selects boolean
            // fields by unit rather than by type would miss it.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 42 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // EngineRPM has no unit. The AX9 class also registers FMS_EngineRPM, a second,
            // independent field of the same type and unit.
            messageField = new MessageField("EngineRPM", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 43 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // The unit appears only in the description text; the unit argument is NONE, so no unit
            // is attached to the stored value.
            messageField = new MessageField("MassAirFlowRate", "grams per second", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 44 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // EngineLoad and ThrottlePosition are plain doubles with no unit and no description,
            // so no range or scale is declared for them here.
            messageField = new MessageField("EngineLoad", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 45 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("ThrottlePosition", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 46 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // The only AX7 field declared in CELCIUS. A coolant reading of 90 degrees is stored as
            // 90 under that unit; a value in another scale would need converting first.
            messageField = new MessageField("EngineCoolantTemperature", "", deviceNamespace, typeof(System.Double), Privitix.Unit.CELCIUS);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 47 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // The percentage is carried only by the field name. The unit is NONE, so a value such
            // as 75 is stored as the bare number 75.
            messageField = new MessageField("FuelLevelPercent", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 48 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // MIL uses the Boolean type with Unit.BOOLEAN, the same pairing as Ignition and
            // EngineOn.
            messageField = new MessageField("MIL", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 49 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // Declared in LITER. FMS_TotalFuelUsed in the AX9 class has no unit, so the two fields
            // are not interchangeable.
            messageField = new MessageField("FuelUsed", "", deviceNamespace, typeof(System.Double), Privitix.Unit.LITER);
            // Because the unit is LITER, a consumption of 3500 millilitres has to be stored as
            // 3.5.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 50 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // EngineOn is the 24th entry and the last vehicle field before the Report flags. A new
            // field inserted here stays ahead of the flags in the list order.
            messageField = new MessageField("EngineOn", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 52 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // The Report1xx flags are the only entries built with false as the second
            // DeviceFieldProperty argument; every other field passes true. Keep that split when
            // adding or moving flags. The flags come in three runs of five: 101–105, 121–125 and
            // 141–145.
            messageField = new MessageField("Report101", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            // Report101 is the 25th entry this method adds, at index 24 counted from where the
            // method started appending.
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 53 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Report102", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 54 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Report103", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 55 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Report104", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 56 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Report105", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 58 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // The second run of flags, 121 to 125, follows Report105 directly, with no other field
            // between the runs.
            messageField = new MessageField("Report121", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 59 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Report122", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 60 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Report123", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 61 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Report124", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 62 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Report125", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 64 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // Third run, 141 to 145. Once it is done, the method has added 15 flags in total, five
            // per run.
            messageField = new MessageField("Report141", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 65 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Report142", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 66 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Report143", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 67 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Report144", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 68 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Report145", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            // Report145 is the last entry passed with false. Every AX7 field added after it passes
            // true again.
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 70 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // The three acceleration axes are declared with no unit, so magnitudes are stored as
            // reported.
            messageField = new MessageField("Xforce", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            // Xforce, Yforce and Zforce are registered in that axis order as three separate
            // doubles, so a reading for one axis never lands in another.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 71 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Yforce", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 72 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            messageField = new MessageField("Zforce", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 74 ".\Device Definitions\ATrack\ATrackDevDef_FM7.cs"
            // Stored as a string. The AX9 class adds FMS_Driver1ID and FMS_Driver2ID as separate
            // fields next to this one.
            messageField = new MessageField("DriverID", "", deviceNamespace, typeof(string), Privitix.Unit.NONE);
            // DriverID is the 43rd and last entry. After this call the list holds exactly 43 more
            // entries than before, 28 passed with true and 15 with false.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
        }
    }
}

namespace WelmeRel.ATrack {
    using System;
    using System.Collections.Generic;
    using Privitix.Message;
    using Privitix.Reflection;
    using Privitix.Serialization;
    using WelmeRel.Online.Directory;
    
    
    #line 17 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
    /// <summary>
    /// AX9 model. As with AX7, the LoadableAttribute description repeats the Name and Description
    /// text, and the class declares no fields of its own.
    /// </summary>
    [SerializeAttribute()]
    [LoadableAttribute(Description="ATrack AX9", Installable=true)]
    public class ATrackDeviceDefinitionAX9 : ATrackDeviceDefinitionWithCrash {
        
        #line 19 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
        /// <summary>
        /// Built the same way as the AX7 identifier: each read parses a new Guid from the braced
        /// literal, and every read yields an equal value.
        /// </summary>
        [SerializeAttribute()]
        public override System.Guid DefaultGuid {
            get {
                // Keep this literal constant and distinct from the AX7 identifier. Both classes
                // share a base class and the same field set up to DriverID, so the identifier and
                // name are the only things that tell the two models apart before the field list is
                // built.
                return new System.Guid("{75A2E019-E126-4F45-885B-4CAB13A121CD}");
            }
        }
        
        #line 21 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
        /// <summary>
        /// Returns a constant that differs from the AX7 name only in the model digit.
        /// </summary>
        [SerializeAttribute()]
        public override string Name {
            get {
                // Same text as Description, as in the AX7 class. Change both together so the
                // display and stored names agree.
                return "ATrack AX9";
            }
        }
        
        #line 22 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
        public override string Description {
            get {
                return "ATrack AX9";
            }
        }
        
        #line 24 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
        /// <summary>
        /// Registers the same fields as the AX7 class, in the same order, with extra ones added.
        /// BackupBattery, SIM CID and IMSI come after VIN, and a block of truck-bus fields prefixed
        /// FMS_ comes at the end. Keep the shared part in step with the AX7 definition when one of
        /// them changes, so both models report the common fields under the same names and types.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries) {
            
            #line 27 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Stored as a double with no unit, as in the AX7 class.
            MessageField messageField = new MessageField("ReportID", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            // As in the AX7 method, entries are appended in statement order without clearing the
            // list. ReportID comes first and FMS_Driver2ID, the 78th entry, comes last.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 28 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("OdometerAcc", "", deviceNamespace, typeof(System.Double), Privitix.Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 29 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("HDOP", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 30 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Ignition", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 31 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("SatelliteCount", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 32 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("MainPower", "", deviceNamespace, typeof(System.Double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 33 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("VIN", "Vehicle identification number", deviceNamespace, typeof(string), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 34 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // BackupBattery is the first of three fields that the AX7 list lacks. Every later
            // shared field therefore sits three places further on than in AX7. For example,
            // counting from the first entry each method adds, GsmSignalLevel is at index 7 in AX7
            // but at index 10 here.
            messageField = new MessageField("BackupBattery", "", deviceNamespace, typeof(System.Double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 35 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // The field name contains a space. Anything that looks this field up by name has to
            // use the exact string, space included.
            messageField = new MessageField("SIM CID", "", deviceNamespace, typeof(string), Privitix.Unit.NONE);
            // SIM CID is a string, not a number, so long digit runs and leading zeros are kept as
            // reported.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 36 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Stored as a string, like VIN and SIM CID, so no numeric conversion is applied to it.
            messageField = new MessageField("IMSI", "", deviceNamespace, typeof(string), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 39 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // From here the shared fields resume in the AX7 order, three places later because of
            // the fields inserted after VIN.
            messageField = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 40 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Stored as a double, as in the AX7 class. Any leading zeros in a reported code are
            // not kept.
            messageField = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 41 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 42 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 43 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("CellID", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 44 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("RXLEV", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 45 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("GsmStatus", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 46 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Declared with Unit.NONE, as in the AX7 class. The other boolean fields use
            // Unit.BOOLEAN.
            messageField = new MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 48 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("EngineRPM", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            // This EngineRPM and FMS_EngineRPM further down are both doubles with no unit, and
            // nothing in this method links their values.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 49 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // As in the AX7 class, the unit appears only in the description text and the unit
            // argument is NONE.
            messageField = new MessageField("MassAirFlowRate", "grams per second", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 50 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("EngineLoad", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 51 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("ThrottlePosition", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 52 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("EngineCoolantTemperature", "", deviceNamespace, typeof(System.Double), Privitix.Unit.CELCIUS);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 53 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("FuelLevelPercent", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 54 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("MIL", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 55 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("FuelUsed", "", deviceNamespace, typeof(System.Double), Privitix.Unit.LITER);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 56 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("EngineOn", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            // EngineOn is the 27th entry here, compared with the 24th in AX7, again because of the
            // three inserted fields.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 58 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Same three runs of Report flags as the AX7 class, also passed with false, unlike
            // every other field here.
            messageField = new MessageField("Report101", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            // Report101 is the 28th entry in the AX9 list. Like the other 14 flags, it is a
            // Boolean with Unit.BOOLEAN.
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 59 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report102", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 60 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report103", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 61 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report104", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 62 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report105", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 64 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report121", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 65 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report122", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 66 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report123", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 67 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report124", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 68 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report125", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 70 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report141", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 71 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report142", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 72 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report143", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 73 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report144", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 74 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Report145", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
            // Report145 closes the run of 15 entries passed with false. Every entry added after it
            // passes true.
            retListEntries.Add(new DeviceFieldProperty(messageField, false));
            
            #line 76 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Xforce", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            // Axis order, types and units match the AX7 method, so the acceleration fields look
            // the same in both models.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 77 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Yforce", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 78 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("Zforce", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 80 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            messageField = new MessageField("DriverID", "", deviceNamespace, typeof(string), Privitix.Unit.NONE);
            // DriverID closes the part shared with AX7. At this point the method has added 46
            // entries: the 43 AX7 fields plus BackupBattery, SIM CID and IMSI.
            retListEntries.Add(new DeviceFieldProperty(messageField, true));
            
            #line 83 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // From here on, each field is built inline and added in one statement instead of
            // through the messageField variable. The FMS_ prefix keeps these names apart from the
            // engine fields above. For example, FMS_EngineRPM and EngineRPM, or FMS_EngineLoad and
            // EngineLoad, are registered as separate fields in the same namespace.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_CruiseControl", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN), true));

            #line 84 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // FMS_BrakePedal and FMS_ClutchPedal are Booleans with Unit.BOOLEAN, while
            // FMS_AccelerationPedal below is a double, so only the accelerator holds a graded
            // value.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_BrakePedal", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN), true));

            #line 85 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_ClutchPedal", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN), true));

            #line 86 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // No unit is declared for this pedal value, so this definition does not fix its scale.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AccelerationPedal", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 87 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // FMS_EngineLoad is separate from the EngineLoad registered earlier. Both are doubles
            // with no unit, and nothing in this method copies one into the other.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_EngineLoad", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 88 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // FMS_FuelLevel has no unit, like FuelLevelPercent, but the names differ, so the two
            // are stored as separate fields.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_FuelLevel", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 89 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // The driver working states are declared as numbers rather than booleans, unlike
            // FMS_Driver1Card and FMS_Driver2Card.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver1Working", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 90 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver2Working", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 91 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Both driver time fields are doubles with no unit, so this definition does not fix
            // the unit of time.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver1Time", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 92 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver2Time", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 93 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // FMS_Motion and FMS_OverSpeed are Boolean status flags with Unit.BOOLEAN, passed with
            // true like the rest of the FMS_ block.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Motion", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN), true));

            #line 94 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_OverSpeed", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN), true));

            #line 95 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Card presence is a Boolean with Unit.BOOLEAN, with one field per driver slot, 1 and
            // 2.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver1Card", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN), true));

            #line 96 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver2Card", "", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN), true));

            #line 97 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Declared in CELCIUS, as are EngineCoolantTemperature and FMS_AmbientAirTemp.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_EngineCoolantTemp", "", deviceNamespace, typeof(System.Double), Privitix.Unit.CELCIUS), true));

            #line 98 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Wheel-based speed and tachograph speed are the only fields declared in
            // METER_PER_SECOND. Values must be in that unit when stored.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_WheelBasedSpeed", "", deviceNamespace, typeof(System.Double), Privitix.Unit.METER_PER_SECOND), true));

            #line 99 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Same type and unit, NONE, as EngineRPM. The two remain separate names with separate
            // stored values.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_EngineRPM", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 100 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // The five axle weights are indexed 0 to 4 and declared with no unit. Any added axle
            // would need the next index, 5.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AxelWeight0", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 101 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AxelWeight1", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 102 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AxelWeight2", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 103 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AxelWeight3", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 104 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AxelWeight4", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 105 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // FMS_ServiceDistance has no unit, unlike OdometerAcc, which is declared in METER.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_ServiceDistance", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 106 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Declared in the same unit as FMS_WheelBasedSpeed, so the two speeds can be compared
            // directly.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_TachoVehicleSpeed", "", deviceNamespace, typeof(System.Double), Privitix.Unit.METER_PER_SECOND), true));

            #line 107 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // An ambient reading of -5 degrees is stored as -5, since the double type holds
            // negative values as they are.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_AmbientAirTemp", "", deviceNamespace, typeof(System.Double), Privitix.Unit.CELCIUS), true));

            #line 108 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // FMS_FuelRate and FMS_FuelEconomy are doubles with no unit, so their scales are set
            // by whatever fills them.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_FuelRate", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 109 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_FuelEconomy", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 110 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Declared with no unit, unlike FuelUsed, which is in LITER.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_TotalFuelUsed", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 111 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Engine hours are stored as a double with no unit, and only the name says hours.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_TotalEngineHours", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 112 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // FMS_VehicleDistance is a third distance field next to OdometerAcc and
            // FMS_ServiceDistance. A 12.5 km distance would go into OdometerAcc as 12500, but it
            // is stored here as given, since no unit is declared.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_VehicleDistance", "", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE), true));

            #line 113 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // Both driver identifiers are strings, like DriverID. They are registered as separate
            // fields, so a value reported under one name never fills the other.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver1ID", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));

            #line 114 ".\Device Definitions\ATrack\ATrackDevDef_FM9.cs"
            // FMS_Driver2ID is the 78th and last entry. After this call the list holds 78 more
            // entries than before: 63 passed with true and 15 with false, with 32 of them from the
            // FMS_ block.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("FMS_Driver2ID", "", deviceNamespace, typeof(string), Privitix.Unit.NONE), true));
        }
    }
}
