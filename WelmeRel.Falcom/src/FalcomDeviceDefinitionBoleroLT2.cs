/*
 * Registers the Bolero-LT2 as a loadable, installable Falcom model with a fixed identity and one
 * boolean message field. The shared Falcom base supplies the namespace name, the SMS-only settings
 * command and the SOS-only default mapping.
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
    /// Definition for the Bolero-LT2; the Guid identifies this model once stored, so it must not
    /// change.
    /// </summary>
    [Loadable(Description = "Falcom Bolero-LT2", Installable = true)]
    [Serialize]
    public class FalcomDeviceDefinitionBoleroLT2 : FalcomDeviceDefinition
    {
        #region Public Overridden Properties

        [Serialize]
        public override Guid DefaultGuid
        {
            // A new Guid is parsed from the same literal on each read, so every call yields an
            // equal value.
            get { return new Guid("{1D5C6612-7FDD-4896-BF04-9CD59A025DFC}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Falcom Bolero-LT2"; }
        }

        public override string Description
        {
            get { return "Falcom Bolero-LT2"; }
        }

        #endregion Public Overridden Properties

        #region Protected Overridden Members

        /// <summary>
        /// Declares only an Ignition flag before the shared base fields.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
                                                     List<DeviceFieldProperty> retListEntries)
        {
            MessageField field;

            field = new MessageField("Ignition", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // The base override adds nothing, so Ignition is the only entry this model
            // contributes. Ignition gets no default mapping, since the base maps only a field
            // named SOS.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }

        #endregion Protected Overridden Members
    }
}
