/*
 * Defines six further ZalmeNex device types, each a loadable, installable subclass of
 * ZalmeNexDeviceDefinition. They differ only in their GUID, their name and description text, and
 * the fields they append before delegating to the base class. G828 adds fourteen fields: eleven
 * boolean status and alarm flags plus battery voltage, device temperature and power voltage.
 * Generic adds only Ignition. G91S, G92, G959 and V90 add nothing and just forward to the base, so
 * their field lists are exactly the common ones. None of these types overrides Install or Upgrade,
 * so each gets only the base behavior there.
 */
using Unit = Privitix.Unit;
using System;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Message;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net;
using System.Collections.Generic;
using Buffer = Privitix.Buffer;
using Privitix.Serialization;

namespace WelmeRel.ZalmeNex {
    /// <summary>
    /// G828 identifies itself with a constant GUID and the name ZalmeNex G828. Its Loadable
    /// description, Name and Description all carry the same text.
    /// </summary>
    [Loadable(Description = "ZalmeNex G828", Installable = true)]
    [Serialize]
    public class ZalmeNexDeviceDefinitionG828 : ZalmeNexDeviceDefinition {

        /// <summary>
        /// Each class in this file returns a different constant GUID. Copying a class to add a
        /// model means giving it a new GUID as well as a new name.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid { get { return new Guid("{AD2F5F9F-375F-4a49-9B97-D9F5506F3664}"); } }
        [Serialize]
        public override string Name { get { return "ZalmeNex G828"; } }

        public override string Description {
            get { return "ZalmeNex G828"; }
        }

        /// <summary>
        /// As in the other definitions, the G828 fields are appended to the caller's list first,
        /// and the base call at the end adds the common entries after them.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> retListEntries) {
            // The battery-related fields are LowBattery here, BatteryVoltage as a double in volts,
            // and ExternalPowerAlarm and DetachAlarm as booleans.
            MessageField field = new MessageField("LowBattery", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Movement", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("OverSpeed", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Jamming", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("ExternalPowerAlarm", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("AccidentAcceleration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // Domestic and international roaming are two separate boolean fields.
            field = new MessageField("DomesticRoaming", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("InternationalRoaming", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // This is the first non-boolean entry in the list. BatteryVoltage, DeviceTemperature
            // and PowerVoltage are doubles in volts, Celsius and volts respectively.
            field = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("DeviceTemperature", "", deviceNamespace, typeof(double), Unit.CELCIUS);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("PowerVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // DetachAlarm is the last G828-specific field, so it sits directly before the base
            // entries.
            field = new MessageField("DetachAlarm", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);            
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // The base call must stay after the device fields to keep the same ordering as the
            // other definitions.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }

    }

    /// <summary>
    /// G91S adds no fields of its own. Its InstallMessageFields only forwards to the base, so the
    /// result equals the common field list.
    /// </summary>
    [Serialize]
    [Loadable(Description = "ZalmeNex G91S", Installable = true)]
    public class ZalmeNexDeviceDefinitionG91S : ZalmeNexDeviceDefinition {

        [Serialize]
        public override Guid DefaultGuid { get { return new Guid("{F8A95DAD-499E-4bc6-A4F9-B32E1FC86CA6}"); } }
        [Serialize]
        public override string Name { get { return "ZalmeNex G91S"; } }

        public override string Description {
            get { return "ZalmeNex G91S"; }
        }

        /// <summary>
        /// Forwarding unchanged still overrides the base method, so adding G91S fields later only
        /// means inserting Add calls before this line.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> retListEntries) {
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }

    /// <summary>
    /// G92 adds no fields of its own and only reports its own GUID and name.
    /// </summary>
    [Serialize]
    [Loadable(Description = "ZalmeNex G92", Installable = true)]
    public class ZalmeNexDeviceDefinitionG92 : ZalmeNexDeviceDefinition {

        [Serialize]
        public override Guid DefaultGuid { get { return new Guid("{8B15E7CE-0E93-41b3-A2B2-594DC472F2D4}"); } }
        [Serialize]
        public override string Name { get { return "ZalmeNex G92"; } }

        public override string Description {
            get { return "ZalmeNex G92"; }
        }

        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> retListEntries) {
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }

    /// <summary>
    /// G959 adds no fields of its own and only reports its own GUID and name.
    /// </summary>
    [Serialize]
    [Loadable(Description = "ZalmeNex G959", Installable = true)]
    public class ZalmeNexDeviceDefinitionG959 : ZalmeNexDeviceDefinition {

        [Serialize]
        public override Guid DefaultGuid { get { return new Guid("{C6A8B3CA-4D52-4afb-A844-E73B7A118735}"); } }
        [Serialize]
        public override string Name { get { return "ZalmeNex G959"; } }

        public override string Description {
            get { return "ZalmeNex G959"; }
        }

        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> retListEntries) {
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }

    /// <summary>
    /// Generic differs from the forwarding-only types by contributing exactly one field.
    /// </summary>
    [Serialize]
    [Loadable(Description = "ZalmeNex Generic", Installable = true)]
    public class ZalmeNexDeviceDefinitionGeneric : ZalmeNexDeviceDefinition {

        [Serialize]
        public override Guid DefaultGuid { get { return new Guid("{5BD3E23F-F400-4601-A279-5A9ECE87602F}"); } }
        [Serialize]
        public override string Name { get { return "ZalmeNex Generic"; } }

        public override string Description {
            get { return "ZalmeNex Generic"; }
        }

        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> retListEntries) {
            // Ignition is a boolean, and it is added before the base entries like the device
            // fields in the other definitions.
            MessageField field = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }

    /// <summary>
    /// V90 adds no fields of its own and only reports its own GUID and name.
    /// </summary>
    [Serialize]
    [Loadable(Description = "ZalmeNex V90", Installable = true)]
    public class ZalmeNexDeviceDefinitionV90 : ZalmeNexDeviceDefinition {

        [Serialize]
        public override Guid DefaultGuid { get { return new Guid("{19765DF6-079A-4989-A703-313576AA4954}"); } }
        [Serialize]
        public override string Name { get { return "ZalmeNex V90"; } }

        public override string Description {
            get { return "ZalmeNex V90"; }
        }

        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> retListEntries) {
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }
}
