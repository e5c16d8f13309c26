/*
 * Registers the ROCK model as loadable and installable under a fixed Guid and name, without
 * declaring any device fields of its own.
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
    /// <summary>
    /// Definition for the ROCK model, which declares no signals of its own beyond the shared base.
    /// </summary>
    [Loadable(Description = "Falcom ROCK", Installable = true)]
    [Serialize]
    public class FalcomDeviceDefinitionROCK : FalcomDeviceDefinition
    {
        #region Public Overridden Properties

        [Serialize]
        public override Guid DefaultGuid
        {
            // The same literal is parsed on each read, so the value is always equal.
            get { return new Guid("{D3C3043F-2A99-4b77-A190-77102B20B69A}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Falcom ROCK"; }
        }

        public override string Description
        {
            get { return "Falcom ROCK"; }
        }

        #endregion Public Overridden Properties

        #region Protected Overridden Members

        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
                                                     List<DeviceFieldProperty> retListEntries)
        {
            // The base also adds nothing, so this model contributes no device message fields and
            // no field for the SOS default mapping to match.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }

        #endregion Protected Overridden Members
    }
}
