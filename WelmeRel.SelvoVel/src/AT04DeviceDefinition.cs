/*
 * Registers the AT-04 as a loadable, serializable SelvoVel device definition and declares the
 * status fields its reports fill in. The field names match the keys EvleTecReport writes into its
 * Status dictionary, so a mapped field picks up the parsed value of the same name. Odometer
 * support is switched on and pointed at the OdometerAcc field.
 */
using System;

namespace WelmeRel.SelvoVel
{
    using System.Collections.Generic;
    using Privitix.Geo;
    using Privitix.Message;
    using Privitix.Nmea;
    using Privitix.Reflection;
    using Privitix.Serialization;
    using WelmeRel.Online;
    using WelmeRel.Online.Command;
    using WelmeRel.Online.Directory;
    using Unit = Privitix.Unit;


    /// <summary>
    /// Represents an AT-04 device in Gate Tool.
    /// </summary>
    [Serialize]
    [Loadable(Description = "EvleTec AT-04", Installable = true)]
    public class AT04DeviceDefinition : SelvoVelDeviceDefinition
    {
        public AT04DeviceDefinition()
        {
        }

        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{AF0ACCD7-E66F-49D6-9EFE-276A35D8B497}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "EvleTec AT-04"; }
        }

        public override string Description
        {
            get { return "EvleTec AT-04"; }
        }
        
        /// <summary>
        /// Installs the message fields specific to this SelvoVel device.
        /// The fields of a device appear in a drop-down list for mapping in the 
        /// Unit Info window.
        /// </summary>
        /// <param name="deviceNamespace">Namespace of the new message fields.</param>
        /// <param name="listEntries">List of DeviceFieldProperty. Add new fields to him.</param>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listEntries)
        {
            // The whole list is built here without calling the base, so FirmwareVersion from
            // SelvoVelDeviceDefinition is not offered, and HDOP is added again with an empty
            // description.
            MessageField field = new MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("SatelliteCount", "", deviceNamespace, typeof(double), Unit.NONE);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Roaming", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("BatteryLow", "Battery low", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listEntries.Add(new DeviceFieldProperty(field, true));
            // Uncertainty is the only field added with false as the second DeviceFieldProperty
            // argument. EvleTecReport fills it only from a type-3 sentence whose field 1 is not an
            // integer.
            field = new MessageField("Uncertainty", "", deviceNamespace, typeof(double), Unit.METER);
            listEntries.Add(new DeviceFieldProperty(field, false));
            // OdometerAcc must keep this exact name, because OdometerAccSignals returns it as the
            // odometer source.
            field = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
            listEntries.Add(new DeviceFieldProperty(field, true));
        }

        [Serialize]
        public override bool SupportsOdometer
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Names the signal the odometer reads. EvleTecReport stores OdometerAcc as the raw
        /// sentence value divided by 3600 and multiplied by 1000, so 7200 becomes 2000.
        /// </summary>
        [Serialize]
        public override string[] OdometerAccSignals
        {
            get
            {
                return new string[] { "OdometerAcc" };
            }
        }
    }
}
