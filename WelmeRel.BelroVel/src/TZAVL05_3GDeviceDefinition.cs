/*
 * Describes the TZ-AVL05 3G model, whose field names (OUT1 to OUT3, IN1 to IN3, ADA, ADB) differ
 * from those of the other TZ-AVL models. InstallMessageFields appends ten fields flagged true and
 * then calls the base implementation, so whatever that adds lands after them in the same list.
 * None of the ten names matches LowBattery, SOS or Ignition, so the inherited default mapper gives
 * none of them an entry.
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
    /// Unlike the other models, the Name and Description here contain a space: TZ-AVL05 3G.
    /// </summary>
    [Loadable(Installable = true, Description = "TZ-AVL05 3G")]
    [Serialize]
    public class TZAVL05_3GDeviceDefinition : BelroVelDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            // Parsed from the same literal on every read, so each call returns an equal Guid.
            get { return new Guid("{4403182A-9026-4A5A-97D8-F23A3F33FEBE}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "TZ-AVL05 3G"; }
        }


        public override string Description
        {
            get { return "TZ-AVL05 3G"; }
        }


        protected override void InstallMessageFields(MessageNamespace deviceNamespace,
            List<DeviceFieldProperty> retListEntries)
        {
            // The local keeps its first-field name while it is reassigned to each of the ten
            // fields.
            MessageField mfLowBattery = new MessageField("OUT1", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("OUT2", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("OUT3", "", deviceNamespace,
              typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("IN1", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("IN2", "", deviceNamespace,
               typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("IN3", "", deviceNamespace,
              typeof(bool), Privitix.Unit.BOOLEAN);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            

            mfLowBattery = new MessageField("BatteryVoltage", "", deviceNamespace,
              typeof(double), Privitix.Unit.VOLT);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("ExternalBatteryVoltage", "", deviceNamespace,
                typeof(double), Privitix.Unit.VOLT);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            // ADA is in volts, while ADB below is declared with no unit.
            mfLowBattery = new MessageField("ADA", "", deviceNamespace,
                typeof(double), Privitix.Unit.VOLT);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            mfLowBattery = new MessageField("ADB", "", deviceNamespace,
                typeof(double), Privitix.Unit.NONE);

            retListEntries.Add(new DeviceFieldProperty(mfLowBattery, true));

            

            // Runs last, so the base's entries follow the ten added above; none of the other
            // models shown makes this call.
            base.InstallMessageFields(deviceNamespace, retListEntries);

        }

    }
}
