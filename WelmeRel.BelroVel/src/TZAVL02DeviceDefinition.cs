/*
 * Describes the TZ-AVL02 model to the directory: a fixed GUID, a display name and the message
 * fields the device can report. InstallMessageFields appends fifteen fields to the caller's list,
 * each created in the namespace passed in and each flagged true. It doesn't call the base
 * implementation. Of these fields, LowBattery and SOS match cases in the inherited default mapper
 * and so get default entries; the rest don't.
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
    /// The attribute's Description is the same text that Name and Description return.
    /// </summary>
    [Loadable(Installable = true, Description = "TZ-AVL02")]
    [Serialize]
    public class TZAVL02DeviceDefinition : BelroVelDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            // A new Guid is parsed from the same literal on each read, so every call yields an
            // equal value.
            get { return new Guid("{7886D7BB-D034-4278-9A16-F93F5EC5AD1E}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "TZ-AVL02"; }
        }


        /// <summary>
        /// Unlike Name, this property carries no Serialize attribute.
        /// </summary>
        public override string Description
        {
            get { return "TZ-AVL02"; }
        }

       
        /// <summary>
        /// Fields are appended in the order written to a list the caller owns, and existing entries
        /// are left in place. One local is reused for every field, so its name only fits the first.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
            List<DeviceFieldProperty> retListEntries)
        {
            MessageField mfLowBattery = new MessageField("LowBattery", "Low battery", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // AlarmType is a double with no unit, not a bool like the alarm flags around it.
            mfLowBattery = new MessageField("AlarmType", "", deviceNamespace, typeof(double),
                Privitix.Unit.NONE);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("SOS", "", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("Switch1", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("Digital1", "", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("Digital2", "", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("OutputA", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("OutputB", "", deviceNamespace,
              typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("Charging", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // Voltage readings are doubles with the VOLT unit; ADC0 below is typed the same way.
            mfLowBattery = new MessageField("BatteryVoltage", "", deviceNamespace,
              typeof(double), Privitix.Unit.VOLT);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("ChargeVoltage", "", deviceNamespace,
                typeof(double), Privitix.Unit.VOLT);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("ADC0", "", deviceNamespace,
                typeof(double), Privitix.Unit.VOLT);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("HDOP", "", deviceNamespace,
                typeof(double), Privitix.Unit.NONE);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // CellID is stored as a double with no unit.
            mfLowBattery = new MessageField("CellID", "", deviceNamespace,
                typeof(double), Privitix.Unit.NONE);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));
            

            // OdometerAcc is the last entry and the only field here measured in meters.
            mfLowBattery = new MessageField("OdometerAcc", "", deviceNamespace,
                typeof(double), Privitix.Unit.METER);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

        }

    }
}
