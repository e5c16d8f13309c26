/*
 * Registers the Fox-IN model as loadable and installable, fixing its identity and listing its
 * boolean device signals. It relies on the shared Falcom base for the rest: the namespace name,
 * the SMS-only settings command and a default mapping that covers only SOS.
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
    /// Definition for the Fox-IN model; its Guid identifies the stored definition and must stay
    /// fixed.
    /// </summary>
    [Serialize]
    [Loadable(Description = "Falcom Fox-IN", Installable = true)]
    public class FalcomDeviceDefinitionFoxIN : FalcomDeviceDefinition
    {
        #region Public Overridden Properties

        [Serialize]
        public override Guid DefaultGuid
        {
            // Built from the same literal on every read, so repeated calls give equal Guids.
            get { return new Guid("{5A7AAB71-3E09-41b3-96AC-76E9D1FE2174}"); }
        }

        [Serialize]
        public override string Name
        {
            // The same text is returned by Description and given in the Loadable attribute; only
            // Name is serialized.
            get { return "Falcom Fox-IN"; }
        }

        public override string Description
        {
            get { return "Falcom Fox-IN"; }
        }

        #endregion Public Overridden Properties

        #region Protected Overridden Members

        /// <summary>
        /// Same field set as DISCO and Fox-EN: three inputs, ignition and three outputs, all
        /// boolean.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
                                                     List<DeviceFieldProperty> retListEntries)
        {
            MessageField field;

            // Each field is boolean with Unit.BOOLEAN and an empty second argument, and each is
            // wrapped with true before being appended.
            field = new MessageField("IN0", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("IN1", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("IN2", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Ignition is declared after the three inputs; no field here is named SOS, so none
            // gets a default mapping.
            field = new MessageField("Ignition", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OUT0", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OUT1", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OUT2", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // The base contributes nothing, so the list ends with these seven entries in
            // declaration order.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }

        #endregion Protected Overridden Members
    }
}
