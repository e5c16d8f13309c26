using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.Xexun
{
    /// <summary>
    /// A Xexun report: the IMEI, a track point and status values. This class parses the line that
    /// TK102 / TK102-2 units send over TCP (see XexunTcpParser):
    /// "serial,admin number,GPRMC,hhmmss.sss,A,lat,N,lon,E,speed,course,ddmmyy,,,A*cs,F,message, imei:IMEI,
    /// satellites,altitude,F:battery V,charging,length,crc,MCC,MNC,LAC,CellID"; the part after the
    /// IMEI is sent by the TK102-2 only. Subclasses parse the other formats.
    /// </summary>
    public class XexunReport
    {
        private string m_strIMEI = null;
        private TrackPoint m_trackPoint = null;
        private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();
        private string m_strText = null;

        public XexunReport(Sentence sentence)
        {
            // A null sentence leaves the text null, and Parse then fails with a FormatException.
            m_strText = sentence != null ? sentence.ToString() : null;
            // Parse is virtual and runs inside this constructor. An override therefore runs before
            // the subclass constructor body and can rely only on field initializers.
            Parse(sentence);
        }

        /// <summary>
        /// The IMEI the report carries (a TK103 report may carry only its last digits), or null
        /// </summary>
        public string IMEI
        {
            get { return m_strIMEI; }
        }

        protected void SetIMEI(string strIMEI)
        {
            m_strIMEI = strIMEI;
        }

        public TrackPoint TrackPoint
        {
            get { return m_trackPoint; }
        }

        protected void SetTrackPoint(TrackPoint trackPoint)
        {
            m_trackPoint = trackPoint;
        }

        public Dictionary<string, object> Status
        {
            get { return m_dicStatus; }
        }

        protected void AddStatus(string strName, object oValue)
        {
            // A later value under the same name replaces the earlier one.
            m_dicStatus[strName] = oValue;
        }

        protected virtual void Parse(Sentence sentence)
        {
            try
            {
                string strLine = sentence.ToString().TrimEnd('\r', '\n');
                // If "GPRMC" or '*' is missing, IndexOf or Substring throws, and the catch below
                // turns that into a FormatException.
                int iRmc = strLine.IndexOf("GPRMC", StringComparison.Ordinal);
                int iStar = strLine.IndexOf('*', iRmc);

                // GPRMC,hhmmss.sss,A,lat,N,lon,E,speed,course,ddmmyy
                string[] arrRmc = strLine.Substring(iRmc, iStar - iRmc).Split(',');
                // Indexes after the split: 0 "GPRMC", 1 time, 2 status, 3 lat, 4 N/S, 5 lon, 6
                // E/W, 7 speed, 8 course, 9 date.
                DateTime dtUtc = Parser.ParseNmeaDateTime(arrRmc[9], arrRmc[1]);
                double dLat = Parser.ParseNmeaCoordinate(arrRmc[3], arrRmc[4]);
                double dLon = Parser.ParseNmeaCoordinate(arrRmc[5], arrRmc[6]);
                double dSpeed = Parser.ParseNmeaDouble(arrRmc[7]);
                double dCourse = Parser.ParseNmeaDouble(arrRmc[8]);
                // The fix is valid only with status "A" and both hemisphere letters present.
                bool bValid = arrRmc[2] == "A" && arrRmc[4].Length > 0 && arrRmc[6].Length > 0;

                // After the checksum: GPS signal (F/L), message, imei:..., then the TK102-2 fields
                string[] arrRest = strLine.Substring(iStar + 3).Split(',');
                double dAltitude = 0;
                // All later fields are addressed relative to the imei field. Without one, IMEI
                // stays null, no status is added and altitude is 0.
                for (int i = 0; i < arrRest.Length; i++)
                {
                    string strField = arrRest[i].Trim();
                    if (strField.StartsWith("imei:", StringComparison.Ordinal))
                    {
                        SetIMEI(strField.Substring(5));

                        if (i >= 1)
                        {
                            string strMessage = arrRest[i - 1].Trim();
                            // The signal letters F/L or an empty field mean the report carries no
                            // message.
                            if (strMessage.Length > 0 && strMessage != "F" && strMessage != "L")
                            {
                                AddStatus("MsgData", strMessage);
                                // Only an exact match, ignoring case, sets an alarm; any other
                                // text stays only in MsgData.
                                if (String.Compare("help me", strMessage, true, CultureInfo.InvariantCulture) == 0)
                                {
                                    AddStatus("SOS", true);
                                }
                                else if (String.Compare("low battery", strMessage, true, CultureInfo.InvariantCulture) == 0)
                                {
                                    AddStatus("LowBattery", true);
                                }
                            }
                        }

                        double dValue;
                        // Offsets from imei: +1 satellites, +2 altitude, +3 "F:battery V", +4
                        // charging, +7 MCC, +8 MNC, +9 LAC, +10 CellID; +5 and +6 are skipped.
                        if (_Field(arrRest, i + 1, out dValue))
                            AddStatus("SatelliteCount", dValue);
                        if (_Field(arrRest, i + 2, out dValue))
                            dAltitude = dValue;
                        if (arrRest.Length > i + 3 && arrRest[i + 3].StartsWith("F:", StringComparison.Ordinal))
                        {
                            // "F:4.15V" gives 4.15.
                            string strVolt = arrRest[i + 3].Substring(2).TrimEnd('V', 'v');
                            if (double.TryParse(strVolt, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dValue))
                                AddStatus("BatteryVoltage", dValue);
                        }
                        // Any non-empty value other than "1" gives false.
                        if (arrRest.Length > i + 4 && arrRest[i + 4].Length > 0)
                            AddStatus("Charging", arrRest[i + 4].Trim() == "1");
                        if (_Field(arrRest, i + 7, out dValue))
                            AddStatus("CountryCode", dValue);
                        if (_Field(arrRest, i + 8, out dValue))
                            AddStatus("GsmProviderCode", dValue);
                        // LAC and CellID are hex: "1A2B" gives 6699.
                        if (arrRest.Length > i + 9 && _Hex(arrRest[i + 9], out dValue))
                            AddStatus("LocationAreaCode", dValue);
                        if (arrRest.Length > i + 10 && _Hex(arrRest[i + 10], out dValue))
                            AddStatus("CellID", dValue);
                        break;
                    }
                }

                // Position takes longitude first. Speed is in knots, and altitude stays 0 when the
                // unit does not send it.
                SetTrackPoint(new TrackPoint(new Position(dLon, dLat, dAltitude), new Velocity(dSpeed, dCourse, SpeedUnits.Knots), dtUtc, bValid));
            }
            catch (Exception ex)
            {
                throw new FormatException(string.Format("Could not parse {0}", sentence), ex);
            }
        }

        private static bool _Field(string[] arrFields, int iIndex, out double dValue)
        {
            dValue = 0;
            // An index past the end gives false with the value 0.
            return iIndex < arrFields.Length &&
                double.TryParse(arrFields[iIndex].Trim(), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dValue);
        }

        private static bool _Hex(string strField, out double dValue)
        {
            int iValue;
            // On failure iValue is 0, so the value is 0 as well.
            bool bOk = int.TryParse(strField.Trim(), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iValue);
            dValue = iValue;
            return bOk;
        }

        public override string ToString()
        {
            // A null IMEI leaves an empty first part, since string.Format writes null as empty
            // text.
            return string.Format("{0} {1}", m_strIMEI, m_strText != null ? m_strText.Trim() : null);
        }
    }
}
