using System;
using Privitix.Geo;

namespace WelmeRel.ZalmeNex {
    /// <summary>
    /// Binary position report that starts with '$' (48 bytes). Layout, all BCD except the status:
    /// [0] '$', [1..5] device ID (10 digits), [6..11] hh mm ss dd MM yy (UTC), [12..15] latitude
    /// ddmm.mmmm, [16] battery, [17..21] longitude dddmm.mmmm with the flags in the low nibble of
    /// [21] (0x08 east, 0x04 north, 0x02 valid fix), [22..24] speed in knots (3 digits) and course
    /// (3 digits), [25..28] status word, its alarm bits active low.
    /// </summary>
    public class ZalmeNexBinaryReportS : ZalmeNexBinaryReport {
        public ZalmeNexBinaryReportS(byte[] arrData)
            : base(arrData) {
        }

        protected override void Parse(byte[] arrData) {
            if (arrData == null || arrData.Length < 29)
                throw new FormatException("Binary report too short");

            try {
                SetDeviceID(ZalmeNexParser.ParseBCDString(arrData, 1, 5));

                DateTime dtUtc = ZalmeNexParser.ParseDateTime(arrData, 6);
                Position pos = ZalmeNexParser.ParsePosition(arrData, 12);
                bool bValid = (arrData[21] & 0x02) != 0;

                // "012345" is 12 knots at 345 degrees.
                string strSpeedCourse = ZalmeNexParser.ParseBCDString(arrData, 22, 3);
                double dSpeed = double.Parse(strSpeedCourse.Substring(0, 3), System.Globalization.NumberFormatInfo.InvariantInfo);
                double dCourse = double.Parse(strSpeedCourse.Substring(3, 3), System.Globalization.NumberFormatInfo.InvariantInfo);

                SetTrackPoint(new TrackPoint(pos, new Velocity(dSpeed, dCourse, SpeedUnits.Knots), dtUtc, bValid));

                uint iStatus = ZalmeNexParser.ParseUInt32(arrData, 25);
                AddStatus("SOS", (iStatus & 0x02) == 0);
                AddStatus("OverSpeed", (iStatus & 0x04) == 0);
                AddStatus("Ignition", (iStatus & 0x400) != 0);
                AddStatus("ExternalPowerAlarm", (iStatus & 0x80000) == 0);
            } catch (Exception ex) {
                throw new FormatException("Could not parse data", ex);
            }
        }
    }
}
