/*
 * Accumulates incoming bytes in a circular buffer and splits them into reports, choosing the
 * report type from the first buffered byte, while static helpers decode big-endian integers, BCD
 * fields, timestamps, coordinates and letter-prefixed codes from byte arrays. Callers feed bytes
 * with Write and then call NextReport repeatedly, which returns null when a frame is incomplete or
 * not recognised. An unrecognised leading byte clears the whole buffer instead of searching for
 * the next frame. On little-endian hosts the integer helpers briefly reverse bytes inside the
 * caller's array and then restore them.
 */
using System;
using System.Text;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Message;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net;
using Buffer = Privitix.Buffer;

namespace WelmeRel.ZalmeNex {
    public class ZalmeNexParser {

        /// <summary>
        /// The top two bits of the first byte pick the letter, and the low 14 bits of the
        /// big-endian 16-bit value become four hex digits; for bytes 0x41 0x23, 0x41 &gt;&gt; 6 is
        /// 1, giving "C", and 0x4123 &amp; 0x3FFF is 0x0123, so the result is "C0123".
        /// </summary>
        public static string ParseDTC(byte[] arrData, int iIndex) {
            string sData = null;
            switch (arrData[iIndex] >> 6) {
                case 0:
                    sData = "P";
                    break;
                case 1:
                    sData = "C";
                    break;
                case 2:
                    sData = "B";
                    break;
                case 3:
                    sData = "U";
                    break;
            }
            int iData = ParseUInt16(arrData, iIndex) & 0x3FFF;
            return sData + iData.ToString("X").PadLeft(4, '0');
        }

