/*
 * Defines the Falcom Generic model, whose field set matches SteppIII's: boolean digital lines plus
 * volt-valued doubles, eighteen fields in all. Its identity comes from a fixed Guid and a name
 * that matches the Loadable description. Command registration and the SOS-only default mapping are
 * inherited from the shared Falcom base, so none of these eighteen fields gets a default mapping.
 * The list is filled in declaration order and then passed to the base, which appends nothing.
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
    /// Catch-all definition covering the widest signal set; its Guid identifies the stored
    /// definition and must stay fixed.
    /// </summary>
    [Serialize]
    [Loadable(Description = "Falcom Generic", Installable = true)]
    public class FalcomDeviceDefinitionGeneric : FalcomDeviceDefinition
    {
        #region Public Overridden Properties

        [Serialize]
        public override Guid DefaultGuid
        {
            // A fresh Guid is parsed from the constant literal on each read, so every call returns
            // an equal value.
            get { return new Guid("{7660CAA7-F8DD-41c5-A7E2-82E9FA90EB7B}"); }
        }

        [Serialize]
        public override string Name
        {
            // Identical to Description and to the Loadable attribute text; only Name and
            // DefaultGuid are marked for serialization.
            get { return "Falcom Generic"; }
        }

        public override string Description
        {
            get { return "Falcom Generic"; }
        }

        #endregion Public Overridden Properties

        #region Protected Overridden Members

        /// <summary>
        /// Declares seven digital inputs, ignition, four outputs, four analog inputs and two supply
        /// voltages, the volt values as doubles.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
                                                     List<DeviceFieldProperty> retListEntries)
        {
            MessageField field;

            // Seven digital inputs, IN0 through IN6, each boolean with Unit.BOOLEAN and an empty
            // second argument; every field in this method passes true to DeviceFieldProperty.
            field = new MessageField("IN0", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("IN1", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("IN2", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("IN3", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("IN4", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("IN5", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("IN6", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Ignition follows the inputs and precedes the outputs, keeping the same ordering the
            // smaller models use.
            field = new MessageField("Ignition", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Four outputs, OUT0 through OUT3, one more than DISCO and the Fox models declare.
            field = new MessageField("OUT0", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OUT1", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OUT2", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OUT3", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Analog and voltage fields are doubles in volts, unlike the boolean digital lines
            // above.
            field = new MessageField("AnalogInput0", "", deviceNamespace, typeof (double), Unit.VOLT);
            // Four analog inputs, AnalogInput0 through AnalogInput3, follow the digital lines in
            // the list.
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AnalogInput1", "", deviceNamespace, typeof (double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AnalogInput2", "", deviceNamespace, typeof (double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AnalogInput3", "", deviceNamespace, typeof (double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // PowerVoltage and BatteryVoltage close the list and share the double type and volt
            // unit of the analog inputs.
            field = new MessageField("PowerVoltage", "", deviceNamespace, typeof (double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BatteryVoltage", "", deviceNamespace, typeof (double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Called after all eighteen additions; the base appends nothing, so these are the
            // model's complete field set.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }

        #endregion Protected Overridden Members
    }
}
