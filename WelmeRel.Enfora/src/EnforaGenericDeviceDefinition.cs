namespace WelmeRel.Enfora
{
    using System.Collections.Generic;

    using Privitix.Message;
    using Privitix.Reflection;
    using Privitix.Serialization;
    using WelmeRel.Online.Directory;

    /// <summary>
    /// Generic Enfora device. The fields of the definition also describe what the device's binary
    /// status messages hold (EnforaProtocol hands their names to EnforaStatusBinary): GPIO1-8 (the
    /// GPIO bytes), AD1, AD2, InputEventNumber, "Status" (the GPS validity byte) and
    /// SatelliteCount. All are installed; a field removed from a definition tells the parser the
    /// device does not send that part.
    /// </summary>
    [Serialize]
    [Loadable(Description = "Generic Enfora", Installable = true)]
    public class EnforaGenericDeviceDefinition : EnforaDeviceDefinition
    {
        /// <summary>
        /// A fixed GUID gives the same identity on every install.
        /// </summary>
        [Serialize]
        public override System.Guid DefaultGuid
        {
            get { return new System.Guid("{25ADD00B-2D65-457F-8308-DE7773453AD5}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Generic Enfora"; }
        }

        public override string Description
        {
            get { return "Generic Enfora"; }
        }

        /// <summary>
        /// The base Enfora fields, then the GPIO inputs, Ignition and the GPS validity marker.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            base.InstallMessageFields(deviceNamespace, retListEntries);

            for (int i = 1; i <= 10; i++)
            {
                MessageField gpioField = new MessageField("GPIO" + i, "GPIO " + i, deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
                retListEntries.Add(new DeviceFieldProperty(gpioField, true));
            }

            MessageField enforaField = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("Status", "GPS validity byte in binary status messages", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));
        }
    }
}