        /// <summary>
        /// Reads four bytes as big-endian by reversing them in place, converting, then reversing
        /// again so the caller's array ends unchanged; the two reversals must stay paired.
        /// </summary>
        public static uint ParseUInt32(byte[] arrData, int iStartIndex) {
            uint iData;
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(arrData, iStartIndex, 4);
            }
            iData = BitConverter.ToUInt32(arrData, iStartIndex);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(arrData, iStartIndex, 4);
            }
            return iData;
        }

        /// <summary>
        /// Uses the same paired in-place reversal as ParseUInt32 for two bytes, giving a value from
        /// 0 to 65535.
        /// </summary>
        public static int ParseUInt16(byte[] arrData, int iStartIndex) {
            int iData;
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(arrData, iStartIndex, 2);
            }
            iData = BitConverter.ToUInt16(arrData, iStartIndex);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(arrData, iStartIndex, 2);
            }
            return iData;
        }

        /// <summary>
        /// Each nibble is read as a decimal digit, so 0x59 gives 5*10 + 9 = 59; nibbles above 9 are
        /// not rejected, so 0x1A gives 20.
        /// </summary>
        public static int ParseBCD(byte bteData) {
            return (bteData & 0x0f) + (((bteData & 0xf0) >> 4) * 10);
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, so BCD bytes 0x12 0x34 yield "1234"; a
        /// length of 0 gives an empty string.
        /// </summary>
        public static string ParseBCDString(byte[] arrData, int iStartIndex, int iLength) {
            StringBuilder s1 = new StringBuilder();
            for (int i = 0; i < iLength; i++) {
                s1.Append(arrData[i + iStartIndex].ToString("X").PadLeft(2, '0'));
            }
            return s1.ToString();
        }

        /// <summary>
        /// Latitude is bytes 0-3 as "DDMM.MMMM", and byte 4 is skipped; longitude keeps the first
        /// five digits of bytes 5-7 and digits 1-4 of bytes 7-9, so byte 7 is split across the
        /// point, e.g. bytes 01 23 45 67 8C give "01234.5678". The low nibble of byte 9 holds
        /// flags: 0x08 selects E and 0x04 selects N, otherwise W and S. The longitude is passed
        /// first.
        /// </summary>
        public static Privitix.Geo.Position ParsePosition(byte[] arrData, int iStartIndex) {
            //Latitude
            String strLat = ParseBCDString(arrData, iStartIndex, 2) + "." + ParseBCDString(arrData, iStartIndex + 2, 2);
            //Longitude
            String strLon = ParseBCDString(arrData, iStartIndex + 5, 3).Substring(0, 5) + "." + ParseBCDString(arrData, iStartIndex + 7, 3).Substring(1, 4);
            return new Privitix.Geo.Position(Parser.ParseNmeaCoordinate(strLon, ((arrData[iStartIndex + 9] & 0x08) != 0) ? "E" : "W"), Parser.ParseNmeaCoordinate(strLat, ((arrData[iStartIndex + 9] & 0x04) != 0) ? "N" : "S"));
        }

        /// <summary>
        /// Six BCD bytes in the order hour, minute, second, day, month and two-digit year after
        /// 2000; all zeros yields DateTime.MinValue, and out-of-range digits make the DateTime
        /// constructor throw.
        /// </summary>
        public static DateTime ParseDateTime(byte[] arrData, int iIndex) {
            DateTime dtTimeStamp = DateTime.MinValue;
            if (arrData[iIndex] == 0 && arrData[1 + iIndex] == 0 && arrData[2 + iIndex] == 0 && arrData[3 + iIndex] == 0 && arrData[4 + iIndex] == 0 && arrData[5 + iIndex] == 0)
                return dtTimeStamp;
            dtTimeStamp = new DateTime(ParseBCD(arrData[5 + iIndex]) + 2000, ParseBCD(arrData[4 + iIndex]), ParseBCD(arrData[3 + iIndex]), ParseBCD(arrData[iIndex]), ParseBCD(arrData[1 + iIndex]), ParseBCD(arrData[2 + iIndex]), DateTimeKind.Utc);
            return dtTimeStamp;
        }

        /// <summary>
        /// A big-endian 32-bit count of seconds after the start of 2000 UTC with the top bit masked
        /// off, so 0x80000E10 gives 3600 seconds, one hour after that start.
        /// </summary>
        public static DateTime ParseDateTimeG797(byte[] arrData, int iIndex) {
            uint iSeconds;
            DateTime dtTimeStamp;

            if (BitConverter.IsLittleEndian) {
                Array.Reverse(arrData, iIndex, 4);
            }
            iSeconds = (BitConverter.ToUInt32(arrData, iIndex)) & 0x7FFFFFFF;
            dtTimeStamp = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dtTimeStamp = dtTimeStamp.AddSeconds(iSeconds);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(arrData, iIndex, 4);
            }
            return dtTimeStamp;
        }

        /// <summary>
        /// A signed big-endian 32-bit value divided by one million, so 0xFFF0BDC0 (-1000000) gives
        /// -1.0.
        /// </summary>
        public static double ParseCoordinateG797(byte[] arrData, int iIndex) {
            double fResult;
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(arrData, iIndex, 4);
            }
            fResult = BitConverter.ToInt32(arrData, iIndex) / 1000000.0;
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(arrData, iIndex, 4);
            }
            return fResult;
        }

        public void Write(byte[] arrData) {
            m_cirBuf.Write(arrData);
        }

        public void Reset() {
            m_cirBuf.Reset();
        }

        /// <summary>
        /// Consumes at most one frame: 32 bytes after 'X', 48 after '$', an unescaped run for 0xF8
        /// and a run through the first '#' for '*'. Incomplete frames stay buffered for a later
        /// call.
        /// </summary>
        public ZalmeNexBinaryReport NextReport() {
            ZalmeNexBinaryReport repRet = null;
            if (m_cirBuf.PeekByte() == 'X') {
                if (m_cirBuf.UsedLength >= 32) {
                    repRet = new ZalmeNexBinaryReportX(m_cirBuf.Read(32));
                }
            } else if (m_cirBuf.PeekByte() == '$') {
                if (m_cirBuf.UsedLength >= 48) {
                    repRet = new ZalmeNexBinaryReportS(m_cirBuf.Read(48));
                }
            } else if (m_cirBuf.PeekByte() == 0xF8) {
                if (m_cirBuf.FindData(0xF8, 1) != -1) {
                    int iIndex = m_cirBuf.FindData(0xF8, 1);
                    byte[] arrData = m_cirBuf.Read(iIndex + 1);
                    arrData = m_Unescape(arrData);
                    repRet = new ZalmeNexBinaryReportF8(arrData);
                }
            } else if (m_cirBuf.PeekByte() == '*') {
                // If the run fails IsReportGS, its bytes are already consumed and null is
                // returned, just as for an incomplete frame.
                if (m_cirBuf.FindData((byte)'#') != -1) {
                    byte[] arrData = m_cirBuf.Read(m_cirBuf.FindData((byte)'#') + 1);
                    if (ZalmeNexReportGS.IsReportGS(arrData)) {
                        repRet = new ZalmeNexReportGS(arrData);
                    }
                }
            } else {
                // Any other leading byte discards all buffered data, including any complete frames
                // that follow it.
                m_cirBuf.Reset();
            }
            return repRet;
        }

        /// <summary>
        /// 0x1B 0xE3 becomes 0xF8 and 0x1B 0x00 becomes 0x1B, so F8 01 1B E3 F8 gives F8 01 F8 F8;
        /// the output is shorter than the input by one byte per 0x1B. Without escapes the same
        /// array is returned, and any other code after 0x1B throws FormatException out of
        /// NextReport.
        /// </summary>
        private byte[] m_Unescape(byte[] arrData) {
            int iFindCount = 0;
            foreach (byte b in arrData) {
                if (b == 0x1b) {
                    iFindCount++;
                }
            }
            byte[] arrRet = arrData;
            if (iFindCount != 0) {
                arrRet = new byte[arrData.Length - iFindCount];
                bool blnNext = false;
                int iRet = 0;
                foreach (byte b in arrData) {
                    if (blnNext) {
                        if (b == 0xe3) {
                            arrRet[iRet++] = 0xf8;
                        } else if (b == 0x00) {
                            arrRet[iRet++] = 0x1b;
                        } else {
                            throw new FormatException("Invalid escape sequence.");
                        }
                        blnNext = false;
                    } else {
                        if (b == 0x1b) {
                            blnNext = true;
                        } else {
                            arrRet[iRet++] = b;
                        }
                    }
                }
            }
            return arrRet;
        }

        /// <summary>
        /// Holds 1024 bytes and is shared by Write, Reset and NextReport with no locking.
        /// </summary>
        Buffer.Circular m_cirBuf = new Privitix.Buffer.Circular(1024);

    }
}
