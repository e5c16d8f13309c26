/*
 * Describes a loadable, installable device type with a fixed GUID and name. Its
 * InstallMessageFields override appends four fields to the caller's list and, unlike the VT108 and
 * VT109 definitions, does not call the base implementation.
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
    [Loadable(Description = "Gotop VT810", Installable = true)]
    [Serialize]
    public class VT810DeviceDefinition : GotopDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{86F1FF59-1CE4-43A5-8238-6DDF95D94236}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Gotop VT810"; }
        }


        public override string Description
        {
            get { return "Gotop VT810"; }
        }

        /// <summary>
        /// Adds SOS and LowBattery as booleans flagged false, then Ignition as a boolean and Status
        /// as a unit-less string, both flagged true. Any entries already in the list are left in
        /// front.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            MessageField m;

            m = new MessageField("SOS", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, false));

            m = new MessageField("LowBattery", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, false));

            m = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, true));

            m = new MessageField("Status", "", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(m, true));
        }
    }
}
