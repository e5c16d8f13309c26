/*
 * Defines the loadable, serializable Falcom Mambo2 device model. It has a fixed Guid and name. On
 * top of the inherited Falcom setup it adds a boolean SOS field in the device namespace, which the
 * base definition's mapper links to the default SOS field.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Directory;

namespace WelmeRel.Falcom
{
    [Serialize]
    [Loadable(Description = "Falcom Mambo2", Installable = true)]
    public class FalcomDeviceDefinitionMambo2 : FalcomDeviceDefinition
    {
        #region Public Overridden Properties

        [Serialize]
        public override Guid DefaultGuid
        {
            // A new Guid is built from the same constant on every call, so the value stays stable
            // across calls and serialization.
            get { return new Guid("{B8E12A18-6C9D-4a61-BAA3-65838BCA0FF6}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Falcom Mambo2"; }
        }

        public override string Description
        {
            get { return "Falcom Mambo2"; }
        }

        #endregion Public Overridden Properties

        #region Protected Overridden Members

        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
                                                     List<DeviceFieldProperty> retListEntries)
        {
            MessageField field;

            // The name must stay "SOS" to match the case in
            // FalcomDeviceDefinition.InstallDefaultMapperEntryFor.
            field = new MessageField("SOS", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));

            base.InstallMessageFields(deviceNamespace, retListEntries);
        }

        #endregion Protected Overridden Members
    }
}
