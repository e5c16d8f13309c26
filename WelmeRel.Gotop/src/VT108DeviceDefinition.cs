/*
 * Describes a loadable, installable device type identified by a fixed GUID and name. Its
 * InstallMessageFields override adds ten device-specific fields to the caller's list and then lets
 * the base class append its own, so the base fields end up after these ten.
 */
using Privitix;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Directory;
using NLog;
using System;
using System.Collections.Generic;

namespace WelmeRel.Gotop
{
    //
    // Representation of a class for GotopDeviceDefinition
    //
    [Loadable(Description = "Gotop VT108", Installable = true)]
    [Serialize]
    public class VT108DeviceDefinition : GotopDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            // A new Guid is parsed from the same literal on each read, so every call yields an
            // equal value.
            get { return new Guid("{8A7709C2-0688-4ad8-9ED8-217EA5AC4862}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Gotop VT108"; }
        }


        /// <summary>
        /// Returns the same text as Name, but unlike Name it carries no Serialize attribute.
        /// </summary>
        public override string Description
        {
            get { return "Gotop VT108"; }
        }

        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // One variable is reused for every field, since each field is wrapped in a
            // DeviceFieldProperty right after it is created.
            MessageField m;

            m = new MessageField("SOS", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, false));

            m = new MessageField("GEO", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, false));

            m = new MessageField("Overspeed", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, false));

            m = new MessageField("LowBattery", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, false));

            m = new MessageField("GpsTrouble", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, false));

            // The first five booleans above are added with the flag false. From Ignition on, every
            // field is added with true, including the two double-valued level fields.
            m = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, true));

            m = new MessageField("ExternalPower", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, true));

            m = new MessageField("DoorOpen", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, true));

            m = new MessageField("BatteryLevel", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(m, true));

            m = new MessageField("GsmLevel", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(m, true));

            // Called last, so the base entries follow the ten above in list order.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }
}
