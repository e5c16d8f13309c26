/*
 * Describes a loadable, installable device type with a fixed GUID and name, whose fields match the
 * VT108 definition one for one. InstallMessageFields adds ten fields to the caller's list and then
 * calls the base override, so the base-class entries come after them.
 */
using Privitix;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Directory;
using System;
using System.Collections.Generic;


namespace WelmeRel.Gotop
{
    //
    // Representation of a class for GotopDeviceDefinition
    //
    [Loadable(Description = "Gotop VT109", Installable = true)]
    [Serialize]
    public class VT109DeviceDefinition : GotopDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            // Parses the same GUID literal on every read, so the identity stays the same between
            // calls.
            get { return new Guid("{3E14191A-A772-47ff-9999-6B3488A0CFF1}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Gotop VT109"; }
        }


        /// <summary>
        /// Returns the same text as Name but carries no Serialize attribute.
        /// </summary>
        public override string Description
        {
            get { return "Gotop VT109"; }
        }



        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            MessageField m;

            // SOS, GEO, Overspeed, LowBattery and GpsTrouble are booleans added with the flag
            // false.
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

            // Ignition, ExternalPower and DoorOpen are booleans added with true. BatteryLevel and
            // GsmLevel below are doubles with no unit, and they are also flagged true.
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

            // This call must stay after the additions above for the device-specific entries to
            // come before the base entries in the list.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }
}
