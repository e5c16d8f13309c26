/*
 * Defines the Jalterex GH4000 as a loadable, installable model on the GH base, inheriting password
 * support and the 0000 default password. Its 18 message fields are GH3000's 16 in the same order,
 * including OriginalSMS, followed by two button flags, PlusButtonPressed and MinusButtonPressed.
 * SOS, OriginalSMS and both button fields are flagged false; the rest are true.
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
    /// Device definition for the Jalterex GH4000.
    /// </summary>
    [Loadable(Description = "Jalterex GH4000", Installable = true)]
    [Serialize]
    public class GH4000DeviceDefinition : GHDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get
            {
                // Constant GUID unique among the five models, rebuilt from the same string on each
                // read.
                return new Guid("{C3E9EE99-0EC7-4EEA-AE13-2490325F2A6B}");
            }
        }

        /// <summary>
        /// Name of device
        /// </summary>
        [Serialize]
        public override string Name
        {
            get { return "Jalterex GH4000"; }
        }

        /// <summary>
        /// Description of module
        /// </summary>
        public override string Description
        {
            // Duplicates Name and the Loadable description; each copy is edited separately.
            get { return "Jalterex GH4000"; }
        }

        /// <summary>
        /// Appends in the order written to whatever listFields already holds and does not call the
        /// base method, so earlier entries stay first.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            MessageField msgField;

            // msgField is reassigned for each field, but each instance is added before the next is
            // built, so none is lost.
            msgField = new MessageField("SOS", "Alarm point", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, false));

            msgField = new MessageField("SatelliteCount", "Satellite count", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            // Signal quality, battery level and live time keep their ranges and units (0 to 31, 0
            // to 100, seconds) only in the descriptions; all three are plain doubles with
            // Unit.NONE.
            msgField = new MessageField("SignalQuality", "Signal quality, range 0-31", deviceNamespace, typeof(double), Unit.NONE);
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

            msgField = new MessageField("BatteryLevel", "Battery level 0 to 100", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

            msgField = new MessageField("UsbConnected", "USB connected", deviceNamespace, typeof(bool), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, true));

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

            // OriginalSMS is typed string, the only type in this list that is neither double nor
            // bool.
            msgField = new MessageField("OriginalSMS", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(msgField, false));

            // The two button fields are built inline rather than through msgField; both are bool
            // with Unit.NONE and flagged false, and they are the only fields that set GH4000 apart
            // from GH3000.
            listFields.Add(new DeviceFieldProperty(new MessageField("PlusButtonPressed", "", deviceNamespace, typeof(bool), Unit.NONE), false));
            listFields.Add(new DeviceFieldProperty(new MessageField("MinusButtonPressed", "", deviceNamespace, typeof(bool), Unit.NONE), false));
        }
    }
}
