/*
 * Parses one position record out of a SelvoVel history packet into a track point with status
 * values. The packet is split on commas and dots, and an IMEI is taken from the first field if it
 * parses as one. The record is picked by counting back from the end, and its length chooses the
 * layout: 31 characters is Rover9, 38 is PT33, and any other length is PT35. Each layout decodes
 * packed coordinates, speed in knots, heading and a three-character time and date, then calls
 * SetTrackPoint.
 */
using System;
using System.Text;
using Privitix.Geo;
using Privitix.Message;
using WelmeRel.Online.Directory;


namespace WelmeRel.SelvoVel
{    
    public class SelvoVelTrackPointHistory : SelvoVelTrackPoint
    {
        /// <summary>
        /// iIndex counts records back from the end of the packet. Any parse failure surfaces as
        /// SelvoVelInvalidTrackPointException.
        /// </summary>
        public SelvoVelTrackPointHistory(string strPacket, int iIndex)
            :   base(strPacket)
        {
            m_Parse(strPacket, iIndex);
        }

        public SelvoVelTrackPointHistory(byte[] arrPacket, int iIndex)
            : this(Encoding.ASCII.GetString(arrPacket), iIndex)
        {
            
        }

        /// <summary>
        /// The MSISDN is set only after the packet has been parsed.
        /// </summary>
        public SelvoVelTrackPointHistory(byte[] arrPacket, int iIndex, MSISDN msisdn)
            : this(arrPacket, iIndex)
        {
            base.SetMSISDN(msisdn);
        }

        /// <summary>
        /// Takes a single Rover9 record rather than a whole packet. Parse errors here are not
        /// wrapped in SelvoVelInvalidTrackPointException.
        /// </summary>
        public SelvoVelTrackPointHistory(string strOnePosition)
            : base(strOnePosition)
        {
            m_ParseTrackPointRover9(strOnePosition);
        }

        private void m_Parse(string strPacket, int iIndex)
        {

            try
            {
                var delimiter = new char[] {',', '.'};

                // Dots separate fields too, so any field containing a dot yields two parts.
                var parts = strPacket.Split(delimiter);
                string strOnePosition = null;

                string strIMEI = parts[0];
                IMEI? imei;
                // The IMEI is set only when the first field parses as one; otherwise it is skipped
                // without error.
                if (WelmeRel.Online.Directory.IMEI.TryParse(strIMEI, out imei))
                {
                    SetIMEI(parts[0]);                                       
                }

                // Records are taken counting backward, and the last part is skipped: with five
                // parts, iIndex 0 selects parts[3] and iIndex 1 selects parts[2]. An iIndex too
                // large for the packet throws, and the catch below rewraps the exception.
                strOnePosition = parts[parts.Length - iIndex - 2];

                if (strOnePosition.Length == 31)
                {
                    // Rover9
                    m_ParseTrackPointRover9(strOnePosition);
                }
                else if (strOnePosition.Length == 38)
                {
                    // PT33 and POS_RPT ('loc', 'report')
                    m_ParseTrackPointPT33(strOnePosition);
                }
                else
                {
                    // PT35
                    m_ParseTrackPointPT35(strOnePosition);
                }
                
            }
            catch (Exception ex)
            {
                // Any failure, such as a short record, a bad digit or an impossible date, is
                // rethrown with the full packet appended to the message and the original exception
                // kept as inner exception.
                throw new SelvoVelInvalidTrackPointException(ex.Message + " Packet: " + strPacket, ex);
            }
        }

