/*
 * Defines the Concox CRX1 model with a fixed Guid, name and description. Its field set matches
 * GT06 without the geofence and door fields, but adds Odometer and ACC. It overrides
 * AddExtraStatus to read the ignition state out of the raw package. The Ignition, SOS and LowPower
 * names match cases in the base mapper, so those three get default-namespace entries.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;

namespace WelmeRel.Concox
{
    [LoadableAttribute(Description = "Concox CRX1",
        Installable = true)]
    [Serialize]
    public class ConcoxDeviceDefinitionCRX1 : ConcoxDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            // A new Guid struct is built on each read, but always with the same value.
            get { return new Guid("{89553A00-21C3-47FD-9F15-FF75D78BB695}"); }
        }
        [Serialize]
        public override String Name
        {
            get { return "Concox CRX1"; }
        }
        public override string Description
        {
            get { return "Concox CRX1"; }
        }
        public override void AddExtraStatus(ConcoxGTPackage package, Dictionary<string, object> dicStatus)
        {
            // Only packages with protocol number 0x12 are touched; any other number leaves
            // dicStatus as it was.
            if (package.ProtocolNumber == 0x12)
            {
                // Bit 7 of the byte at index 20 gives the flag: 0xC4 & 0x80 = 0x80 gives true, and
                // 0x44 & 0x80 = 0 gives false. Data needs at least 21 entries or the index throws.
                // The indexer overwrites an existing "Ignition" entry instead of throwing as Add
                // would.
                dicStatus["Ignition"] = ((package.Data[20] & 0x80) !=  0);
            }
        }
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // Fields are added before the base call, which adds nothing. Vibration, CutOff,
            // LowPower and SOS are registered with false as the second argument; every other field
            // uses true.
            MessageField field = new MessageField("SatelliteCount", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Fortified", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Charged", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Electricity", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Vibration", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("CutOff", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("LowPower", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("SOS", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("PowerLevel", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("GsmSignal", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CellID", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // Odometer is the only field here with METER as its unit, matching its description.
            field = new MessageField("Odometer", "Odometer data summary (in meter)", deviceNamespace, typeof(double), Privitix.Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // ACC is a separate boolean field from the "Ignition" status key that AddExtraStatus
            // writes.
            field = new MessageField("ACC", "ACC Signal Valid", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }
}
