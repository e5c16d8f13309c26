/*
 * Defines the Concox GT05 model by Guid, name and description. Its LoadableAttribute sets
 * Installable to false, unlike the other Concox models, and it adds no device fields.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;

namespace WelmeRel.Concox
{
    [LoadableAttribute(Description = "Concox GT05", Installable = false)]
    [Serialize]
    public class ConcoxDeviceDefinitionGT05 : ConcoxDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{A1C24CA3-00C0-4ea3-BAC2-3D7135B2C4EE}"); }
        }
        [Serialize]
        public override String Name
        {
            get { return "Concox GT05"; }
        }
        public override string Description
        {
            get { return "Concox GT05"; }
        }
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // The base version is empty, so the list comes back unchanged and no mapper entries
            // arise from this model.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }
}
