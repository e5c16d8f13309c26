/*
 * Defines the ATrack AX5 device model as an installable, serializable definition with a fixed
 * GUID, name and description, and its catalogue of typed message fields. It derives from
 * ATrackDeviceDefinitionWithCrash and overrides four members: the three identity properties and
 * InstallMessageFields. InstallMessageFields appends to a list owned by the caller, creating each
 * field in the given namespace. The list covers GPS and power data, VIN, GSM cell data and engine
 * values, then the same fifteen Report flags as the AU7F definition, then Motion and Impact.
 */
using Unit = Privitix.Unit;
using WelmeRel.Crash;
using System;
using System.Collections.Generic;


using WelmeRel.Online.Directory;
using Privitix;
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Reflection;


namespace WelmeRel.ATrack
{
    /// <summary>
    /// The Loadable description "ATrack AX5" repeats the text that Name and Description return;
    /// keep the three identical.
    /// </summary>
    [Serialize()]
    [Loadable(Installable = true, Description = "ATrack AX5")]
    public class ATrackDeviceDefinitionAX5 : ATrackDeviceDefinitionWithCrash
    {
        #region Public properties

        /// <summary>
        /// Recomputed on each read from one literal, so every call returns an equal value. It
        /// differs from the AU7F GUID, which keeps the two definitions distinct.
        /// </summary>
        [Serialize()]
        public override Guid DefaultGuid
        {
            get
            {
                return new Guid("{D5699EA5-7B3D-4B55-A1FF-98C0E9DBA4DF}");
            }
        }

        [Serialize()]
        public override string Name
        {
            get
            {
                return "ATrack AX5";
            }
        }

        /// <summary>
        /// Has no Serialize attribute, unlike Name, but returns the same text.
        /// </summary>
        public override string Description
        {
            get
            {
                return "ATrack AX5";
            }
        }

        #endregion

        /// <summary>
        /// Appends without clearing or de-duplicating, so a second call with the same list repeats
        /// every entry. All entries are wrapped with true except the fifteen ReportNNN flags, which
        /// get false. The list holds no FMS block and no numbered inputs, outputs or temperatures.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            MessageField fld;
            fld = new MessageField("ReportID", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("SatelliteCount", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("MainPower", "", deviceNamespace, typeof(double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // MainPowerLost sits next to the MainPower voltage and is a boolean with Unit.BOOLEAN.
            fld = new MessageField("MainPowerLost", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // VIN is the one string-typed field in this list, and it carries a description text.
            fld = new MessageField("VIN", "Vehicle identification number", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("CellID", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("RXLEV", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("GsmStatus", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // HomeNetwork and GpsAntennaDisconnected are booleans declared with Unit.NONE rather
            // than Unit.BOOLEAN.
            fld = new MessageField("HomeNetwork", "", deviceNamespace, typeof(bool), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(bool), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("EngineRPM", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // The grams-per-second meaning of MassAirFlowRate appears only in the description
            // text; the unit argument is Unit.NONE.
            fld = new MessageField("MassAirFlowRate", "grams per second", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("EngineLoad", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("ThrottlePosition", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("EngineCoolantTemperature", "", deviceNamespace, typeof(double), Unit.CELCIUS);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("FuelLevelPercent", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("MIL", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // FuelUsed is the one field here declared in liters. FuelLevelPercent above is a
            // unitless double.
            fld = new MessageField("FuelUsed", "", deviceNamespace, typeof(double), Unit.LITER);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("EngineOn", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            // Start of the fifteen Report flags, numbered exactly as in the AU7F definition:
            // 101–105, 121–125 and 141–145. As there, they are the only entries wrapped with
            // false.
            fld = new MessageField("Report101", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report102", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report103", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report104", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report105", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report121", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report122", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report123", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report124", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report125", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report141", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report142", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report143", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report144", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Report145", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, false));

            // Motion and Impact are added after the Report flags and are wrapped with true like
            // the other non-report fields.
            fld = new MessageField("Motion", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Impact", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(fld, true));
        }

    }
}
