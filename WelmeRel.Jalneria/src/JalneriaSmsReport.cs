/*
 * Parses Jalneria SMS text reports into a track point and a small status dictionary. IsSmsReport
 * screens the text by keyword. The constructor then runs m_Parse, which picks either the map-link
 * layout or the key=value layout and fills m_tp and m_dicStatus once. The static helpers turn
 * degree-minute-second coordinates and the two date layouts into values. Any parse failure comes
 * out of the constructor as a FormatException.
 */
using System;
using System.Collections.Generic;
using Privitix.Geo;
using System.Globalization;

namespace WelmeRel.Jalneria
{
    public class JalneriaSmsReport
    {
        /// <summary>
        /// Expects three space-separated parts, with the hemisphere letter attached to the seconds.
        /// For example, "22 42 46.5N" gives 22 + 42/60 + 46.5/3600 = 22.7129167, and a W or S
        /// suffix negates the result. Fewer than three parts throws.
        /// </summary>
        public static double ParseSmsCoordinate(string strField)
        {
            string[] arrData = strField.Split(' ');
            double d1 = double.Parse(arrData[0]);
            double d2 = double.Parse(arrData[1]);
            string strS3 = arrData[2].Substring(0, arrData[2].Length - 1);
            double d3 = double.Parse(strS3, NumberFormatInfo.InvariantInfo);
            string strFlg = arrData[2].Substring(strS3.Length);
            d1 = d1 + d2 / 60.0 + d3 / (60 * 60);
            if (strFlg == "W" || strFlg == "S")
                d1 = -d1;
            return d1;
        }
        /// <summary>
        /// The date is year-month-day split on '-', and the time is hours:minutes with optional
        /// seconds that default to 0. For example, "2007-04-11" and "12:32" give 2007-04-11
        /// 12:32:00 UTC.
        /// </summary>
        public static DateTime ParseSmsDateTime(string strDate, string strTime)
        {
            string[] arrDate = strDate.Split('-');
            string[] arrTime = strTime.Split(':');
            return new DateTime(int.Parse(arrDate[0]), int.Parse(arrDate[1]), int.Parse(arrDate[2]),
                int.Parse(arrTime[0]), int.Parse(arrTime[1]), arrTime.Length > 2 ? int.Parse(arrTime[2]) : 0, DateTimeKind.Utc);
        }
        /// <summary>
        /// Reads a 12-character value with the date in the first six digits, the hour at offset 7
        /// and the minutes at offset 10. It builds two candidates and returns the one nearer to
        /// now. For "070411 12:32", dtMMDD is 2007-04-11 12:32 and dtDDMM is 2011-07-04 12:32.
        /// </summary>
        public static DateTime ParseSmsDateTime2(string strDateTime)
        {
            //DEMO had two formats for datetime, dd-mm-yy hh:mm and mm-dd-yyTTHH:MM
            DateTime dtDDMM = DateTime.MinValue;
            DateTime dtMMDD = DateTime.MinValue;
            
            // A candidate whose parse or construction fails stays at MinValue, which is far from
            // now, so the other candidate wins. If both fail, MinValue is returned.
            try
            {
                dtMMDD = new DateTime(int.Parse(strDateTime.Substring(0, 2)) + 2000, //Year
                int.Parse(strDateTime.Substring(2, 2)), //month
                int.Parse(strDateTime.Substring(4, 2)), //day
                //                "06-11-07TT03:18:37"
                // 0123456789012345678
                int.Parse(strDateTime.Substring(7, 2)), //hour
                int.Parse(strDateTime.Substring(10, 2)), //min
                0,
                DateTimeKind.Utc);
            }
            catch (Exception exc)
            { }
            try
            {
                dtDDMM = new DateTime(int.Parse(strDateTime.Substring(4, 2)) + 2000, //Year
                int.Parse(strDateTime.Substring(0, 2)), //month
                int.Parse(strDateTime.Substring(2, 2)), //day
                //                "07-11-06TT03:18:37"
    
                
                // 0123456789012345678
                int.Parse(strDateTime.Substring(7, 2)), //hour
                int.Parse(strDateTime.Substring(10, 2)), //min
                0,
                DateTimeKind.Utc);
            }
            catch (Exception exc)
            { }


            // Each distance is the absolute number of hours from the current UTC time; on a tie,
            // dtDDMM is returned.
            double d1 = (DateTime.UtcNow - dtMMDD).TotalHours;
            double d2 = (DateTime.UtcNow - dtDDMM).TotalHours;
            if (d1 < 0)
                d1 = -d1;
            if (d2 < 0)
                d2 = -d2;

            return (d1 < d2 ? dtMMDD : dtDDMM);
        }

