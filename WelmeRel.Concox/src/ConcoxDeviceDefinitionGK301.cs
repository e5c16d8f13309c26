/*
 * Defines the Concox GK301 model with a fixed Guid, name and description and nine device fields:
 * satellite count, the LowPower and SOS flags, power level, GSM signal and the four cell
 * identifiers. It keeps the base AddExtraStatus no-op. Since it installs no Ignition field, only
 * SOS and LowPower get entries from the base mapper.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;

namespace WelmeRel.Concox
{
    [LoadableAttribute(Description = "Concox GK301",
        Installable = true)]
    [Serialize]
    public class ConcoxDeviceDefinitionGK301 : ConcoxDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            // Built anew on each read, always with the same value.
            get { return new Guid("{DF006A16-73D0-479d-A938-8FE158EF6D7E}"); }
        }
        [Serialize]
        public override String Name
        {
            get { return "Concox GK301"; }
        }
        public override string Description
        {
            get { return "Concox GK301"; }
        }
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // The list matches GK309 and GS503 field for field. LowPower and SOS are registered
            // with false as the second argument and the rest with true, and the base call at the
            // end adds nothing.
            MessageField field = new MessageField("SatelliteCount", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("LowPower", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("SOS", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("PowerLevel", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("GsmSignal", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // MCC, MNC, LAC and CellID are all typed double with no unit, like PowerLevel and
            // GsmSignal.
            field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CellID", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }
}
