/*
 * Turns one Megastek report sentence into a track point plus named status values. IsReport accepts
 * sentences whose first field begins with STX. ParseSentence first reads an RMC block, found by
 * its GPRMC field, then walks the trailing fields in one of two layouts: the binary-tag layout
 * when any raw byte is 0x02, or the ASCII layout when the first field is exactly three characters
 * long. Both layouts count fields from the first one holding '*' and choose each value by its
 * position. Any exception during parsing is rethrown as a FormatException that names the sentence.
 */
using System;
using Privitix.Nmea;
using Privitix.Geo;
using System.Globalization;

namespace WelmeRel.Megastek
{
    public class MegastekReport : MegastekBase
    {
        public MegastekReport(MegastekSentence sen) 
            : base(sen)
        {
        }
        /// <summary>
        /// True only for a non-null sentence whose first field has at least three characters and
        /// starts with STX; the length check keeps Substring from throwing on shorter fields.
        /// </summary>
        public static bool IsReport(MegastekSentence sen)
        {
            return sen != null && sen.GetField(0).Length >= 3 && sen.GetField(0).Substring(0,3) == "STX";
        }
        protected override void ParseSentence(Sentence sen) 
        {
            try
            {
                double d = 0;
                int i = 0;
                double latitude = 0;
                double longitude = 0;
                double speed = 0;
                double course = 0;
                double altitude = 0;
                DateTime time = DateTime.MinValue;
                bool fix = false;


                // Find position data
                int posIndex = 0;
                // If no field mentions GPRMC, posIndex stays 0, so the RMC offsets below are read
                // relative to the first field.
                for (int n = 0; n < sen.FieldCount; n++)
                {
                    if (sen.GetField(n).IndexOf("GPRMC", StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        posIndex = n;
                        break;
                    }
                }

                // Parse position data
                if (sen.GetField(posIndex + 1).Length >= 6 && sen.GetField(posIndex + 9).Length == 6)
                    time = Parser.ParseNmeaDateTime(sen.GetField(posIndex + 9), sen.GetField(posIndex + 1));
                // Offsets follow RMC order: +1 time, +2 status, +3/+4 latitude and hemisphere,
                // +5/+6 longitude and hemisphere, +7 speed, +8 course, +9 date. Time is set only
                // when the time field has at least six characters and the date exactly six;
                // otherwise it stays DateTime.MinValue. Status A means a valid fix.
                fix = (sen.GetField(posIndex + 2) == "A");

                // A coordinate of six characters or fewer is skipped and stays 0; only the first
                // character of the hemisphere field is passed to the parser.
                if (sen.GetField(posIndex + 3).Length > 6)
                    latitude = Parser.ParseNmeaCoordinate(sen.GetField(posIndex + 3), sen.GetField(posIndex + 4).Substring(0, 1));

                if (sen.GetField(posIndex + 5).Length > 6)
                    longitude = Parser.ParseNmeaCoordinate(sen.GetField(posIndex + 5), sen.GetField(posIndex + 6).Substring(0, 1));

                // Unparseable speed or course leaves 0, because TryParse sets its out value to 0
                // on failure. For example, 10 knots becomes 18.52 km/h.
                double.TryParse(sen.GetField(posIndex + 7), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out speed);
                // RMC speed is in knots; convert to km/h.
                speed = speed * 1.852;

                double.TryParse(sen.GetField(posIndex + 8), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out course);




                // Parse extra data
                bool imeiValue = false;
                // i2 is the current field's position counted from the first '*' field, which is
                // position 0. i3 is that field's distance from the end. i4 selects between the two
                // ASCII layouts.
                int i2 = 0;
                int i3 = 0;
                int i4 = 0;

                bool havetags = false;
                // Test if the negprotocol is binary
                byte[] data = sen.ToByteArray();
                // A 0x02 byte anywhere in the raw sentence selects the binary-tag layout below.
                for (int i5 = 0; i5 < data.Length; i5++)
                {
                    byte b = data[i5];
                    if ((b == 0x02))
                    {
                        havetags = true;
                        break;
                    }
                }


                // Parse binary data

                if (havetags)
                {
                    for (int j = 0; j < sen.FieldCount; j++)
                    {

                        string s = sen.GetField(j);
                        if (imeiValue == false && s.IndexOf('*') != -1)
                        {
                            imeiValue = true;
                            // i3 is set once, at the first field containing '*'. With 20 fields
                            // and '*' at index 9, i3 is 11, so fields 9 to 19 are read as
                            // positions 0 to 10. With any other distance, no field is read at all.
                            i3 = sen.FieldCount - j;
                        }

                        if (imeiValue && i3 == 11)
                        {
                            // MCC and MNC are decimal, while LAC and CellID are hex ("1A2B" gives
                            // 6699). Position 7 overrides the RMC fix with its first character.
                            // Position 8 needs at least three flag characters, read in order as
                            // IN_A, IN_B and ACC. Position 9 is not read.
                            if (i2 == 1)
                            {
                                // MCC
                                if (int.TryParse(s, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out i))
                                    AddStatus("MCC", (double)i);
                            }
                            else if (i2 == 2)
                            {
                                // MNC
                                if (int.TryParse(s, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out i))
                                    AddStatus("MNC", (double)i);
                            }
                            else if (i2 == 3)
                            {
                                // LAC
                                if (int.TryParse(s, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out i))
                                    AddStatus("LAC", (double)i);
                            }
                            else if (i2 == 4)
                            {
                                // CellID
                                if (int.TryParse(s, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out i))
                                    AddStatus("CellID", (double)i);
                            }
                            else if (i2 == 5)
                            {
                                // GSM Signal
                                if (double.TryParse(s, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out d))
                                    AddStatus("GsmSignal", d);
                            }
                            else if (i2 == 6)
                            {
                                // Battery Level
                                if (double.TryParse(s, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out d))
                                    AddStatus("BatteryLevel", d);
                            }
                            else if (i2 == 7)
                            {
                                // Package SN
                                fix = (s.Substring(0, 1) == "1");
                            }
                            else if (i2 == 8)
                            {
                                // AccDigital Input
                                AddStatus("IN_A", (s.Substring(0, 1) == "1"));
                                AddStatus("IN_B", (s.Substring(1, 1) == "1"));
                                AddStatus("ACC", (s.Substring(2, 1) == "1"));
                            }
                            else if (i2 == 10)
                            {
                                AddStatus("AlarmName", s);
                            }

                            // Incremented only while i3 is 11, so in every other sentence i2 stays
                            // 0.
                            i2 = i2 + 1;
                        }
                    }
                }
                // Parse ASCII data
                else if (sen.GetField(0).Length == 3)
                {
                    for (int j = 0; j < sen.FieldCount; j++)
                    {

                        // Each field splits on '=' or ':' into a tag and an optional value.
                        // "Battery=85" gives tag Battery and value 85; a field with neither
                        // separator has a null value.
                        string[] id_value = sen.GetField(j).Split('=', ':');
                        string tag = id_value[0];
                        string value = 2 <= id_value.Length ? id_value[1] : null;




                        if (imeiValue == false && tag.IndexOf('*') != -1)
                        {
                            imeiValue = true;
                            // The bounds check keeps GetField(j + 3) in range. When that field
                            // mentions imei, i4 = 1 switches the positions read below to the
                            // second layout.
                            if (sen.FieldCount >= j + 4 && sen.GetField(j + 3).IndexOf("imei", StringComparison.InvariantCultureIgnoreCase) != -1)
                                i4 = 1;
                        }

                        if (imeiValue)
                        {

                            if (i2 == 1)
                            {
                                // Position 1 replaces the RMC fix: only the tag F counts as fixed.
                                fix = (tag == "F");
                            }
                            if (i2 == 2)
                            {
                                // Position 2 is always stored as AlarmName. Known alarm names,
                                // compared case-insensitively, also set a boolean flag.
                                AddStatus("AlarmName", tag);
                                if (string.Compare(tag, "OverSpeed", true, CultureInfo.InvariantCulture) == 0)
                                    AddStatus("OverSpeed", true);
                                if (string.Compare(tag, "LowSpeed", true, CultureInfo.InvariantCulture) == 0)
                                    AddStatus("LowSpeed", true);
                                if (string.Compare(tag, "Help", true, CultureInfo.InvariantCulture) == 0)
                                    AddStatus("SOS", true);
                                if (string.Compare(tag, "VIB", true, CultureInfo.InvariantCulture) == 0)
                                    AddStatus("VIB", true);
                                if (string.Compare(tag, "Power cut-off", true, CultureInfo.InvariantCulture) == 0)
                                    AddStatus("PowerCut", true);
                                if (string.Compare(tag, "LowBattery", true, CultureInfo.InvariantCulture) == 0)
                                    AddStatus("LowBattery", true);

                            }
                            else if (string.Compare("imei", tag, true, CultureInfo.InvariantCulture) == 0)
                            {
                                // The named checks chain onto the position 2 branch, so they match
                                // at any position except 2. They use the text after the separator,
                                // not the tag.
                                SetIMEI(value);
                            }
                            else if (string.Compare("Battery", tag, true, CultureInfo.InvariantCulture) == 0)
                            {
                                AddStatus("BatteryLevel", MegastekParser.ParseValue(value));
                            }
                            else if (string.Compare("ADC1", tag, true, CultureInfo.InvariantCulture) == 0)
                            {
                                AddStatus("ADC1", MegastekParser.ParseValue(value));
                            }
                            else if (string.Compare("ADC2", tag, true, CultureInfo.InvariantCulture) == 0)
                            {
                                AddStatus("ADC2", MegastekParser.ParseValue(value));
                            }

                            // With i4 = 1, positions 4, 5, 8, 9, 10, 11 and 12 hold satellite
                            // count, altitude, charger flag, MCC, MNC, and hex LAC and CellID.
                            if (i4 == 1)
                            {
                                if (i2 == 4)
                                {
                                    // Satellite
                                    if (double.TryParse(tag, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out d))
                                        AddStatus("SatelliteCount", d);
                                }
                                if (i2 == 5)
                                {
                                    // Altitude
                                    if (double.TryParse(tag, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out d))
                                        altitude = d;
                                }
                                if ((i2 == 8))
                                {
                                    AddStatus("ChargerFlag", (tag == "1"));
                                }
                                else if ((i2 == 9))
                                {
                                    if (double.TryParse(tag, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out d))
                                        AddStatus("MCC", d);
                                }
                                else if ((i2 == 10))
                                {
                                    if (double.TryParse(tag, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out d))
                                        AddStatus("MNC", d);
                                }
                                else if ((i2 == 11))
                                {
                                    if (int.TryParse(tag, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out i))
                                        AddStatus("LAC", (double)i);
                                }
                                else if ((i2 == 12))
                                {
                                    if (int.TryParse(tag, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out i))
                                        AddStatus("CellID", (double)i);
                                }
                            }
                            else if (i4 == 0)
                            {
                                // With i4 = 0, position 3 needs at least five flag characters and
                                // position 4 at least two. A shorter tag makes Substring throw,
                                // which surfaces as the FormatException below.
                                if (i2 == 3)
                                {
                                    // Digital Input
                                    AddStatus("ACC", (tag.Substring(0, 1) == "1"));
                                    AddStatus("IN_A", (tag.Substring(1, 1) == "1"));
                                    AddStatus("IN_B", (tag.Substring(2, 1) == "1"));
                                    AddStatus("IN_C", (tag.Substring(3, 1) == "1"));
                                    AddStatus("IN_E", (tag.Substring(4, 1) == "1"));
                                }
                                else if (i2 == 4)
                                {
                                    // Digital Output
                                    AddStatus("OUT_B", (tag.Substring(0, 1) == "1"));
                                    AddStatus("OUT_A", (tag.Substring(1, 1) == "1"));
                                }
                                else if (i2 == 7)
                                {
                                    double.TryParse(tag, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out altitude);
                                }
                                else if (i2 == 11)
                                {
                                    AddStatus("ChargerFlag", (tag == "1"));
                                }
                                else if (i2 == 12)
                                {
                                    if (double.TryParse(tag, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out d))
                                        AddStatus("GsmSignal", d);
                                }
                                else if ((i2 == 13))
                                {
                                    // int.Parse throws on a non-numeric tag instead of skipping
                                    // it, so the whole sentence then fails with a FormatException.
                                    AddStatus("MCC", (double)int.Parse(tag));
                                }
                                else if ((i2 == 14))
                                {
                                    AddStatus("MNC", (double)int.Parse(tag));
                                }
                                else if ((i2 == 15))
                                {
                                    AddStatus("LAC", (double)int.Parse(tag, NumberStyles.HexNumber));
                                }
                                else if ((i2 == 16))
                                {
                                    AddStatus("CellID", (double)int.Parse(tag, NumberStyles.HexNumber));
                                }
                            }
                            // Incremented for every field from the '*' field on, so each position
                            // equals the field's distance from that field.
                            i2 = i2 + 1;
                        }
                    }
                }
                // Add track point
                SetTrackPoint(new TrackPoint(new Position(longitude, latitude, altitude), new Velocity(speed, course, SpeedUnits.Kph), time, fix));

                // If no imei tag set the IMEI, it is taken from the first field after its
                // three-character prefix, up to the first space; "STX123 rest" gives 123.
                if (IMEI == null && sen.GetField(0).Length > 3)
                {
                    string s = sen.GetField(0).Substring(3);
                    int n = s.IndexOf(' ');
                    if (n != -1)
                        s = s.Substring(0, n);

                    SetIMEI(s);
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, and the message includes
                // the sentence formatted by string.Format.
                throw new FormatException(string.Format("Could not parse {0}", sen), ex);
            }
        }
    }
}