        /// <summary>
        /// PT35 layout: three status characters, then a validity flag at 3 where '1' means valid.
        /// Latitude is at 4–11, longitude at 12–20, the hemisphere code at 21, speed at 22–24 and
        /// heading at 25–27. Time is at 28–30, date at 31–33 and a two-character hex analog value
        /// at 34–35, so the record needs at least 36 characters.
        /// </summary>
        private void m_ParseTrackPointPT35(string strMessage)
        {
            m_ParseStatus(strMessage.Substring(0, 3));            
            var isValid = (strMessage.Substring(3, 1) == "1");
            var latitude = strMessage.Substring(4, 8);
            var longitude = strMessage.Substring(12, 9);
            var africaAmerica = strMessage.Substring(21, 1);
            // The hemisphere code sets both signs: 0 is N and E, 1 is S and E, 2 is N and W, and
            // any other character is S and W.
            var n_s = (africaAmerica == "0" || africaAmerica == "2") ? "N" : "S";
            var w_e = (africaAmerica == "0" || africaAmerica == "1") ? "E" : "W";
            // A dot is inserted after the degrees and whole minutes, so latitude 51301234 becomes
            // 5130.1234 and longitude 004071234 becomes 00407.1234.
            var lat = Privitix.Nmea.Parser.ParseNmeaCoordinate(latitude.Substring(0, 4) + "."
                    + latitude.Substring(4), n_s);
            var lon = Privitix.Nmea.Parser.ParseNmeaCoordinate(longitude.Substring(0, 5) + "."
                    + longitude.Substring(5), w_e);            
            var mphStr = strMessage.Substring(22, 3);
            var mph = Privitix.Nmea.Parser.ParseNmeaDouble(mphStr);
            var headingStr = strMessage.Substring(25, 3);
            var heading = Privitix.Nmea.Parser.ParseNmeaDouble(headingStr);
            var Time = strMessage.Substring(28, 3).ToCharArray();
            // Hours are the character code minus 48, so '9' gives 9. Minutes and seconds also
            // accept letters: codes above '9' (57) lose 7 more, so 'A' gives 10 and 'Z' gives 35.
            var hr = Convert.ToInt32(Time[0]) - 48;
            var min = Convert.ToInt32(Time[1]);
            min = (min > 57 ? min - 7 : min) - 48;
            var sec = Convert.ToInt32(Time[2]);
            sec = (sec > 57 ? sec - 7 : sec) - 48;
            var Date = strMessage.Substring(31, 3).ToCharArray();
            // Date characters are in day, month, year order, each taken as its code minus 48 with
            // no letter adjustment; a year character of '9' gives 2009.
            var year = Convert.ToInt32(Date[2]) - 48 + 2000;
            var month = Convert.ToInt32(Date[1]) - 48;
            var day = Convert.ToInt32(Date[0]) - 48;

            var analogValue = strMessage.Substring(34, 2);
            var aInts = Encoding.ASCII.GetBytes(analogValue);
            // The same value is stored under both AnalogValue and AUX2.
            double aVal = Privitix.Nmea.Parser.AsciiHexToByte(aInts[0], aInts[1]);
            AddStatus("AnalogValue", aVal);
            AddStatus("AUX2", aVal);

            SetTrackPoint(new Position(lon, lat), new Velocity(mph, heading, SpeedUnits.Knots), new DateTime(year, month, day, hr, min, sec, DateTimeKind.Utc), isValid);
        }

        /// <summary>
        /// PT33 layout: status at 0–2, latitude at 3–10, longitude at 11–19, hemisphere at 20,
        /// speed at 21–23 and heading at 24–26. HDOP is at 27–29, time at 30–32 and date at 33–35.
        /// There is no validity flag.
        /// </summary>
        private void m_ParseTrackPointPT33(string strMessage)
        {
            var isValid = true;
            m_ParseStatus(strMessage.Substring(0, 3));           
            var latitude = strMessage.Substring(3, 8);
            var longitude = strMessage.Substring(11, 9);
            var africaAmerica = strMessage.Substring(20, 1);
            var n_s = (africaAmerica == "0" || africaAmerica == "2") ? "N" : "S";
            var w_e = (africaAmerica == "0" || africaAmerica == "1") ? "E" : "W";
            var lat = Privitix.Nmea.Parser.ParseNmeaCoordinate(latitude.Substring(0, 4) + "."
                    + latitude.Substring(4), n_s);
            var lon = Privitix.Nmea.Parser.ParseNmeaCoordinate(longitude.Substring(0, 5) + "."
                    + longitude.Substring(5), w_e);          
            var mphStr = strMessage.Substring(21, 3);
            var mph = Privitix.Nmea.Parser.ParseNmeaDouble(mphStr);
            var headingStr = strMessage.Substring(24, 3);
            var heading = Privitix.Nmea.Parser.ParseNmeaDouble(headingStr);           
            var Time = strMessage.Substring(30, 3).ToCharArray();
            var hr = Convert.ToInt32(Time[0]) - 48;
            var min = Convert.ToInt32(Time[1]);
            min = (min > 57 ? min - 7: min) - 48;
            var sec = Convert.ToInt32(Time[2]);
            sec = (sec > 57 ? sec - 7 : sec) - 48;
            var Date = strMessage.Substring(33, 3).ToCharArray();
            var year = Convert.ToInt32(Date[2]) - 48 + 2000;
            var month = Convert.ToInt32(Date[1]) - 48;
            var day = Convert.ToInt32(Date[0]) - 48;

            double hdop = 0;
            // Validity comes from HDOP: a parsable value of zero marks the fix invalid, and any
            // other value marks it valid and is recorded as status. If the three characters do not
            // parse, the fix stays valid and no HDOP status is added.
            if (Double.TryParse(strMessage.Substring(27, 3), 
                System.Globalization.NumberStyles.Float, 
                System.Globalization.NumberFormatInfo.InvariantInfo, out hdop))
            {
                isValid = (hdop != 0);
                AddStatus("HDOP", hdop);
            }

            SetTrackPoint(new Position(lon, lat), new Velocity(mph, heading, SpeedUnits.Knots), new DateTime(year, month, day, hr, min, sec, DateTimeKind.Utc), isValid);
        }

