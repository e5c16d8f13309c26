/*
 * Defines the Concox GT03 model with a fixed Guid, name and description and twelve device fields:
 * satellite count, five event flags, power level, GSM signal and the four cell identifiers. It
 * uses "LowBattery" where CRX1, GK301, GK309, GS503 and GT06 use "LowPower". The base mapper
 * accepts both names, so SOS and LowBattery get default entries. AddExtraStatus stays the base
 * no-op.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;

namespace WelmeRel.Concox
{
    [LoadableAttribute(Description = "Concox GT03",
        Installable = true)]
    [Serialize]
    public class ConcoxDeviceDefinitionGT03 : ConcoxDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{4B9BABE4-C990-4560-9A4E-AE5D25BFAA91}"); }
        }
        [Serialize]
        public override String Name
        {
            get { return "Concox GT03"; }
        }
        public override string Description
        {
            get { return "Concox GT03"; }
        }
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            MessageField field = new MessageField("SatelliteCount", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // The five boolean event flags, from Vibration through GeofenceExit, are registered
            // with false as the second argument; the numeric fields after them use true.
            field = new MessageField("Vibration", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            // Renaming this to "LowPower" would keep the default Low Battery mapping, since the
            // base mapper lists both names; any other name loses it.
            field = new MessageField("LowBattery", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("SOS", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            // GeofenceEnter and GeofenceExit have no case in the base mapper, so they get no
            // default-namespace entry.
            field = new MessageField("GeofenceEnter", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("GeofenceExit", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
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
            // The base call adds nothing; all fields come from the lines above.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }

    }
}
