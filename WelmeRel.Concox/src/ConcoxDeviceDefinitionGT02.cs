/*
 * Defines the Concox GT02 model by Guid, name and description only. Its InstallMessageFields just
 * calls the base, which adds nothing, so the model contributes no device fields and no mapper
 * entries.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;

namespace WelmeRel.Concox
{
    [LoadableAttribute(Description = "Concox GT02",
        Installable = true)]
    [Serialize]
    public class ConcoxDeviceDefinitionGT02 : ConcoxDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{BD7FE85D-6B3A-49ec-966F-0C273DD9943F}"); }
        }
        [Serialize]
        public override String Name
        {
            get { return "Concox GT02"; }
        }
        public override string Description
        {
            get { return "Concox GT02"; }
        }
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // Nothing is added here or in the base, so the list comes back as it was passed in.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }
}
