/*
 * Defines the Concox GT06 model with a fixed Guid, name and description and the widest Concox
 * field set: satellite count, status booleans, event flags, power and GSM readings, the four cell
 * identifiers, and external voltage plus door fields. It shares most fields with CRX1, which swaps
 * the geofence and door fields for Odometer and ACC. GT06 keeps the base AddExtraStatus no-op, so
 * no Ignition status is read from raw bytes in this class. Ignition, SOS and LowPower match the
 * base mapper and get default-namespace entries.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;

namespace WelmeRel.Concox
{
    [LoadableAttribute(Description = "Concox GT06",
        Installable = true)]
    [Serialize]
    public class ConcoxDeviceDefinitionGT06 : ConcoxDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{A60DD3C6-F472-48a0-BFF1-0865EA719052}"); }
        }
        [Serialize]
        public override String Name
        {
            get { return "Concox GT06"; }
        }
        public override string Description
        {
            get { return "Concox GT06"; }
        }
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            MessageField field = new MessageField("SatelliteCount", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // Ignition, Fortified, Charged and Electricity are state booleans registered with
            // true; the event flags from Vibration through GeofenceExit use false.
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
            // The geofence flags have no case in the base mapper and get no default-namespace
            // entry.
            field = new MessageField("GeofenceEnter", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("GeofenceExit", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            // Power level, GSM signal and the cell identifiers are doubles with no unit.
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

            // ExternalPowerVoltage is the only field across these models with VOLT as its unit.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("ExternalPowerVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT), true));
            // DoorTriggeringStatus goes in with false and DoorStatus with true, the same split as
            // the event flags and state flags above. Both use Unit.NONE where the other booleans
            // use BOOLEAN.
            retListEntries.Add(new DeviceFieldProperty(new MessageField("DoorTriggeringStatus", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE), false));
            retListEntries.Add(new DeviceFieldProperty(new MessageField("DoorStatus", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE), true));

            // The base call adds nothing, so these twenty entries are all that this class
            // contributes.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }
}
