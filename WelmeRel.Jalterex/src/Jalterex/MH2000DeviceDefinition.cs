/*
 * Defines the Jalterex MH2000 as a loadable, installable model on the GH base, keeping the base's
 * password support and 0000 default. Its 15 message fields match GH3000's list in name, type,
 * unit, flag and order, minus the final OriginalSMS; SOS is the only field flagged false.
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
    /// Device definition for the Jalterex MH2000.
    /// </summary>
    [Loadable(Description = "Jalterex MH2000", Installable = true)]
    [Serialize]
    public class MH2000DeviceDefinition : GHDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get
            {
                // Constant GUID, distinct from the other four models, rebuilt from the same string
                // on each read.
                return new Guid("{0C90CD01-945C-480F-BAD5-3846324D8C20}");
            }
        }

        /// <summary>
        /// Name of device
        /// </summary>
        [Serialize]
        public override string Name
        {
            get { return "Jalterex MH2000"; }
        }

        /// <summary>
        /// Description of module
        /// </summary>
        public override string Description
        {
            // Same text as Name and the Loadable description, maintained as separate copies.
            get { return "Jalterex MH2000"; }
        }

        /// <summary>
        /// Adds to the given list without clearing it or calling the base method; the caller's
        /// namespace is attached to every field.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            MessageField msgField;

            // SOS is bool with Unit.NONE and flagged false, while Movement at the end is bool with
            // Unit.BOOLEAN and flagged true.
            msgField = new MessageField("SOS", "Alarm point", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, false));

            msgField = new MessageField("SatelliteCount", "Satellite count", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            // SignalQuality sits ahead of the cell fields here, as in GH3000 and GH4000 but not
            // GH1202.
            msgField = new MessageField("SignalQuality", "Signal quality, range 0-31", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            // The five cell and operator fields that follow are all declared as doubles with
            // Unit.NONE.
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

            msgField = new MessageField("BatteryLevel", "Battery level 0 to 100", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("UsbConnected", "USB connected", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            // LiveTime's seconds and BatteryLevel's 0 to 100 range are stated only in the
            // descriptions, and nothing here checks them.
            msgField = new MessageField("LiveTime", "Device work time after last reboot (seconds).", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            // HDOP, VDOP and PDOP are doubles with Unit.NONE; FMB920 declares only PDOP and HDOP,
            // in the other order.
            msgField = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("VDOP", "VDOP", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("PDOP", "PDOP", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("Movement", "Movement", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(msgField, true));
        }
    }
}