        /// <summary>
        /// Rover9 layout: time at 0–2, latitude at 3–10, longitude at 11–19, hemisphere at 20,
        /// speed at 21–24, heading at 25–27 and date at 28–30. There are no status characters and
        /// no validity flag, and SetTrackPoint is called without a validity argument.
        /// </summary>
        private void m_ParseTrackPointRover9(string strMessage)
        {
            var Time = strMessage.Substring(0, 3).ToCharArray();
            var hr = Convert.ToInt32(Time[0]) - 48;
            var min = Convert.ToInt32(Time[1]);
            min = (min > 57 ? min - 7 : min) - 48;
            var sec = Convert.ToInt32(Time[2]);
            sec = (sec > 57 ? sec - 7 : sec) - 48;

            var Date = strMessage.Substring(28, 3).ToCharArray();
            var year = Convert.ToInt32(Date[2]) - 48 + 2000;
            var month = Convert.ToInt32(Date[1]) - 48;
            var day = Convert.ToInt32(Date[0]) - 48;

            var latitude = strMessage.Substring(3, 8);
            var longitude = strMessage.Substring(11, 9);
            var africaAmerica = strMessage.Substring(20, 1);
            var n_s = (africaAmerica == "0" || africaAmerica == "2") ? "N" : "S";
            var w_e = (africaAmerica == "0" || africaAmerica == "1") ? "E" : "W";
            var lat = Privitix.Nmea.Parser.ParseNmeaCoordinate(latitude.Substring(0, 4) + "."
                    + latitude.Substring(4), n_s);
            var lon = Privitix.Nmea.Parser.ParseNmeaCoordinate(longitude.Substring(0, 5) + "."
                    + longitude.Substring(5), w_e);
            var mphStr = strMessage.Substring(21, 4);
            // Speed has one implied decimal place, so 0125 becomes 012.5.
            mphStr = mphStr.Substring(0, 3) + "." + mphStr.Substring(3);
            var mph = Privitix.Nmea.Parser.ParseNmeaDouble(mphStr);
            var headingStr = strMessage.Substring(25, 3);
            var heading = Privitix.Nmea.Parser.ParseNmeaDouble(headingStr);

            SetTrackPoint(new Position(lon, lat), new Velocity(mph, heading, SpeedUnits.Knots), new DateTime(year, month, day, hr, min, sec, DateTimeKind.Utc));
        }

        /// <summary>
        /// Decodes three status characters. BatteryLow and LeftGeoFence are first added as false,
        /// so every record carries them. MotionAlertAlarm and PanicButtonActivated are added only
        /// when set.
        /// </summary>
        private void m_ParseStatus(string strMessage)
        {
            var str = strMessage.Substring(0, 1);

            AddStatus("BatteryLow", false);
            AddStatus("LeftGeoFence", false);

            // The first character holds a single alarm code. Only 1, 2 and 4 are recognised, so a
            // value such as 0 or 3 sets none of the three flags.
            switch (str)
            {
                // Battery Low   
                case "1":
                    AddStatus("BatteryLow", true);
                    break;
                // Motion Alert Alarm
                case "2":
                    AddStatus("MotionAlertAlarm", true);
                    break;
                // LeftGeoFence
                case "4":
                    AddStatus("LeftGeoFence", true);
                    break;
            }

            // PA alarm
            str = strMessage.Substring(1, 1);
            if (str == "1")
            {
                AddStatus("PanicButtonActivated", true);
            }
            
            // SpeedLimit is always added, and it is true only for '1'.
            str = strMessage.Substring(2, 1);
            AddStatus("SpeedLimit", (str == "1"));
               
        }
    }
}
