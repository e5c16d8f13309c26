/*
 * Defines the SkyPatrol TT8750 as a loadable, serializable Enfora device definition. It reports a
 * fixed identity, name and description. When message fields are installed, it first lets the base
 * Enfora definition fill the caller's list, then appends boolean fields to that same list.
 */
namespace WelmeRel.Enfora
{
    using System.IO;
    using System.Collections.Generic;
    using System.ComponentModel;

    using Privitix.Serialization;
    using Privitix.Reflection;
    using Privitix.Collections;
    using Privitix.Nmea;
    using Privitix.Directory;
    using Privitix.Message;
    using NLog;
    using WelmeRel.Online;
    using WelmeRel.Online.Directory;


    /// <summary>
    /// Serialize is applied to the class and to DefaultGuid and Name, but not to Description.
    /// </summary>
    [Serialize]
	[Loadable(Description="SkyPatrol TT8750", Installable=true)]
    public class SkyPatrolTT8750DeviceDefinition : EnforaDeviceDefinition
    {
        /// <summary>
        /// A fixed GUID gives the same identity on every install.
        /// </summary>
        [Serialize]
        public override System.Guid DefaultGuid
        {
            // A new Guid is parsed from the same literal on every read, so repeated reads give
            // equal values.
            get { return new System.Guid("{713E8709-C7AB-46D8-92F0-A3EB8A2B3FB4}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "SkyPatrol TT8750"; }
        }

        public override string Description
        {
            // Description returns the same text as Name.
            get { return "SkyPatrol TT8750"; }
        }

        /// <summary>
        /// Adds seven GPIO inputs and Ignition, all boolean, to the base Enfora fields.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> retListEntries)
        {
            // The base call runs first, so the entries added below follow the base Enfora entries
            // in retListEntries.
            base.InstallMessageFields(deviceNamespace, retListEntries);

            // The enforaField variable is reused for each field, but every assignment creates a
            // new MessageField. Entries already added keep their own field.
            MessageField enforaField = new MessageField("GPIO1", "GPIO 1", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            // Each field here is added with the flag set to true.
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            // Each field's key is its first argument and its display label the second, so GPIO2 is
            // stored as key "GPIO2" with label "GPIO 2".
            enforaField = new MessageField("GPIO2", "GPIO 2", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("GPIO3", "GPIO 3", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("GPIO4", "GPIO 4", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("GPIO5", "GPIO 5", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("GPIO6", "GPIO 6", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            enforaField = new MessageField("GPIO7", "GPIO 7", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));

            // Ignition has an empty display name, unlike the GPIO fields.
            enforaField = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(enforaField, true));
        }
    }
}
