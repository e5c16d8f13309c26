/*
 * Describes the AU5 model as a serializable, installable device definition built on
 * ATrackDeviceDefinitionWithCamera, supplying a fixed GUID, a display name and the set of message
 * fields the device exposes. The identity properties return constants, so every instance reports
 * the same values. InstallMessageFields is an override, so the base class decides when it runs; it
 * only appends to the list it is given, pairing each MessageField with a DeviceFieldProperty whose
 * boolean flag is true for every field except the Report group.
 */
namespace WelmeRel.ATrack
{
    using UnitType = Privitix.Unit;
    using System;
    using Privitix.Message;
    using Privitix.Reflection;
    using Privitix.Scripting;
    using Privitix.Serialization;
    using WelmeRel;
    using WelmeRel.Online;
    using WelmeRel.Online.Directory;
    using System.Collections.Generic;
    using Privitix.DAO;

    /// <summary>
    /// Both attributes make the type visible to the serialization and loading machinery, and
    /// Installable = true marks it as installable; the Loadable description repeats the same text
    /// that Name and Description return.
    /// </summary>
    [Serialize]
    [Loadable(Description = "ATrack AU5", Installable = true)]
    public class ATrackDeviceDefinitionAU5 : ATrackDeviceDefinitionWithCamera
    {

        [Serialize]
        override public Guid DefaultGuid
        {
            get
            {

                // A new Guid is parsed from the same literal on every call, so the value never
                // changes between calls or instances; it differs from the AU7 definition's
                // literal, which keeps the two models apart.
                return new System.Guid("{F8DAAAF0-EAC1-4c17-9A3F-887D392B538C}");
            }
        }

        /// <summary>
        /// The name of the interpreter.
        /// </summary>
        [Serialize]
        override public string Name
        {
            get
            {
                // Name and Description hold separate copies of the same literal, so renaming the
                // model means editing both getters and the Loadable attribute.
                return "ATrack AU5";
            }
        }

        /// <summary>
        /// A short description of the interpreter.
        /// </summary>
        override public string Description
        {
            get
            {
                return "ATrack AU5";
            }
        }

        /// <summary>
        /// Installs the device message fields.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // One variable is reused for every field, and each MessageField is wrapped and added
            // before the variable is reassigned, so every list entry keeps its own field object.
            MessageField field;

            // Each MessageField takes a name, a description (empty for all but MCC, MNC and LAC),
            // the namespace passed in, the value's CLR type and a unit; numeric readings are typed
            // double even when they hold counts or codes.
            field = new MessageField("ReportID", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // The unit argument records what the stored value is measured in, meters here, so a
            // source that reports another scale would have to convert before filling this field.
            field = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), UnitType.METER);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("HDOP", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Ignition and the digital inputs and outputs that follow are typed bool with the
            // BOOLEAN unit.
            field = new MessageField("Ignition", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input0", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input1", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input2", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input3", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Output1", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Output2", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Output3", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // AU5 declares a single analog input, measured in volts like MainPower and
            // BackupBattery.
            field = new MessageField("AnalogInput1", "", deviceNamespace, typeof(double), UnitType.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // DriverID is the only field typed string, so it can hold a driver identifier of any
            // textual form rather than a number.
            field = new MessageField("DriverID", "", deviceNamespace, typeof(string), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("SatelliteCount", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("MainPower", "", deviceNamespace, typeof(double), UnitType.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // MainPowerLost is a separate bool beside the MainPower voltage, so a consumer can
            // read the flag without having to choose a voltage threshold.
            field = new MessageField("MainPowerLost", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BackupBattery", "", deviceNamespace, typeof(double), UnitType.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("PulseCount", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // MaxSpeed is declared in meters per second, unlike OdometerAcc, which uses meters.
            field = new MessageField("MaxSpeed", "", deviceNamespace, typeof(double), UnitType.METER_PER_SECOND);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // MCC, MNC and LAC are the only fields given a description text; CellID and RXLEV pass
            // an empty one.
            field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("CellID", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("RXLEV", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("GsmStatus", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("HomeNetwork", "", deviceNamespace, typeof(bool), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(bool), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("EngineRPM", "", deviceNamespace, typeof(double), UnitType.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // The next fifteen Report fields, numbered 101–105, 121–125 and 141–145, are the only
            // entries in this list created with false as the DeviceFieldProperty flag.
            field = new MessageField("Report101", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report102", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report103", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report104", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report105", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report121", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report122", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report123", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report124", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report125", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report141", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report142", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report143", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report144", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Report145", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            // After the Report group, Motion and Impact return to a flag of true and are the last
            // two fields added.
            field = new MessageField("Motion", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Impact", "", deviceNamespace, typeof(bool), UnitType.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
        }

    } //ATrackDeviceDefinitionAU5
}
