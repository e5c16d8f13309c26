/*
 * Defines the Concox GS503 model with a fixed Guid, name and description and nine device fields:
 * satellite count, the LowPower and SOS flags, power level, GSM signal and the four cell
 * identifiers. The base AddExtraStatus no-op applies. Because no Ignition field is installed, only
 * SOS and LowPower reach the default namespace through the base mapper.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;

namespace WelmeRel.Concox
{
    [LoadableAttribute(Description = "Concox GS503",
        Installable = true)]
    [Serialize]
    public class ConcoxDeviceDefinitionGS503 : ConcoxDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            // Each read builds a new Guid struct holding the same fixed value.
            get { return new Guid("{50ECD717-19FD-4e68-B6C9-BF0B8C785EBC}"); }
        }
        [Serialize]
        public override String Name
        {
            get { return "Concox GS503"; }
        }
        public override string Description
        {
            get { return "Concox GS503"; }
        }
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // The field list is identical to GK301 and GK309. Only LowPower and SOS use false as
            // the second argument, and the base call at the end contributes nothing.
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
            // MCC, MNC, LAC and CellID carry no unit and are typed double, as are PowerLevel and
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
