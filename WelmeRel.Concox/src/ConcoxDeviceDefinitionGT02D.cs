/*
 * Defines the Concox GT02D model with a fixed Guid, name and description and six device fields:
 * satellite count, Ignition and the four cell identifiers. Ignition is the only one the base
 * mapper knows, so it alone gets a default-namespace entry. Unlike CRX1, this model leaves
 * AddExtraStatus as the base no-op.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;

namespace WelmeRel.Concox
{
    [LoadableAttribute(Description = "Concox GT02D",
        Installable = true)]
    [Serialize]
    public class ConcoxDeviceDefinitionGT02D : ConcoxDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{1F05948C-8D8C-4E89-BC81-2A64576A1CB1}"); }
        }
        [Serialize]
        public override String Name
        {
            get { return "Concox GT02D"; }
        }
        public override string Description
        {
            get { return "Concox GT02D"; }
        }
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // Every field here is registered with true as the second argument; the model installs
            // no event flags such as SOS or LowPower.
            MessageField field = new MessageField("SatelliteCount", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // The name must stay exactly "Ignition" for the base mapper to link it to the default
            // Ignition field.
            field = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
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
