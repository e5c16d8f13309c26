/*
 * Describes the TZ-AVL03 model: a fixed GUID, the name TZ-AVL03 and the message fields it reports.
 * InstallMessageFields appends nineteen fields to the caller's list, all flagged true, without
 * calling the base implementation. The set is TZ-AVL02's with ButtonA, Switch2, OutputC and ADC1
 * added. LowBattery and SOS again match the inherited default mapper, while the other seventeen
 * get no default entry.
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
    /// The attribute's Description repeats the text returned by Name and Description.
    /// </summary>
    [Loadable(Installable = true, Description = "TZ-AVL03")]
    [Serialize]
    public class TZAVL03DeviceDefinition : BelroVelDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            // Parsed afresh from the literal on each read, so the value is equal every time.
            get { return new Guid("{0FB8B7C4-C210-45a2-B665-128370021F61}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "TZ-AVL03"; }
        }


        /// <summary>
        /// Not marked Serialize, unlike DefaultGuid and Name.
        /// </summary>
        public override string Description
        {
            get { return "TZ-AVL03"; }
        }

       
        /// <summary>
        /// Adds to the list passed in and leaves any earlier entries there. The same local is
        /// reassigned for each new field, so its name describes only the first.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
            List<DeviceFieldProperty> retListEntries)
        {
            // Only LowBattery gets a non-empty description; the other eighteen fields pass an
            // empty string.
            MessageField mfLowBattery = new MessageField("LowBattery", "Low battery", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // AlarmType is a unitless double rather than a bool.
            mfLowBattery = new MessageField("AlarmType", "", deviceNamespace, typeof(double),
                Privitix.Unit.NONE);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("SOS", "", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // ButtonA, Switch2, OutputC and ADC1 are the fields TZ-AVL02 lacks.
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

            // Both battery readings are doubles in volts, and ADC0 and ADC1 below use the same
            // type and unit.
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

            // HDOP and CellID are unitless doubles.
            mfLowBattery = new MessageField("HDOP", "", deviceNamespace,
                typeof(double), Privitix.Unit.NONE);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("CellID", "", deviceNamespace,
                typeof(double), Privitix.Unit.NONE);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));
            

            // Final entry, and the only one measured in meters.
            mfLowBattery = new MessageField("OdometerAcc", "", deviceNamespace,
                typeof(double), Privitix.Unit.METER);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

        }

    }
}
