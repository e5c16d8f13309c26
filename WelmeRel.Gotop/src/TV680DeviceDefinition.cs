/*
 * Describes a loadable, installable device type with a fixed GUID and name. Its
 * InstallMessageFields override appends three device fields to the caller's list and does not call
 * the base implementation.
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
    [Loadable(Description = "Gotop TV680", Installable = true)]
    [Serialize]
    public class TV680DeviceDefinition : GotopDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{CC2EBDB0-A646-4649-88C2-BC940D1AE3B4}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Gotop TV680"; }
        }


        public override string Description
        {
            get { return "Gotop TV680"; }
        }

        /// <summary>
        /// Appends SOS and LowBattery as boolean fields flagged false, then a text Status field
        /// flagged true. The list is filled in place, so any entries already in it stay ahead of
        /// these three.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            MessageField m;

            m = new MessageField("SOS", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, false));

            m = new MessageField("LowBattery", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(m, false));

            m = new MessageField("Status", "", deviceNamespace, typeof(string), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(m, true));
        }
    }
}
