/*
 * Declares the ATrack AL1 device definition, a loadable and serializable subclass of
 * ATrackDeviceDefinitionWithCamera, with a fixed GUID, a name and a list of message fields. Its
 * InstallMessageFields override gets a namespace and a list owned by the caller, and only appends
 * to that list. Each entry is a MessageField built from a name, an optional description, the
 * namespace, a CLR type and a unit, wrapped in a DeviceFieldProperty with a flag. One call appends
 * 87 entries: 32 telemetry fields, ten Report flags, DriverID, and 44 tyre fields from a loop.
 */
using Unit = Privitix.Unit;
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using Privitix.Message;
using System.Drawing.Imaging;
using Privitix.Serialization;

namespace WelmeRel.ATrack
{
    /// <summary>
    /// The Description given to this attribute is its own literal and is separate from the Name
    /// property, so renaming the device means editing both places.
    /// </summary>
    [LoadableAttribute(Description = "ATrack AL1", Installable = true)]
    [Serialize]
    public class ATrackDeviceDefinitionAL1 : ATrackDeviceDefinitionWithCamera
    {
        /// <summary>
        /// Each get builds a new Guid from the same literal, so every call returns an equal value.
        /// It differs from the AS1 and AS3 GUIDs, and because the property is marked Serialize,
        /// editing the literal changes what is serialized for this definition.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{B1C0509B-A314-4289-AF25-3B78414A2DB9}"); }
        }

