/*
 * Describes the Falcom DISCO as a loadable, installable model and declares its seven boolean I/O
 * signals in the device namespace. Command registration and default mapping come from the shared
 * Falcom base, which offers only the SMS settings command and maps only SOS, so none of these
 * signals gets a default mapping.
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
    /// Definition for the DISCO model; its Guid identifies the stored definition and must stay
    /// fixed.
    /// </summary>
    [Loadable(Description = "Falcom DISCO", Installable = true)]
    [Serialize]
    public class FalcomDeviceDefinitionDISCO : FalcomDeviceDefinition
    {
        #region Public Overridden Properties

        [Serialize]
        public override Guid DefaultGuid
        {
            // Parsed afresh from the literal on every read, so each call returns an equal value.
            get { return new Guid("{9A44944A-C306-4a2d-B9D9-603B258F50E6}"); }
        }

        [Serialize]
        public override string Name
        {
            // Name and Description return the same text as the Loadable attribute's Description;
            // only Name is marked for serialization.
            get { return "Falcom DISCO"; }
        }

        public override string Description
        {
            get { return "Falcom DISCO"; }
        }

        #endregion Public Overridden Properties

        #region Protected Overridden Members

        /// <summary>
        /// Declares three inputs, ignition and three outputs as boolean fields; names must match
        /// the keys the parsed status uses.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
                                                     List<DeviceFieldProperty> retListEntries)
        {
            MessageField field;

            // Every field here is built with an empty string as its second argument, passes true
            // to DeviceFieldProperty and reuses the one local variable.
            field = new MessageField("IN0", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("IN1", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("IN2", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Ignition sits between the inputs and the outputs, and entries keep this order in the
            // list.
            field = new MessageField("Ignition", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OUT0", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OUT1", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OUT2", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Called last, so these seven entries come first; the base adds none of its own.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }

        #endregion Protected Overridden Members
    }
}
