using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// Base of the parsed LanmeRa messages: the report classes read their fields in ParseSentence
    /// (called from the constructor) into a track point and a status table.
    /// Two layouts are read. GL (a protocol version in field 1): the position block starts at the
    /// GPS accuracy field, which the report passes. GT (the IMEI in field 1): number, zone ID, zone
    /// alert, then the position block from field 5 on.
    /// GL block: accuracy, speed in km/h, heading, altitude, longitude, latitude, time
    /// yyyyMMddHHmmss, MCC, MNC, LAC (hex), cell ID (hex). GT block: fix (1 = valid), then the
    /// same with the accuracy between altitude and longitude.
    /// </summary>
    public abstract class LanmeRaBase : NmeaBase
    {
        /// <summary>
        /// Index of the GPS fix field of the GT layout.
        /// </summary>
        private const int GT_FIX_INDEX = 5;

        private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();
        private TrackPoint m_tp = null;

        protected LanmeRaBase(LanmeRaSentence sSen) : base(sSen)
        {
        }

        /// <summary>
        /// Acknowledgements of commands ("+ACK:GTxxx").
        /// </summary>
        public static bool IsAck(LanmeRaSentence sSen)
        {
            return sSen != null && sSen.GetCommand() != null && sSen.GetCommand().StartsWith("+ACK:", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The report's position, null when it carries none.
        /// </summary>
        public TrackPoint TrackPoint
        {
            get { return m_tp; }
        }

        public Dictionary<string, object> Status
        {
            get { return m_dicStatus; }
        }

        protected void SetTrackPoint(TrackPoint tp)
        {
            m_tp = tp;
        }

        /// <summary>
        /// A later value for the same name replaces the earlier one.
        /// </summary>
        protected void AddStatus(string strName, object oValue)
        {
            m_dicStatus[strName] = oValue;
        }

        protected override Sentence BuildSentence()
        {
            throw new NotSupportedException("LanmeRa reports are not built.");
        }

        /// <summary>
        /// GL layout, iIndex being the GPS accuracy field. An accuracy of 0 is no fix (the last
        /// known position).
        /// </summary>
        protected void ParseGLTrackPoint(Sentence sentence, int iIndex)
        {
            int iAccuracy = 0;
            int.TryParse(sentence.GetField(iIndex), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out iAccuracy);
            m_ParseTrackPoint(sentence, iIndex + 1, iAccuracy > 0);
        }

        /// <summary>
        /// GT layout.
        /// </summary>
        protected void ParseGTTrackPoint(Sentence sentence)
        {
            ParseGTTrackPoint(sentence, 0);
        }

        /// <summary>
        /// GT layout whose position block is moved by iShift fields (reports with fewer fields
        /// between the IMEI and the fix).
        /// </summary>
        protected void ParseGTTrackPoint(Sentence sentence, int iShift)
        {
            int iFix = GT_FIX_INDEX + iShift;
            // The GT block has the altitude before the accuracy: fix, speed, heading, altitude,
            // accuracy, longitude, ...
            bool bFix = sentence.GetField(iFix) == "1";
            m_ParseTrackPoint(sentence, iFix + 1, bFix, 1);
        }

        /// <summary>
        /// Only a time, at position 0,0 and invalid.
        /// </summary>
        protected void ParseTimeStamp(Sentence sentence, int iIndex)
        {
            string strTime = sentence.GetField(iIndex);
            if (strTime != null && strTime.Length >= 14)
            {
                SetTrackPoint(new TrackPoint(new Position(0, 0), null, LanmeRaParser.ParseLanmeRaDateTime(strTime), false));
            }
        }

        /// <summary>
        /// The report ID of a combined "ID and type" field: all digits but the last (hex), null
        /// when the field is missing or not a number.
        /// </summary>
        protected int? ParseReportID(Sentence sentence, int iIndex)
        {
            string strField = sentence.GetField(iIndex);
            int iValue;
            if (strField != null && strField.Length >= 2
                && int.TryParse(strField.Substring(0, strField.Length - 1), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iValue))
            {
                return iValue;
            }
            return null;
        }

        /// <summary>
        /// The report type of a combined "ID and type" field: its last digit (hex).
        /// </summary>
        protected int? ParseReportType(Sentence sentence, int iIndex)
        {
            string strField = sentence.GetField(iIndex);
            int iValue;
            if (strField != null && strField.Length >= 2
                && int.TryParse(strField.Substring(strField.Length - 1), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iValue))
            {
                return iValue;
            }
            return null;
        }

        private void m_ParseTrackPoint(Sentence sentence, int iSpeed, bool bValid)
        {
            m_ParseTrackPoint(sentence, iSpeed, bValid, 0);
        }

        /// <summary>
        /// Reads speed, heading, altitude, (iSkip fields), longitude, latitude, time and the cell
        /// from iSpeed on. No track point is set without a time.
        /// </summary>
        private void m_ParseTrackPoint(Sentence sentence, int iSpeed, bool bValid, int iSkip)
        {
            double dSpeed = m_Double(sentence, iSpeed);
            double dHeading = m_Double(sentence, iSpeed + 1);
            double dAltitude = m_Double(sentence, iSpeed + 2);
            int iLon = iSpeed + 3 + iSkip;
            string strLon = sentence.GetField(iLon);
            string strLat = sentence.GetField(iLon + 1);
            string strTime = sentence.GetField(iLon + 2);

            m_AddCell(sentence, iLon + 3);

            if (strTime == null || strTime.Length < 14)
                return;

            // Without a position ever fixed the device leaves longitude and latitude empty.
            if (string.IsNullOrEmpty(strLon) || string.IsNullOrEmpty(strLat))
            {
                strLon = "0";
                strLat = "0";
                bValid = false;
            }
            double dLon = double.Parse(strLon, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
            double dLat = double.Parse(strLat, NumberStyles.Float, NumberFormatInfo.InvariantInfo);

            SetTrackPoint(new TrackPoint(new Position(dLon, dLat, dAltitude),
                new Velocity(dSpeed, dHeading, SpeedUnits.Kph),
                LanmeRaParser.ParseLanmeRaDateTime(strTime), bValid));
        }

        /// <summary>
        /// MCC and MNC are decimal, LAC and cell ID hex; empty fields are left out.
        /// </summary>
        private void m_AddCell(Sentence sentence, int iMcc)
        {
            int iValue;
            if (int.TryParse(sentence.GetField(iMcc), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out iValue))
                AddStatus("MCC", (double)iValue);
            if (int.TryParse(sentence.GetField(iMcc + 1), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out iValue))
                AddStatus("MNC", (double)iValue);
            if (int.TryParse(sentence.GetField(iMcc + 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iValue))
                AddStatus("LAC", (double)iValue);
            if (int.TryParse(sentence.GetField(iMcc + 3), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iValue))
                AddStatus("CellID", (double)iValue);
        }

        private static double m_Double(Sentence sentence, int iIndex)
        {
            double dValue = 0;
            double.TryParse(sentence.GetField(iIndex), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dValue);
            return dValue;
        }
    }
}
