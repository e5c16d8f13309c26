/*
 * Decodes a binary-framed report whose payload is comma-separated ASCII text. IsReportMSG checks
 * the header bytes, an "MSG" marker at bytes 7 to 9 and the declared length. Parse then splits the
 * text into IMEI, report time, position, motion and GPS time, and sets one track point.
 * Non-FormatException failures are wrapped in a FormatException.
 */
using System;
using System.Text;
using Privitix.Nmea;
using System.Globalization;
using Privitix.Geo;

namespace WelmeRel.CydaTro
{
    public class CydaTroBinaryReportMSG : CydaTroBinaryBase
    {
        public CydaTroBinaryReportMSG(byte[] arrData) : base(arrData) { }

        /// <summary>
        /// The required size here is 6 plus the 16-bit length at offset 4, not the
        /// 16-plus-offset-14 rule of the numeric report.
        /// </summary>
        public static bool IsReportMSG(byte[] arrData)
        {
            bool fIsReportMSG = false;

            if (arrData != null
                && arrData.Length >= 61
                && arrData[2] == CydaTroBinaryParser.TYPE_REPORT_MSG && arrData[3] == FROM_UNIT
                && arrData[7] == 'M' && arrData[8] == 'S' && arrData[9] == 'G' 
                && arrData.Length >= 6 + CydaTroBinaryParser.ParseUInt16(arrData, 4) // Not enough data
                )
            {
                fIsReportMSG = true;
            }

            return fIsReportMSG;
        }

        protected override void Parse(byte[] arrData)
        {
            try
            {
                if (!IsReportMSG(arrData))
                {
                    throw new FormatException("This is not a MSG position report");
                }

                base.Parse(arrData);

                SetMessageLength(6 + CydaTroBinaryParser.ParseUInt16(arrData, 4));

                // The text runs from byte 16 to 7 bytes before the message end. A length field of
                // 60 gives a 66-byte message, so 43 characters are read from 16.
                string strPosition = Encoding.ASCII.GetString(arrData, 16, (6 + CydaTroBinaryParser.ParseUInt16(arrData, 4)) - 16 - 7);
                string[] arrParts = strPosition.Split(',');

                // Field order is IMEI, report time, longitude, latitude, speed, heading and
                // altitude, with the GPS time taken from the last field, however many fields there
                // are.
                SetIMEI(arrParts[0]);

                DateTime dtTime = ParseDateTime(arrParts[1]);
                DateTime dtGPSTime = ParseDateTime(arrParts[arrParts.Length-1]);


                double dLat, dLon, dAlt, dSpeed, dHeading;

                // TryParse leaves 0 when a field fails, so a bad number becomes 0 instead of an
                // error. Invariant culture means '.' is the decimal point.
                double.TryParse(arrParts[2], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dLon);
                double.TryParse(arrParts[3], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dLat);
                double.TryParse(arrParts[4], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dSpeed);
                double.TryParse(arrParts[5], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dHeading); 
                double.TryParse(arrParts[6], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dAlt);             
                                
                // The fix is valid within 30 seconds. If both times fail to parse, both are
                // MinValue, the gap is 0 and the point counts as valid.
                SetTrackPoint(new TrackPoint (new Position(dLon, dLat, dAlt), new Velocity (dSpeed, dHeading), dtGPSTime, Math.Abs((dtGPSTime - dtTime).TotalSeconds) <= 30 ));

            }
            catch (FormatException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new FormatException("Could parse binary data", ex);
            }
        }

        /// <summary>
        /// Reads yyyyMMddHHmmss digits from the start of the text as UTC, ignoring any extra
        /// characters. Any failure, including short or non-numeric text, returns DateTime.MinValue
        /// instead of throwing.
        /// </summary>
        private DateTime ParseDateTime(string strDateTime)
        {
            DateTime dtTime = DateTime.MinValue;

            try
            {
                dtTime = new DateTime(
                        int.Parse(strDateTime.Substring(0, 4)),
                        int.Parse(strDateTime.Substring(4, 2)),
                        int.Parse(strDateTime.Substring(6, 2)),
                        int.Parse(strDateTime.Substring(8, 2)),
                        int.Parse(strDateTime.Substring(10, 2)),
                        int.Parse(strDateTime.Substring(12, 2)),
                        DateTimeKind.Utc);
            }
            catch (Exception) { }

            return dtTime;
        }

        protected override byte[] Build()
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }
    }
}
