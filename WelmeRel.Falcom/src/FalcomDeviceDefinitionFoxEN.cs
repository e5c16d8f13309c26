/*
 * Registers the Fox-EN model under a fixed Guid and name and supplies its device message fields.
 * Everything else is inherited from the shared Falcom base, which offers only the SMS settings
 * command and maps only a field named SOS to a default. The fields are appended in order before
 * the base is called.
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
    /// Definition for the Fox-EN model; its Guid identifies the stored definition and must stay
    /// fixed.
    /// </summary>
    [Serialize]
    [Loadable(Description = "Falcom Fox-EN", Installable = true)]
    public class FalcomDeviceDefinitionFoxEN : FalcomDeviceDefinition
    {
        #region Public Overridden Properties

        [Serialize]
        public override Guid DefaultGuid
        {
            // Each read parses the same literal, so the value is identical between calls.
            get { return new Guid("{1671DA7A-8ECF-4749-8C67-733ADE0AB5AF}"); }
        }

        [Serialize]
        public override string Name
        {
            // Matches both Description and the Loadable attribute text; Name carries [Serialize],
            // while Description does not.
            get { return "Falcom Fox-EN"; }
        }

        public override string Description
        {
            get { return "Falcom Fox-EN"; }
        }

        #endregion Public Overridden Properties

        #region Protected Overridden Members

        /// <summary>
        /// Same field set as DISCO: three inputs, ignition and three outputs, all boolean; names
        /// must match the parsed status keys.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
                                                     List<DeviceFieldProperty> retListEntries)
        {
            MessageField field;

            // All seven fields use typeof(bool) with Unit.BOOLEAN, an empty second argument and
            // true in DeviceFieldProperty.
            field = new MessageField("IN0", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("IN1", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("IN2", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // None of these names is SOS, so the base's default mapper leaves them all unmapped.
            field = new MessageField("Ignition", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OUT0", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OUT1", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OUT2", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // The base adds no entries, so this call leaves the list holding exactly these seven
            // fields in this order.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }

        #endregion Protected Overridden Members
    }
}
