using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Privitix.Geo;

namespace WelmeRel.Xexun
{
    /// <summary>
    /// A position SMS of a Xexun unit, e.g. "lat: 22.564500 long: 113.242497 speed: 0.00 03/09/09 15:11
    /// bat:F signal:F imei:358948010446647" ("help me!" or "low battery!" first for alarms). The time is
    /// the unit's, day/month/year; without one the receive time is used.
    /// </summary>
    public class XexunSmsReport
    {
        private static readonly Regex s_regexLat = new Regex(@"lat:\s*(-?\d+(\.\d+)?)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex s_regexLon = new Regex(@"(long|lon|lng):\s*(-?\d+(\.\d+)?)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex s_regexSpeed = new Regex(@"speed:\s*(\d+(\.\d+)?)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex s_regexTime = new Regex(@"(\d{2}/\d{2}/\d{2})\s+(\d{2}:\d{2})", RegexOptions.Compiled);
        private static readonly Regex s_regexBattery = new Regex(@"bat:\s*([A-Za-z])", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private TrackPoint m_trackPoint = null;
        private System.Collections.Generic.Dictionary<string, object> m_dicStatus = new System.Collections.Generic.Dictionary<string, object>();

        public XexunSmsReport(string strMessage, DateTime dtReceivedUtc)
        {
            if (strMessage == null)
            {
                // A null message leaves TrackPoint null and Status empty.
                return;
            }

            // Matched anywhere, ignoring case, so both alarms can be set by one message.
            if (strMessage.IndexOf("help me", StringComparison.OrdinalIgnoreCase) != -1)
            {
                m_dicStatus["SOS"] = true;
            }
            if (strMessage.IndexOf("low battery", StringComparison.OrdinalIgnoreCase) != -1)
            {
                m_dicStatus["LowBattery"] = true;
            }
            Match matchBattery = s_regexBattery.Match(strMessage);
            // "bat:L" also sets LowBattery, while "bat:F" adds nothing.
            if (matchBattery.Success && matchBattery.Groups[1].Value.ToUpperInvariant() == "L")
            {
                m_dicStatus["LowBattery"] = true;
            }

            Match matchLat = s_regexLat.Match(strMessage);
            Match matchLon = s_regexLon.Match(strMessage);
            // Without both coordinates TrackPoint stays null, but the alarm status is kept.
            if (matchLat.Success && matchLon.Success)
            {
                double dLat = double.Parse(matchLat.Groups[1].Value, NumberFormatInfo.InvariantInfo);
                // Group 2, because group 1 holds the key word (long, lon or lng).
                double dLon = double.Parse(matchLon.Groups[2].Value, NumberFormatInfo.InvariantInfo);

                // Speed is 0 when absent and is taken as km/h; course is always 0.
                double dSpeed = 0;
                Match matchSpeed = s_regexSpeed.Match(strMessage);
                if (matchSpeed.Success)
                {
                    dSpeed = double.Parse(matchSpeed.Groups[1].Value, NumberFormatInfo.InvariantInfo);
                }

                DateTime dtUtc = dtReceivedUtc;
                Match matchTime = s_regexTime.Match(strMessage);
                DateTime dtParsed;
                // The day comes first and there are no seconds. The time is taken as UTC as it
                // stands, and an impossible date such as 31/02 falls back to the receive time.
                if (matchTime.Success && DateTime.TryParseExact(matchTime.Groups[1].Value + " " + matchTime.Groups[2].Value, "dd/MM/yy HH:mm",
                    CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dtParsed))
                {
                    dtUtc = DateTime.SpecifyKind(dtParsed, DateTimeKind.Utc);
                }

                // A position of exactly 0,0 is marked invalid.
                m_trackPoint = new TrackPoint(new Position(dLon, dLat), new Velocity(dSpeed, 0, SpeedUnits.Kph), dtUtc, !(dLat == 0 && dLon == 0));
            }
        }

        /// <summary>
        /// The position, or null when the message has none
        /// </summary>
        public TrackPoint TrackPoint
        {
            get { return m_trackPoint; }
        }

        public System.Collections.Generic.Dictionary<string, object> Status
        {
            get { return m_dicStatus; }
        }
    }
}