        /// <summary>
        /// Returns a constant, so every instance has the same Name, and Description returns it too.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get { return "ATrack AL1"; }
        }

        /// <summary>
        /// Mirrors Name instead of holding its own text, so the two cannot drift apart.
        /// </summary>
        public override string Description
        {
            get { return Name; }
        }

        /// <summary>
        /// Nothing in the list is read, removed or checked. Entries the caller added earlier stay
        /// ahead of these, and a name already in the list is appended again without any check. Each
        /// name is added once per call, so calling the method twice on the same list doubles every
        /// entry.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // ReportID is typed Double with no unit, like most numeric fields here, including
            // counts and network identifiers.
            MessageField reportIDField = new MessageField("ReportID", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(reportIDField, true)); //Set App as default

            // The odometer value is declared in Unit.METER.
            MessageField odometerAccField = new MessageField("OdometerAcc", "", deviceNamespace, typeof(Double), Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(odometerAccField, true)); //Set App as default

            // TextMessage and TextMessage2 are the only String fields here besides DriverID, and
            // both carry Unit.NONE.
            MessageField textMessage1Field = new MessageField("TextMessage", "", deviceNamespace, typeof(String), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(textMessage1Field, true)); //Set App as default

            MessageField textMessage2Field = new MessageField("TextMessage2", "", deviceNamespace, typeof(String), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(textMessage2Field, true)); //Set App as default

            MessageField hdopField = new MessageField("HDOP", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(hdopField, true)); //Set App as default

            // The Boolean fields from Ignition through Output2, plus EngineOn, pair
            // typeof(Boolean) with Unit.BOOLEAN.
            MessageField ignitionField = new MessageField("Ignition", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(ignitionField, true)); //Set App as default

            // Inputs run from Input0 to Input3, while outputs run Output1 and Output2, so the two
            // numbering schemes start one apart.
            MessageField input0Field = new MessageField("Input0", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(input0Field, true)); //Set App as default

            MessageField input1Field = new MessageField("Input1", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(input1Field, true)); //Set App as default

            MessageField input2Field = new MessageField("Input2", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(input2Field, true)); //Set App as default

            MessageField input3Field = new MessageField("Input3", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(input3Field, true)); //Set App as default

            MessageField output1Field = new MessageField("Output1", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(output1Field, true)); //Set App as default

            MessageField output2Field = new MessageField("Output2", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(output2Field, true)); //Set App as default

            // AnalogInput1, MainPower, BackupBattery and AV1 are the voltage fields, all Double
            // with Unit.VOLT.
            MessageField analogInput1Field = new MessageField("AnalogInput1", "", deviceNamespace, typeof(Double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(analogInput1Field, true)); //Set App as default

            MessageField fuelGaugeField = new MessageField("FuelGauge", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fuelGaugeField, true)); //Set App as default

            MessageField engineOnField = new MessageField("EngineOn", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(engineOnField, true)); //Set App as default

            MessageField satelliteCountField = new MessageField("SatelliteCount", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(satelliteCountField, true)); //Set App as default

            MessageField mainPowerField = new MessageField("MainPower", "", deviceNamespace, typeof(Double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(mainPowerField, true)); //Set App as default

            MessageField backupBatteryField = new MessageField("BackupBattery", "", deviceNamespace, typeof(Double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(backupBatteryField, true)); //Set App as default

            MessageField pulseCountField = new MessageField("PulseCount", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(pulseCountField, true)); //Set App as default

            MessageField av1Field = new MessageField("AV1", "", deviceNamespace, typeof(Double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(av1Field, true)); //Set App as default

            // MaxSpeed is declared in Unit.METER_PER_SECOND.
            MessageField maxSpeedField = new MessageField("MaxSpeed", "", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
            retListEntries.Add(new DeviceFieldProperty(maxSpeedField, true));  //Set App as default

            MessageField gsmSignalLevelField = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(gsmSignalLevelField, true)); //Set App as default

            // MCC, MNC and LAC are the only fields that pass a non-empty second argument, and
            // every other field passes an empty string there.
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
        
            // The three GPS antenna and signal flags are Boolean but use Unit.NONE, unlike the
            // inputs and outputs, which use Unit.BOOLEAN.
            MessageField gpsAntennaDisconnectedField = new MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(gpsAntennaDisconnectedField, true)); //Set App as default                

            MessageField gpsAntennaShortCircuitField = new MessageField("GpsAntennaShortCircuit", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(gpsAntennaShortCircuitField, true)); //Set App as default                

            MessageField gpsSignalTimeoutField = new MessageField("GpsSignalTimeout", "", deviceNamespace, typeof(Boolean), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(gpsSignalTimeoutField, true)); //Set App as default                

            MessageField engineRPMField = new MessageField("EngineRPM", "", deviceNamespace, typeof(Double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(engineRPMField, true)); //Set App as default                        

            // From here to Report125 the code reuses one variable and passes false as the flag,
            // and these are the only entries in this method that do so. The ten names are
            // Report101 to Report105 and Report121 to Report125, skipping 106 to 120.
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

            // DriverID follows the Report flags and goes back to a true flag.
            MessageField driverIDField = new MessageField("DriverID", "", deviceNamespace, typeof(String), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(driverIDField, true));

            // Runs for i = 1 through 22 inclusive and appends a pressure field and a temperature
            // field on each pass. The list therefore grows by 44, in the order TyrePressure1,
            // TyreTemperature1, TyrePressure2 and so on up to TyreTemperature22.
            for (int i = 1; i <= 22; i++)
            {
                // The name is built by concatenation, so i = 7 gives TyrePressure7. There is no
                // zero padding, so in a plain ordinal string sort TyrePressure10 comes before
                // TyrePressure2.
                MessageField tyrePressureField = new MessageField("TyrePressure" + i, "", deviceNamespace, typeof(Double), Unit.PASCAL);
                retListEntries.Add(new DeviceFieldProperty(tyrePressureField, true));

                // Temperature uses Unit.DEGREE, while the pressure field above uses Unit.PASCAL.
                MessageField tyreTemperatureField = new MessageField("TyreTemperature" + i, "", deviceNamespace, typeof(Double), Unit.DEGREE);
                retListEntries.Add(new DeviceFieldProperty(tyreTemperatureField, true));
            }
        }
    }
}
