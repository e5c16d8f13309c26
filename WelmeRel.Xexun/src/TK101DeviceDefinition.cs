using System;
using System.Collections.Generic;

using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix;
using Privitix.Reflection;
using Privitix.Serialization;

namespace WelmeRel.Xexun
{
    /// <summary>
    /// Xexun TK101 Device definition
    /// </summary>
    [Serialize]
    [Loadable(Description = "Xexun TK101", Installable = true)]
    public class TK101DeviceDefinition : XexunDeviceDefinition
    {
        /// <summary>
        /// Defualt device definition guid.
        /// This must be static accross all instances
        /// of the same device definition 
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            // This GUID identifies the definition in stored data, so it must never change once
            // devices use it.
            get { return new Guid("{E432FE29-9791-44ac-A9C1-6CDD9CC6F97A}"); }
        }

        /// <summary>
        /// Gets the name of this device definition.
        /// This must be static accross all instances
        /// of the same device definition 
        /// </summary>
        [Serialize]
        public override string Name { get { return "Xexun TK101"; } }

        /// <summary>
        /// The description
        /// </summary>
        public override string Description
        {
            get { return "Xexun TK101"; }
        }

        /// <summary>
        /// Install the message fields that can be handled by Xexun
        /// The supported message can change depending of the settings("fuel=true"...)
        /// Implementors of DeviceDefinition must call base.InstallMessageFields() firs
        /// to install the basic messages fields
        /// </summary>
        /// <param name="deviceNamespace">The message namespace for this definition</param>
        /// <param name="retListEntries">Fields will be installed in retListEntries</param>
        protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // TK101 adds no fields of its own; it gets exactly the Xexun base set of SOS,
            // LowBattery and Message fields.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }
}
