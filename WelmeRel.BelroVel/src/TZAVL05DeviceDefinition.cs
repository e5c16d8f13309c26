/*
 * Describes the TZ-AVL05 model: a fixed GUID, the name TZ-AVL05 and twenty-three message fields.
 * InstallMessageFields appends them to the caller's list, all flagged true, and doesn't call the
 * base implementation. Three names match cases in the inherited default mapper: LowBattery, SOS
 * and Ignition. This is the only shown model that declares Ignition. Compared with TZ-AVL03, it
 * adds Digital3, Ignition, Digital4 and Temperature.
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
    /// The attribute's Description is the same string that Name and Description return.
    /// </summary>
    [Loadable(Installable = true, Description = "TZ-AVL05")]
    [Serialize]
    public class TZAVL05DeviceDefinition : BelroVelDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            // Each read parses the literal anew and yields an equal Guid.
            get { return new Guid("{7A2C9E0C-1DAA-4892-90C8-CAEC582DB0F7}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "TZ-AVL05"; }
        }


        /// <summary>
        /// Carries no Serialize attribute, unlike Name above.
        /// </summary>
        public override string Description
        {
            get { return "TZ-AVL05"; }
        }


        /// <summary>
        /// Appends to the caller's list without clearing it. One local is reassigned for every
        /// field, so its name fits only the first.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, 
            List<DeviceFieldProperty> retListEntries)
        {
            // The inherited default mapper links this field to the default namespace's Low Battery
            // field.
            MessageField mfLowBattery = new MessageField("LowBattery", "Low battery", deviceNamespace,
                typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // A unitless double rather than a bool.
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

            // Digital3 and Digital4 sit on either side of Ignition, so the list isn't in numeric
            // order.
            mfLowBattery = new MessageField("Digital3", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // Named exactly as the Ignition case in the inherited default mapper, which gives this
            // field a default entry.
            mfLowBattery = new MessageField("Ignition", "", deviceNamespace,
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

            // The only field in this model that uses the CELCIUS unit.
            mfLowBattery = new MessageField("Temperature", "", deviceNamespace,
                typeof(double), Privitix.Unit.CELCIUS);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("HDOP", "", deviceNamespace,
                typeof(double), Privitix.Unit.NONE);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // CellID is kept as a unitless double.
            mfLowBattery = new MessageField("CellID", "", deviceNamespace,
                typeof(double), Privitix.Unit.NONE);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));


            // Final entry, and the only one in meters.
            mfLowBattery = new MessageField("OdometerAcc", "", deviceNamespace,
                typeof(double), Privitix.Unit.METER);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

        }

    }
}
