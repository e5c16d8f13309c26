using System;
using System.Collections.Generic;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Geo;
using Privitix.Reflection;
using Privitix.Serialization;
using System.Net.Sockets;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// A definition for the QG-201 with its own serialized GUID.
    /// </summary>
    [Serialize, Loadable(Description = "Sanav QG-201", Installable = true)]
    public class QG201DeviceDefinition : SanavDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid { get { return new Guid("{EBDC2DC2-03B2-4D14-8088-503AE103B1BE}"); } }

        /// <summary>
        /// Name used for installation
        /// </summary>
        [Serialize]
        public override string Name { get { return "Sanav QG-201"; } }

        /// <summary>
        /// Description displayed in Add New User wizard.
        /// </summary>
        public override string Description { get { return "Sanav QG-201"; } }

        /// <summary>
        /// Adds HDOP from the sixth comma field (index 5) when the report has at least six fields.
        /// The value is parsed with the invariant culture, so "1.2" reads as 1.2 in any server
        /// locale.
        /// </summary>
        public override void AddSignals(SanavReport report)
        {
            var signals = report.Status;
            var fields = report.Fields;

            double hdop = 0;
            // When there are too few fields or the text will not parse, no HDOP signal is written,
            // rather than a zero.
            if (fields.Length >= 6 && double.TryParse(fields[5], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out hdop))
            {
                signals["HDOP"] = hdop;
            }
        }

        /// <summary>
        /// This model has no SOS or low-battery flags and no mapper override, so none of its fields
        /// map to default fields.
        /// </summary>
        protected override IEnumerable<DeviceFieldProperty> InstallMessageFields(MessageNamespace deviceNamespace)
        {
            var fields = new List<DeviceFieldProperty>();

            MessageField mfEvent = new MessageField("Event", "", deviceNamespace, typeof(string), Privitix.Unit.NONE);
            fields.Add(new DeviceFieldProperty(mfEvent, true));

            MessageField mfGFIN = new MessageField("GFIN", "Geo fence IN", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            fields.Add(new DeviceFieldProperty(mfGFIN, false));

            MessageField mfGFOUT = new MessageField("GFOUT", "Geo fence OUT", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            fields.Add(new DeviceFieldProperty(mfGFOUT, false));

            MessageField mfBatteryVoltage = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Privitix.Unit.VOLT);
            fields.Add(new DeviceFieldProperty(mfBatteryVoltage, true));

            // The key must stay "HDOP" to match the signal set in AddSignals.
            MessageField mfHDOP = new MessageField("HDOP", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            fields.Add(new DeviceFieldProperty(mfHDOP, true));

            return fields;
        }

        /// <summary>
        /// Override TrackingInterval() to tell WelmeRel that ReportingRate command will be sent as entered in Add/Edit user
        /// </summary>
        public override int TrackingInterval(int iIntervalInSeconds)
        {
            return iIntervalInSeconds;
        }
        /// <summary>
        /// Skip uploading MSidList to WelmeRel since it is not supported by the Sanav device
        /// </summary>
        public override bool SupportsConfigPhoneNumberList { get { return false; } }

        /// <summary>
        /// DistanceInterval is not supported by Sanav devices, only Fixed Time.
        /// some Sanav models support dynamic interval.
        /// </summary>
        public override bool SupportsDistanceInterval { get { return false; } }

    }
}
