using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.Xexun
{
    /// <summary>
    /// A TK103 message "(IDCMD...)": a 12-digit device ID (the last digits of the IMEI), a 4-character
    /// command (BP00 handshake, BP05 login with the IMEI, BR00 position, BO01 alarm with its type
    /// digit, ...) and, for positions, the data block yyMMdd, A/V, ddmm.mmmm, N/S, dddmm.mmmm, E/W,
    /// speed (km/h), hhmmss, course, 8 I/O state digits (main power, ACC, input 2, ...), "L", mileage.
    /// </summary>
    public class XexunTK103Report : XexunReport
    {
        private static readonly Regex s_regexData = new Regex(
            @"(\d{6})([AV])(\d{4}\.\d+)([NS])(\d{5}\.\d+)([EW])(\d{3}\.\d)(\d{6})(\d{3}\.\d{2})(\d{8})?",
            RegexOptions.Compiled);

        public XexunTK103Report(XexunTK103Sentence xSen)
            : base(xSen)
        {
        }

        protected override void Parse(Sentence xSen)
        {
            try
            {
                string str = xSen.ToString().Trim().TrimStart('(').TrimEnd(')');
                string strID = str.Substring(0, 12);
                string strCommand = str.Substring(12, 4);
                string strData = str.Substring(16);

                SetIMEI(strID);
                AddStatus("Message", strCommand);

                if (strCommand == "BP05" && strData.Length >= 15)
                {
                    // Login: the full IMEI comes first
                    SetIMEI(strData.Substring(0, 15));
                    strData = strData.Substring(15);
                }
                else if (strCommand == "BO01" && strData.Length > 0)
                {
                    // Alarm type: 0 power off, 1 accident, 2 robbery (SOS), 3 anti-theft,
                    // 4 low speed, 5 overspeed, 6 geofence
                    if (strData[0] == '2')
                    {
                        AddStatus("SOS", true);
                    }
                    strData = strData.Substring(1);
                }

                Match match = s_regexData.Match(strData);
                if (match.Success)
                {
                    DateTime dtUtc = DateTime.ParseExact(match.Groups[1].Value + match.Groups[8].Value, "yyMMddHHmmss",
                        CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    double dLat = Parser.ParseNmeaCoordinate(match.Groups[3].Value, match.Groups[4].Value);
                    double dLon = Parser.ParseNmeaCoordinate(match.Groups[5].Value, match.Groups[6].Value);
                    double dSpeed = double.Parse(match.Groups[7].Value, NumberFormatInfo.InvariantInfo);
                    double dCourse = double.Parse(match.Groups[9].Value, NumberFormatInfo.InvariantInfo);

                    SetTrackPoint(new TrackPoint(new Position(dLon, dLat), new Velocity(dSpeed, dCourse, SpeedUnits.Kph),
                        DateTime.SpecifyKind(dtUtc, DateTimeKind.Utc), match.Groups[2].Value == "A"));

                    string strIO = match.Groups[10].Value;
                    if (strIO.Length == 8)
                    {
                        AddStatus("Power", strIO[0] == '1');
                        AddStatus("Ignition", strIO[1] == '1');
                        AddStatus("DigitalInput2", strIO[2] == '1');
                    }
                }
                else
                {
                    // No position in this message (handshake, reply to a command)
                    SetTrackPoint(new TrackPoint(new Position(0.0, 0.0), null, DateTime.MinValue));
                }
            }
            catch (Exception ex)
            {
                throw new FormatException(string.Format("Could not parse {0}", xSen), ex);
            }
        }
    }
}
