/*
 * Registers the SteppIII as a loadable, installable Falcom model and declares eighteen device
 * fields: digital inputs, ignition and outputs as booleans, then analog inputs and supply voltages
 * as doubles in volts. Identity is a fixed Guid plus a name equal to the Loadable description. The
 * shared Falcom base supplies the rest, offering only the SMS settings command and mapping only a
 * field named SOS, so none of these fields gets a default mapping. Fields are appended in order
 * before the base is called.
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
    /// Definition for the SteppIII; its Guid identifies the stored definition and must stay fixed.
    /// </summary>
    [Loadable(Description = "Falcom SteppIII", Installable = true)]
    [Serialize]
    public class FalcomDeviceDefinitionSteppIII : FalcomDeviceDefinition
    {
        #region Public Overridden Properties

        [Serialize]
        public override Guid DefaultGuid
        {
            // Parsed from the fixed literal on each read, so every call gives an equal Guid.
            get { return new Guid("{F1B078B8-28F5-4f4b-AE67-1E0F8448651E}"); }
        }

        [Serialize]
        public override string Name
        {
            // Returns the same text as Description and the Loadable attribute; Description lacks
            // the [Serialize] mark that Name and DefaultGuid carry.
            get { return "Falcom SteppIII"; }
        }

        public override string Description
        {
            get { return "Falcom SteppIII"; }
        }

        #endregion Public Overridden Properties

        #region Protected Overridden Members

        /// <summary>
        /// Same full field set as the Generic definition: seven inputs, ignition, four outputs,
        /// four analog inputs and two voltages.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
                                                     List<DeviceFieldProperty> retListEntries)
        {
            MessageField field;

            // IN0 to IN6 give seven boolean inputs, each with Unit.BOOLEAN, an empty second
            // argument and true in DeviceFieldProperty, like every field in this method.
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

            // Ignition comes after the inputs and before the outputs.
            field = new MessageField("Ignition", "", deviceNamespace, typeof (bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // There are four outputs here, OUT0 to OUT3, where DISCO and the Fox models stop at
            // OUT2.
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
            // The four analog inputs come after every boolean field, so the doubles form a block
            // at the end of the list.
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AnalogInput1", "", deviceNamespace, typeof (double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AnalogInput2", "", deviceNamespace, typeof (double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AnalogInput3", "", deviceNamespace, typeof (double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // The two supply voltages are the last fields and, like the analog inputs, are doubles
            // in volts.
            field = new MessageField("PowerVoltage", "", deviceNamespace, typeof (double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BatteryVoltage", "", deviceNamespace, typeof (double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // The base appends no entries, so the eighteen fields above are everything this model
            // declares.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }

        #endregion Protected Overridden Members
    }
}
