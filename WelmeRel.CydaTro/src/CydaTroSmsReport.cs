using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Geo;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// Position report of a unit by SMS in MSG form, the text the binary MSG report carries:
    /// <c>MSG,IMEI,time,longitude,latitude,speed,heading,altitude[,...],GPS time</c> with times as
    /// yyyyMMddHHmmss. The fix is valid when the two times are at most 30 s apart.
    /// </summary>
    public class CydaTroSmsReport
    {
        private const string TAG = "MSG";

        private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();
        private TrackPoint m_tp = null;
        private string m_strIMEI = null;

        public static bool IsSmsReport(string strMessage)
        {
            if (strMessage == null)
                return false;
            // A leading '$' and surrounding whitespace are dropped. At least 8 fields (tag through
            // altitude) are needed, and the tag match is case-sensitive.
            string[] arrParts = strMessage.Trim().TrimStart('$').Split(',');
            return arrParts.Length >= 8 && arrParts[0] == TAG;
        }

        public CydaTroSmsReport(string strMessage)
        {
            if (!IsSmsReport(strMessage))
            {
                throw new FormatException("Not an SMS report: " + strMessage);
            }
            // The message is split the same way as in IsSmsReport, so the field indexes here match
            // the check just made.
            string[] arrParts = strMessage.Trim().TrimStart('$').Split(',');
            m_strIMEI = arrParts[1];
            try
            {
                DateTime dtTime = CydaTroParser.ParseCydaTroDateTime(arrParts[2]);
                DateTime dtGpsTime = DateTime.MinValue;
                // GPS time always comes from the last field. If that field is shorter than 14
                // characters, it stays MinValue and the fix is marked invalid.
                string strGpsTime = arrParts[arrParts.Length - 1];
                if (strGpsTime.Length >= 14)
                {
                    dtGpsTime = CydaTroParser.ParseCydaTroDateTime(strGpsTime);
                }
                double dLon, dLat, dSpeed, dHeading, dAlt;
                // A field that fails to parse is left as 0 and does not throw.
                double.TryParse(arrParts[3], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dLon);
                double.TryParse(arrParts[4], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dLat);
                double.TryParse(arrParts[5], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dSpeed);
                double.TryParse(arrParts[6], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dHeading);
                double.TryParse(arrParts[7], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dAlt);
                // The sign is ignored. Times 30 s apart in either direction give a valid fix; 31 s
                // apart do not.
                bool bValid = dtGpsTime != DateTime.MinValue && Math.Abs((dtGpsTime - dtTime).TotalSeconds) <= 30;
                m_tp = new TrackPoint(new Position(dLon, dLat, dAlt), new Velocity(dSpeed, dHeading, SpeedUnits.Kph), dtTime, bValid);
            }
            catch (Exception ex)
            {
                // Every parse failure, including a bad timestamp, reaches callers as one
                // FormatException that keeps the cause as inner exception.
                throw new FormatException("Could not parse SMS report: " + strMessage, ex);
            }
        }

        public string IMEI
        {
            get { return m_strIMEI; }
        }

        public TrackPoint TrackPoint
        {
            get { return m_tp; }
        }

        public Dictionary<string, object> Status
        {
            get { return m_dicStatus; }
        }
    }
}
