/*
 * Decodes protocol 0x8C OBD reports. A date and an ignition byte sit at the front, a
 * comma-separated ASCII list of OBD entries fills the middle, and an 18-byte GPS tail is read
 * counting back from the end of the buffer, so the tail's position does not depend on how long the
 * text is. Each known OBD key is mapped through ConcoxDeviceDefinitionGT230.OBD_PARAMETERS to a
 * status name (entry 0) and a value type (entry 2), and the GPS tail becomes the track point.
 */
using System;
using System.Globalization;
using System.Text;

namespace WelmeRel.Concox
{
    public class ConcoxGT230Report8C : ConcoxGTBase
    {

        public ConcoxGT230Report8C(ConcoxGTPackage package)
            : base(package)
        { }

        public static bool IsReport8C(ConcoxGTPackage package)
        {
            return (package == null) ? false : 0x8C == package.ProtocolNumber;
        }

        protected override void Parse(ConcoxGTPackage package)
        {
            try
            {
                byte[] buffer = package.Data;

                int startIndex = 5;
                DateTime dDate = ConcoxParser.ParseDateTime(buffer, startIndex);

                startIndex += 6;
                AddStatus("Ignition", (buffer[startIndex] == (byte)0x01));
                startIndex++;

                // The text slice starts at byte 12 and takes Length - 30 bytes.
                string[] arrOBDData = Encoding.ASCII.GetString(buffer, startIndex, buffer.Length - 30).Split(',');

                startIndex = buffer.Length - 18;

                foreach (string strOBD in arrOBDData)
                {
                    string[] arrKeyValuePair = strOBD.Split('=');

                    double nIsEffective = 0;

                    // The third character of each entry's key is a digit flag. Any other
                    // character, an entry shorter than three characters, or a missing '=' where
                    // the value is read fails the whole parse.
                    if (!double.TryParse(arrKeyValuePair[0].Substring(2, 1), out nIsEffective))
                    {
                        throw new FormatException("Invalid OBD Module Effective Status: " + arrKeyValuePair[0].Substring(2, 1));
                    }

                    int nOBDKey = 0;
                    // The first two characters are a hex key; keys that don't parse or aren't in
                    // the table are skipped without error.
                    if (int.TryParse(arrKeyValuePair[0].Substring(0, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out nOBDKey))
                    {
                        if (ConcoxDeviceDefinitionGT230.OBD_PARAMETERS.ContainsKey(nOBDKey))
                        {
                            if (ConcoxDeviceDefinitionGT230.OBD_PARAMETERS[nOBDKey][2] == typeof(bool))
                            {
                                AddStatus(ConcoxDeviceDefinitionGT230.OBD_PARAMETERS[nOBDKey][0].ToString(), (arrKeyValuePair[1] == "1") ? true : false);
                            }
                            else if (ConcoxDeviceDefinitionGT230.OBD_PARAMETERS[nOBDKey][2] == typeof(double))
                            {
                                int nValue = 0;

                                if (int.TryParse(arrKeyValuePair[1], NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out nValue))
                                {
                                    double value = nValue;

                                    // Example: key 0x35 with value "3E8" is 1000, divided by 3.6
                                    // to give 277.78, then by 100 to give 2.7778. Key 0x28 is
                                    // multiplied by 1000 before the shared division by 100.
                                    if (nOBDKey == 0x28)
                                    {
                                        value *= 1000;
                                    }
                                    else if (nOBDKey == 0x35 || nOBDKey == 0x80)
                                    {
                                        value = value / 3.6;
                                    }

                                    AddStatus(ConcoxDeviceDefinitionGT230.OBD_PARAMETERS[nOBDKey][0].ToString(), value / 100.0);
                                }
                            }

                            // Added for every known key, even when its value failed to parse.
                            AddStatus(ConcoxDeviceDefinitionGT230.OBD_PARAMETERS[nOBDKey][0].ToString() + "_EffectiveStatus", nIsEffective);
                        }
                    }
                }


                AddStatus("SatelliteCount", (double)(buffer[startIndex] & 0x0F));
                startIndex++;

                // Raw coordinates are divided by 1800000, so raw 162000000 gives 90.0 degrees.
                double nLongitude = ConcoxParser.ParseInt32(buffer, startIndex) / 1800000.0;
                startIndex += 4;
                double nLatitude = ConcoxParser.ParseInt32(buffer, startIndex) / 1800000.0;
                startIndex += 4;
                double nSpeed = buffer[startIndex];
                startIndex++;

                // The heading is the low 10 bits of the course word; the first byte of that word
                // also holds flag bits.
                int nHeading = ConcoxParser.ParseUInt16(buffer, startIndex) & 0x3FF;
                int nCourse = buffer[startIndex];
                startIndex += 2;
                bool nIsRealTimeGps = (nCourse & 0x10) == 0 ? false : true;

                // Example: flag byte 0x15 has bit 4 set, marking real-time GPS; bit 2 set keeps
                // longitude positive, and bit 3 clear keeps latitude positive.
                nLongitude = (nCourse & 0x04) != 0 ? nLongitude : -nLongitude;
                nLatitude = (nCourse & 0x08) != 0 ? -nLatitude : nLatitude;

                SetTrackPoint(new Privitix.Geo.TrackPoint(new Privitix.Geo.Position(nLatitude, nLongitude), new Privitix.Geo.Velocity(nSpeed, (double)nHeading, Privitix.Geo.SpeedUnits.Kph), dDate, nIsRealTimeGps));
            }
            catch (Exception e)
            {
                throw new FormatException("Could not parse data", e);
            }
        }
    }
}
