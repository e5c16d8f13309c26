/*
 * Defines the G797 device type for ZalmeNex. It is a loadable, installable definition with a fixed
 * GUID and name, and it contributes its own message fields. When the field list is built,
 * InstallMessageFields first appends the G797 entries and then lets the base class append the
 * common ones. The G797 entries are an odometer value in meters, nineteen boolean status and alarm
 * flags, power voltage, three OBD-II readings, five DTC text slots and four cell-network
 * identifiers. Install and Upgrade each run the base step first. They then register the same five
 * DTC fields in the default message namespace through a MessageFieldWriter, so both a fresh
 * install and an upgrade reach that registration.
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
    /// The Loadable and Serialize attributes expose this type to the loader and the serializer, and
    /// the Description shown there matches the Name and Description properties below.
    /// </summary>
    [Loadable(Description = "ZalmeNex G797", Installable = true)]
    [Serialize]
    public class ZalmeNexDeviceDefinitionG797 : ZalmeNexDeviceDefinition {

        /// <summary>
        /// DefaultGuid and Name return constants, so every G797 instance reports the same identity,
        /// and no other definition should reuse this GUID.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid { get { return new Guid("{EBE805BF-FAC9-4f0d-90C5-C410DBD01EFF}"); } }
        [Serialize]
        public override string Name { get { return "ZalmeNex G797"; } }

        /// <summary>
        /// Description returns the same text as Name.
        /// </summary>
        public override string Description {
            get { return "ZalmeNex G797"; }
        }

        /// <summary>
        /// Entries are appended in place to the caller's list. The base call comes last, so the
        /// G797 entries come before the common ones in the list. Each field is created in the
        /// device namespace and wrapped in a DeviceFieldProperty with true, and only the four cell
        /// fields carry non-empty text in the second argument.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> retListEntries) {
            // OdometerAcc is the only distance field. It is declared as a double in meters, while
            // the entries after it up to AlarmGeofence are all booleans.
            MessageField field = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("ExternalPower", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("InternalPower", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Movement", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("OverSpeed", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Jamming", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("GeofenceStatus", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("BreakerOutput", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("UrgencyAcceleration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("AccidentAcceleration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("ODBIIErrorCode", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("DirectionChange", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("SpeedChange", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("NationalRoaming", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("InternationalRoaming", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("AlarmPowerDisconnect", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("AlarmOverSpeeding", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("AlarmInterference", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("AlarmGeofence", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // PowerVoltage is the one voltage reading here, a double in volts.
            field = new MessageField("PowerVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // All three OBD-II readings are doubles. Engine RPM has no unit, vehicle speed is
            // declared in meters per second, and coolant temperature is declared in Celsius.
            field = new MessageField("OBDII_EngineRPM", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("OBDII_VehicleSpeed", "", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("OBDII_EngineCoolantTemperature", "", deviceNamespace, typeof(double), Unit.CELCIUS);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // The five DTC slots are strings with no unit. m_InstallDTC registers the same five
            // names in the default namespace, so these names exist both in the device namespace
            // and there.
            field = new MessageField("DTC01", "", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("DTC02", "", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("DTC03", "", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("DTC04", "", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("DTC05", "", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // MCC, MNC, LAC and CellID are declared as doubles with no unit. They are the only
            // fields in this list whose second argument carries a readable label.
            field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CellID", "Cell ID", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // Calling the base last keeps the ordering rule: device-specific fields first, shared
            // ones after.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }

        /// <summary>
        /// Install runs the base installation before m_InstallDTC, so the DTC fields are written
        /// only after everything the base sets up.
        /// </summary>
        public override void Install(LoadableType typeInfo) {
            base.Install(typeInfo);
            m_InstallDTC();
        }

        /// <summary>
        /// Upgrade repeats the same sequence as Install. An existing installation that is upgraded,
        /// and never installed again, still gets the DTC fields written.
        /// </summary>
        public override void Upgrade(LoadableType typeInfo) {
            base.Upgrade(typeInfo);
            m_InstallDTC();
        }

        /// <summary>
        /// Builds the five DTC fields against the default namespace's ID rather than a device
        /// namespace. Each one passes 0 as the first constructor argument and repeats the field
        /// name as the last one. Update is called only once, after all five have been added to the
        /// writer.
        /// </summary>
        private void m_InstallDTC() {
            MessageNamespace ns = MessageNamespace.GetDefaultNamespace();
            MessageFieldWriter writer = new MessageFieldWriter();
            // The name and the last argument are the same string for each DTC field, so a new slot
            // such as DTC06 would need both changed together.
            writer.Add(new MessageField(0, ns.ID, "DTC01", "", typeof(string), Unit.NONE, "DTC01"));
            writer.Add(new MessageField(0, ns.ID, "DTC02", "", typeof(string), Unit.NONE, "DTC02"));
            writer.Add(new MessageField(0, ns.ID, "DTC03", "", typeof(string), Unit.NONE, "DTC03"));
            writer.Add(new MessageField(0, ns.ID, "DTC04", "", typeof(string), Unit.NONE, "DTC04"));
            writer.Add(new MessageField(0, ns.ID, "DTC05", "", typeof(string), Unit.NONE, "DTC05"));
            // This single Update call covers every field added above. A field added after this
            // line would not be part of the call.
            writer.Update();
        }

    }
}
