/*
 * Turns one semicolon-terminated 'imei:' sentence into an IMEI, status values and a track point.
 * The text is split on commas: field 0 carries the IMEI after the colon and field 1 a message
 * keyword. Sentences with more than 11 fields also carry time, fix status, coordinates, speed,
 * heading and trailing numeric inputs. Any failure while parsing is rethrown as a FormatException
 * that quotes the sentence.
 */
using System;
using Privitix.Nmea;
using System.Globalization;

namespace WelmeRel.Xexun
{
    public class XexunHashReport : XexunReport
    {
        public XexunHashReport(XexunHashSentence xSen)
            : base(xSen)
        {

        }

        protected override void Parse(Sentence xSen)
        {
            try
            {
                string se = xSen.ToString();
                // Only trailing ';' characters are removed before splitting, so the field indexes
                // below count from the IMEI field at 0.
                string[] arrString = se.TrimEnd(new char[]{';'}).Split(new char[]{','});
                string[] arrString2 = arrString[0].Split(new char[]{':'});
                SetIMEI(arrString2[1]);
                string mess = arrString[1];
                AddStatus("Message", mess);
                // Keywords compare case-insensitively and set at most one of SOS, LowBattery or
                // Ignition, while the raw text is always kept under Message.
                if (0 == String.Compare("help me", mess, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    AddStatus("SOS", true);
                }
                else if (0 == String.Compare("low battery", mess, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    AddStatus("LowBattery", true);
                }
                else if (0 == String.Compare("acc off", mess, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    AddStatus("Ignition", false);
                }
                else if (0 == String.Compare("acc on", mess, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    AddStatus("Ignition", true);
                }
                else if (0 == String.Compare("001", mess, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                }
                // Position data needs at least 12 fields, since speed is read from index 11.
                if (arrString.Length > 11)
                {
                    // The sentence carries only a time of day at index 5, so today's UTC date is
                    // combined with it.
                    string date = Privitix.Nmea.SentenceBuilder.BuildNmeaDate(System.DateTime.UtcNow);
                    System.DateTime time = Privitix.Nmea.Parser.ParseNmeaDateTime(date, arrString[5]);
                    double lat = 0.0;
                    double lon = 0.0;
                    double speed = 0.0;
                    double heading = 0.0;
                    // A time that fails to parse yields MinValue. Coordinates, speed and heading
                    // are then skipped and stay 0, and the current UTC time is used.
                    if (time != System.DateTime.MinValue)
                    {
                        time = Privitix.Nmea.Parser.CheckMidnightError(time);
                        lat = Privitix.Nmea.Parser.ParseNmeaCoordinate(arrString[7], arrString[8]);
                        lon = Privitix.Nmea.Parser.ParseNmeaCoordinate(arrString[9], arrString[10]);
                        speed = Privitix.Nmea.Parser.ParseNmeaDouble(arrString[11]);
                        // A '%' in field 12 marks an extra value there, which moves the heading to
                        // field 13. Heading stays 0 if the text does not parse.
                        if (arrString.Length > 13 && arrString[12].IndexOf('%') != -1)
                        {
                            double.TryParse(arrString[13], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out heading);
                        }
                        else if (arrString.Length > 12)
                        {
                            double.TryParse(arrString[12], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out heading);
                        }
                    }
                    else
                    {
                        time = System.DateTime.UtcNow;
                    }
                    // The fix counts as valid only when field 6 is 'A' and both hemisphere fields
                    // are non-empty.
                    bool ok = arrString[6] == "A";
                    if (arrString[8].Length == 0 || arrString[10].Length == 0)
                    {
                        ok = false;
                    }
                    SetTrackPoint(new Privitix.Geo.TrackPoint(new Privitix.Geo.Position(lon, lat), new Privitix.Geo.Velocity(speed, heading, Privitix.Geo.SpeedUnits.Knots), time, ok));
                    double value = 0.0;
                    // Unlike the keyword checks above, this comparison is case-sensitive.
                    bool isTracker = mess == "001" || mess == "tracker";
                    for (int i = 13; i < arrString.Length; i++)
                    {
                        // A trailing '%' is removed so values such as '45%' parse. Non-numeric
                        // fields produce no status, but the ExtraData names stay tied to the
                        // index.
                        string field = arrString[i].TrimEnd(new char[]{'%'});
                        if (double.TryParse(field, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out value))
                        {
                            if (isTracker && i == 14)
                            {
                                AddStatus("Ignition", !field.Equals("0", System.StringComparison.CurrentCultureIgnoreCase));
                            }
                            if (isTracker && i == 15)
                            {
                                AddStatus("DoorOpen", !field.Equals("0", System.StringComparison.CurrentCultureIgnoreCase));
                            }
                            if (i == 16)
                            {
                                AddStatus("FuelLevel", value);
                            }
                            if (isTracker && i == 17)
                            {
                                AddStatus("FuelLevel2", value);
                            }
                            if (isTracker && i == 18)
                            {
                                AddStatus("Temperature", value);
                            }
                            // Every numeric field from index 13 on is also stored as
                            // ExtraData(i-12): field 13 gives ExtraData1 and field 18 gives
                            // ExtraData6.
                            AddStatus("ExtraData" + (i-12),value);
                        }
                    }
                }
                else
                {
                    // Short sentences still get a track point, placed at 0,0 with MinValue time
                    // and no velocity.
                    SetTrackPoint(new Privitix.Geo.TrackPoint(new Privitix.Geo.Position(0.0,0.0),null,System.DateTime.MinValue));
                }
            }
            catch (Exception ex)
            {
                throw new FormatException(string.Format("Could not parse {0}", xSen), ex);
            }

        }
    }
}
