/*
 * Turns an ASCII GS report into a device ID, a track point and named status values. The payload is
 * split on commas and hashes into fields. The first non-empty field is skipped, the second becomes
 * the device ID, and each later field is split on colons and semicolons and handled by its leading
 * tag. Errors raised while reading the fields are rethrown as a FormatException whose inner
 * exception holds the cause.
 */
using System;
using System.Text;
using Privitix.Nmea;
using Privitix.Geo;
using System.Globalization;

namespace WelmeRel.ZalmeNex
{    
    public class ZalmeNexReportGS : ZalmeNexBinaryReport
    {
        /// <summary>
        /// The first character is a hemisphere letter and the rest is a decimal read in invariant
        /// culture; S or W negates it and any other letter keeps the sign, so "S12.5" gives -12.5
        /// and "N12.5" gives 12.5. An empty or one-character field throws.
        /// </summary>
        public static double ParseCoordinate(string strField)
        { 
            double val = double.Parse(strField.Substring(1), NumberStyles.Float, NumberFormatInfo.InvariantInfo);

            string hemisphere = strField.Substring(0,1);

            if (hemisphere == "S" ||
                hemisphere == "W")
                val = -val;

            return val;
        }              

        #region construction

        public ZalmeNexReportGS(byte[] arrData):base(arrData)
        {            
        }

        /// <summary>
        /// True only when the array has more than three bytes and its first three bytes equal the
        /// fixed header values; a null array throws instead of returning false.
        /// </summary>
        public static bool IsReportGS(byte[] arrData)
        {
            return (arrData.Length > 3 &&
                    arrData[0] == 42 &&
                    arrData[1] == 71 &&
                    arrData[2] == 83);
        }

        protected override void Parse(byte[] arrData)
        {
            // This check runs outside the try block, so its FormatException reaches the caller
            // unwrapped.
            if (!IsReportGS(arrData))
                throw new System.FormatException("Not a GS message");

            try
            {
                string strData = Encoding.ASCII.GetString(arrData);

                string[] fields = strData.Split(new char[] { ',', '#' });
                // fCnt counts only non-empty fields, so empty fields from repeated or trailing
                // separators never shift the position of the device ID.
                int fCnt=0;
                foreach (string strField in fields)
                {
                    if (string.IsNullOrEmpty(strField))
                        continue;

                    // Position decides the role: index 0 is ignored, index 1 is the device ID, and
                    // each later field is matched by its tag, with unknown tags ignored.
                    switch (fCnt++)
                    {
                        case 0:
                            //nop, skip
                            break;
                        case 1:
                            //upid
                            SetDeviceID(strField);                            
                            break;
                        default:
                            string[] sections = strField.Split(new char[] { ':', ';' });
                            if (sections[0] == "GPS")
                            {   //Coordinate section
                                // Indexes are fixed: sections 4 and 3 give the position, 5 and 6
                                // the velocity in km/h, 7 and 1 the timestamp, and section 2 equal
                                // to "A" sets the boolean flag; a shorter GPS section throws and
                                // is wrapped below.
                                SetTrackPoint(
                                    new TrackPoint(new Position(
                                        ParseCoordinate(sections[4]),                                         
                                        ParseCoordinate(sections[3])),                                        
                                        new Velocity(double.Parse(sections[5], NumberStyles.Float, NumberFormatInfo.InvariantInfo),
                                                double.Parse(sections[6], NumberStyles.Float, NumberFormatInfo.InvariantInfo),
                                                SpeedUnits.Kph),
                                        Parser.ParseNmeaDateTime(sections[7], sections[1]),
                                        sections[2] == "A"));
                            }
                            else if (sections[0] == "STT")
                            {   //Status section
                                if (sections.Length >= 2)
                                {
                                    // The word is hex, so "41" is 0x41 and sets LowBattery (0x1)
                                    // and Ignition (0x40) to true; every flag below is added,
                                    // false when its bit is clear.
                                    int status = int.Parse(sections[1], NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo);

                                    #region Status_1
                                    AddStatus("LowBattery", (status & 0x1) != 0x0);
                                    AddStatus("Movement", (status & 0x2) != 0x0);
                                    AddStatus("OverSpeed", (status & 0x4) != 0x0);
                                    AddStatus("Jamming", (status & 0x8) != 0x0);
                                    AddStatus("Ignition", (status & 0x40) != 0x0);
                                    AddStatus("HarshAcceleration", (status & 0x80) != 0x0);
                                    AddStatus("SOS", (status & 0x100) != 0x0);
                                    AddStatus("FiberCut", (status & 0x200) != 0x0);
                                    AddStatus("ExternalPowerAlarm", (status & 0x400) != 0x0);
                                    AddStatus("AccidentAcceleration", (status & 0x800) != 0x0);
                                    AddStatus("DomesticRoaming", (status & 0x4000) != 0x0);
                                    AddStatus("InternationalRoaming", (status & 0x8000) != 0x0);
                                    #endregion

                                    if (sections.Length >= 3)
                                    {
                                        // Only bit 0x20 of the second hex word is read.
                                        int status2 = int.Parse(sections[2], NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo);
                                        #region status_2
                                        AddStatus("DetachAlarm", (status2 & 0x20) != 0x0);
                                        #endregion
                                    }
                                }
                            }
                            else if (sections[0] == "MGR")
                            {   //Odometer section    
                                AddStatus("OdometerAcc", double.Parse(sections[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo)); 
                            }
                            else if (sections[0] == "ADC")
                            {   //Analog values section

                                // Channel and value come in pairs after the tag, so
                                // "ADC:0:12.4:1:35" adds BatteryVoltage 12.4 and DeviceTemperature
                                // 35; a value that fails to parse is skipped.
                                for (int i = 1; i < sections.Length; i += 2)
                                {
                                    double numVal=0;

                                    if (double.TryParse(sections[i+1], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out numVal))
                                    {
                                        string stat = null;
                                        switch (sections[i])
                                        {

                                            case "0":
                                                stat = "BatteryVoltage"; break;
                                            case "1":
                                                stat = "DeviceTemperature"; break;
                                            case "2":
                                                stat = "PowerVoltage"; break;
                                        }
                                    
                                        AddStatus(stat, numVal);
                                    }
                                }
                            }
                            break;
                    }                            

                }
            }
            catch (Exception ex)
            {
                // Index and number-format errors from any field surface as this one exception,
                // with the cause kept as the inner exception.
                throw new System.FormatException("Could not parse data", ex);
            }
        }


        #endregion


    }
}
