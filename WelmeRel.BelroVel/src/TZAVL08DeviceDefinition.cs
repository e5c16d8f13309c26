/*
 * Describes the TZ-AVL08 model: a fixed GUID, the name TZ-AVL08 and twenty-three message fields.
 * InstallMessageFields appends them to the caller's list without calling the base implementation.
 * The set is TZ-AVL05's minus Ignition, plus an RFID field at the end. RFID is the only string
 * field in these models and the only one flagged false. LowBattery and SOS match the inherited
 * default mapper, and with no Ignition, no field here gets that mapping.
 */
using System;
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Serialization;
using Privitix.Reflection;

namespace WelmeRel.BelroVel
{
    /// <summary>
    /// The attribute's Description repeats what Name and Description return.
    /// </summary>
    [Loadable(Installable = true, Description = "TZ-AVL08")]
    [Serialize]
    public class TZAVL08DeviceDefinition : BelroVelDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            // A new Guid is built from the same literal on every read, so the values compare
            // equal.
            get { return new Guid("{21A67824-744B-46ac-BC26-451A8215C0E0}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "TZ-AVL08"; }
        }


        /// <summary>
        /// No Serialize attribute here, unlike Name.
        /// </summary>
        public override string Description
        {
            get { return "TZ-AVL08"; }
        }


        /// <summary>
        /// Entries are added after anything already in the caller's list; one local is reused for
        /// all twenty-three fields.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
            List<DeviceFieldProperty> retListEntries)
        {
            MessageField mfLowBattery = new MessageField("LowBattery", "Low battery", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // A double with no unit, unlike the bool alarm flags.
            mfLowBattery = new MessageField("AlarmType", "", deviceNamespace, typeof(double),
                Privitix.Unit.NONE);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("SOS", "", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("ButtonA", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("Switch1", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("Switch2", "", deviceNamespace,
              typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("Digital1", "", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("Digital2", "", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // Digital3 is followed directly by Digital4; the Ignition field that TZ-AVL05 places
            // between them is absent here.
            mfLowBattery = new MessageField("Digital3", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));


            mfLowBattery = new MessageField("Digital4", "", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("OutputA", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("OutputB", "", deviceNamespace,
              typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("OutputC", "", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("Charging", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("BatteryVoltage", "", deviceNamespace,
              typeof(double), Privitix.Unit.VOLT);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("ChargeVoltage", "", deviceNamespace,
                typeof(double), Privitix.Unit.VOLT);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("ADC0", "", deviceNamespace,
                typeof(double), Privitix.Unit.VOLT);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("ADC1", "", deviceNamespace,
               typeof(double), Privitix.Unit.VOLT);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // The only field in this model that uses CELCIUS.
            mfLowBattery = new MessageField("Temperature", "", deviceNamespace,
                typeof(double), Privitix.Unit.CELCIUS);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("HDOP", "", deviceNamespace,
                typeof(double), Privitix.Unit.NONE);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("CellID", "", deviceNamespace,
                typeof(double), Privitix.Unit.NONE);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));


            // The only field here measured in meters.
            mfLowBattery = new MessageField("OdometerAcc", "", deviceNamespace,
                typeof(double), Privitix.Unit.METER);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // Typed string with no unit, the only field in these models that is neither numeric
            // nor bool.
            mfLowBattery = new MessageField("RFID", "", deviceNamespace,
                typeof(string), Privitix.Unit.NONE);

            // Passes false where every other field in these files passes true.
            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, false));

        }

    }
}
