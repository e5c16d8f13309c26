/*
 * Registers the AT-01 as a loadable, serializable SelvoVel device definition with a fixed
 * identifier, name and description. Its empty InstallMessageFields override means this device
 * offers no device-specific message fields.
 */
using System;

namespace WelmeRel.SelvoVel
{
    using System.Collections.Generic;
    using Privitix.Geo;
    using Privitix.Message;
    using Privitix.Nmea;
    using Privitix.Reflection;
    using Privitix.Serialization;
    using WelmeRel.Online;
    using WelmeRel.Online.Command;
    using WelmeRel.Online.Directory;
    using Unit = Privitix.Unit;

    /// <summary>
    /// Represents an AT-01 device in Gate Tool.
    /// </summary>
    [Loadable(Description="EvleTec AT-01", Installable=true)]
    [Serialize]
    public class AT01DeviceDefinition : SelvoVelDeviceDefinition
    {
        public AT01DeviceDefinition()
        {
        }

        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{833914F4-CA2C-43F8-B309-3D7D1AC39343}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "EvleTec AT-01"; }
        }

        public override string Description
        {
            get { return "EvleTec AT-01"; }
        }

        /// <summary>
        /// This override adds nothing and does not call the base, so the HDOP and FirmwareVersion
        /// fields that SelvoVelDeviceDefinition installs are not offered for the AT-01.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listEntries)
        {
        }
    }
}