        /// <summary>
        /// Set only at the end of m_Parse, and any failure there is rethrown, so a report whose
        /// constructor completed always has a track point.
        /// </summary>
        TrackPoint m_tp = null;
        Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

        public JalneriaSmsReport(string strSMS)
        {
            m_Parse(strSMS);
        }
        /// <summary>
        /// A case-insensitive keyword check used before construction. Null text is never a report,
        /// and a match here does not guarantee that m_Parse succeeds.
        /// </summary>
        public static bool IsSmsReport(string strSMS)
        {
            return  (
                strSMS != null &&
                   (strSMS.IndexOf("Latitude", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                    strSMS.IndexOf("SOS", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                    strSMS.IndexOf("Device Low Voltage", StringComparison.InvariantCultureIgnoreCase) != -1
                || strSMS.IndexOf("maps.google", StringComparison.InvariantCultureIgnoreCase) != -1)); 
        }

        public TrackPoint TrackPoint
        {
            get { return m_tp; }
        }
        public Dictionary<string, object> Status
        {
            get { return m_dicStatus; }
        }

        private void m_Parse(string strSMS)
        {
            try
            {
                //Latitude:22.712908,Longitude:72.814012,
                strSMS = strSMS.Replace("Longitude", ",Longitude");
                strSMS = strSMS.Replace("Latitude", ",Latitude");

                // The commas inserted above make each Latitude and Longitude label start its own
                // field here, even when the device sent no separator before it.
                string[] arrFields = strSMS.Split(',');
                double dLong = 0;
                double dLat = 0;
                double dSpeed = 0;
                string strDate = null;
                string strTime = null;
                bool bValid = true;
                DateTime dt = DateTime.MinValue;
                double dBatteryLevel = 0.0;

                //We only support these...
                m_dicStatus["SOS"] = false;
                // SOS and LowBattery are always present in Status and default to false.
                // BatteryLevel is added only when the map-link layout carries a percentage.
                m_dicStatus["LowBattery"] = false;

                if (strSMS.IndexOf("maps.google", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    //http://earth.google.com/url?p=2&q=23.019835%2C72.575105&t=m&d=20070411%7C12%3A32%3A57&s=750+Kmh
                    string[] arrUrl = strSMS.Split(new char[] {'?', '&'});
                    // Query parameters are split on '?' and '&'. Only q is used, read as latitude
                    // then longitude separated by a comma.
                    foreach (string str in arrUrl)
                    {
                        string[] arrVars = str.Split('=');
                        string strVar = arrVars[0];
                        string strVal = arrVars.Length >= 2 ? arrVars[1] : null;
                        if (strVar == "q" && strVal != null)
                        {
                            string[] arrLatLong = strVal.Split(',');
                            dLat = double.Parse(arrLatLong[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo);
                            dLong = double.Parse(arrLatLong[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo);
                            
                        }
                    }

                    //20:07:08,Speed:8.515Km/h
                    dt = DateTime.UtcNow;
                    bValid = true;
                    // In this layout the time defaults to receipt time. It is replaced only by a
                    // 12-character field with ':' at index 9, which is passed to
                    // ParseSmsDateTime2.
                    arrUrl = strSMS.Split(',');
                    foreach (string str in arrUrl)
                    {
                        // A bare A or V field sets validity; without one, the default of true
                        // stands.
                        if (str == "A" || str == "V")
                            bValid = (str == "A");
                        if (str.Length == 12 && str.IndexOf(':') == 9)
                            dt = JalneriaSmsReport.ParseSmsDateTime2(str);
                        if (str.EndsWith("Km/h"))
                        {
                            // Speed is the number before the first 'K', so "8.515Km/h" gives
                            // 8.515; a failed parse leaves it at 0.
                            double.TryParse(str.Split('K')[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dSpeed);
                        }
                        else if (str.EndsWith("%"))
                        {
                            if (double.TryParse(str.Split('%')[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dBatteryLevel))
                                m_dicStatus["BatteryLevel"] = dBatteryLevel;
                        }
                        else if (str.IndexOf("SOS", StringComparison.InvariantCultureIgnoreCase) != -1)
                        {
                            m_dicStatus["SOS"] = true;
                        }
                    }
                }
                else
                {
                    // In the key=value layout, fields with '=' are matched by a case-insensitive
                    // key.
                    foreach (string str in arrFields)
                    {
                        string[] arrField = str.Split('=');
                        string strF1 = arrField[0].Trim();
                        string strF2 = arrField.Length > 1 ? arrField[1].Trim() : null;
                        // Fields without '=' are classified by shape. "last:" marks the fix not
                        // valid, a '-' at index 4 is a date, and a ':' at index 2 is a time. SOS
                        // or low-voltage text sets its flag and stamps the receipt time.
                        if (strF2 == null)
                        {
                            if (string.Compare("last:", strF1, true, CultureInfo.InvariantCulture) == 0)
                            {
                                //Ignore this
                                bValid = false;
                            }
                            else if (strF1.IndexOf("-") == 4)
                            {
                                //Date
                                strDate = strF1;
                            }
                            else if (strF1.IndexOf(":") == 2)
                            {
                                //Time
                                strTime = strF1;
                            }
                            else if (strF1.IndexOf("SOS", StringComparison.InvariantCultureIgnoreCase) != -1)
                            {
                                dt = DateTime.UtcNow;
                                m_dicStatus["SOS"] = true;
                            }
                            else if (strF1.IndexOf("Device Low Voltage", StringComparison.InvariantCultureIgnoreCase) != -1)
                            {
                                dt = DateTime.UtcNow;
                                m_dicStatus["LowBattery"] = true;
                            }
                        }
                        else if (string.Compare("latitude", strF1, true, CultureInfo.InvariantCulture) == 0)
                        {
                            dLat = ParseSmsCoordinate(strF2);
                        }
                        else if (string.Compare("longitude", strF1, true, CultureInfo.InvariantCulture) == 0)
                        {
                            dLong = ParseSmsCoordinate(strF2);
                        }
                        else if (string.Compare("speed", strF1, true, CultureInfo.InvariantCulture) == 0)
                        {
                            // Only the text before the first 'K' is parsed, so "12Kph" and "12Kmh"
                            // both give 12; with no 'K', the speed stays 0.
                            int iInd = strF2.IndexOfAny(new char[] { 'K' }); //Kph or kmh
                            if (iInd != -1)
                            {
                                dSpeed = double.Parse(strF2.Substring(0, iInd), NumberFormatInfo.InvariantInfo);
                            }
                        }

                    }
                }
                // A date and time pair found in the text overrides any receipt-time stamp. Without
                // both, the key=value layout keeps MinValue unless an SOS or low-voltage field was
                // seen.
                if (strDate != null && strTime != null)
                {
                    dt = JalneriaSmsReport.ParseSmsDateTime(strDate, strTime);
                }
                // Position takes longitude first. Speed is in km/h and the heading is always 0.
                m_tp = new TrackPoint(new Position(dLong, dLat),
                        new Velocity(dSpeed, 0.0, SpeedUnits.Kph),
                        dt, bValid);
            }
            catch (Exception exc)
            {
                // Every failure, such as a missing coordinate part or a bad number, becomes one
                // FormatException that carries the rewritten text.
                throw new FormatException(string.Format("Could not parse {0}", strSMS), exc);
            }
        }
    }
}
