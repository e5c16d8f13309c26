/*
 * Defines the Jalterex GH1202 as a loadable, installable model on the GH base: a constant GUID,
 * matching name and description, and 15 message fields added in the caller's namespace, with SOS
 * the only one flagged false. It overrides DefaultDevicePassword with an empty string, so it keeps
 * the inherited password support but not the base's default of 0000.
 */
using System;
using System.Xml.Serialization;
using WelmeRel.Online.Directory;
using Privitix;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using WelmeRel.Online;

namespace WelmeRel.Jalterex
{
    /// <summary>
    /// Device definition for the Jalterex GH1202.
    /// </summary>
    [Loadable(Description = "Jalterex GH1202", Installable = true)]
    [Serialize]
    public class GH1202DeviceDefinition : GHDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get
            {
                // A distinct constant GUID, rebuilt from the same string on each read.
                return new Guid("{415505FF-937C-45ec-8310-7FB5A7E5E50E}");
            }
        }

        /// <summary>
        /// Name of device
        /// </summary>
        [Serialize]
        public override string Name
        {
            get { return "Jalterex GH1202"; }
        }

        /// <summary>
        /// Description of module
        /// </summary>
        public override string Description
        {
            // Same text as Name and the Loadable description; the copies are independent and
            // edited separately.
            get { return "Jalterex GH1202"; }
        }

        /// <summary>
        /// Appends to the supplied list without clearing it or calling the base method. The order
        /// differs from GH3000, GH4000 and MH2000: here CellID, LAC, MCC, MNC and OperatorCode come
        /// before SignalQuality, and there is no OriginalSMS field.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            MessageField msgField;

            // SOS and UsbConnected are bool with Unit.NONE, while Movement, the last field, uses
            // Unit.BOOLEAN.
            msgField = new MessageField("SOS", "Alarm point", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, false));

            msgField = new MessageField("SatelliteCount", "Satellite count", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("CellID", "Cell ID", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("LAC", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("OperatorCode", "Operator code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            // SignalQuality (0 to 31) and BatteryLevel (0 to 100) are plain doubles; the ranges
            // appear only in the descriptions and nothing here checks them.
            msgField = new MessageField("SignalQuality", "Signal quality, range 0-31", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("BatteryLevel", "Battery level 0 to 100", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("UsbConnected", "USB connected", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            // The seconds unit for LiveTime is stated only in the description; the field itself
            // carries Unit.NONE.
            msgField = new MessageField("LiveTime", "Device work time after last reboot (seconds).", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("VDOP", "VDOP", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("PDOP", "PDOP", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("Movement", "Movement", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(msgField, true));
        }

        /// <summary>
        /// Overrides GHDeviceDefinition's 0000 default while SupportsDevicePassword is still
        /// inherited as true; it is the only one of the four GH-based classes here that overrides
        /// this.
        /// </summary>
        [Serialize]
        public override string DefaultDevicePassword
        {
            get { return ""; }
        }
    }
}
