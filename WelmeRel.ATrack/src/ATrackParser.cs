/*
 * Splits ATrack byte streams into sentences ending in "\r\n" on top of the base Parser. Write
 * copies each incoming chunk, drops leading zero bytes and verifies the CRC and declared length of
 * messages whose third byte is a comma. It then buffers the bytes, and a failed check throws
 * FormatException before anything is buffered. NextSentence handles leftover bytes, and CreateBase
 * turns a sentence into a report or an AT object. Static helpers parse dates and peek the IMEI
 * from raw data.
 */
using System;
using System.Text;

#region Usings

using Privitix.Nmea;
using System.Globalization;

#endregion

namespace WelmeRel.ATrack
{
    public class ATrackParser : Parser
    {
        #region Members

        /// <summary>
        /// Created on the first message that reaches the CRC check, then reused.
        /// </summary>
        private Crc16 _crc = null;
        /// <summary>
        /// When false, a length mismatch is tolerated, but then the CRC is not checked either.
        /// </summary>
        public bool LengthCheckEnabled = true;

        #endregion

        #region Constructors

        public ATrackParser()
            : base(null, "\r\n")
        {
        }        

        #endregion

        #region Static methods

        /// <summary>
        /// A 14-character field is read as a 4-digit year followed by two digits each for month,
        /// day, hour, minute and second, in UTC. Any other length is taken as seconds since the
        /// Unix epoch, so "3600" gives one hour after it. Non-numeric text makes the parse throw.
        /// </summary>
        public static DateTime ParseATrackDateTime(string strField)
        {
            if (strField.Length == 14)
            {
                return new DateTime(int.Parse(strField.Substring(0, 4)),
                                    int.Parse(strField.Substring(4, 2)),
                                    int.Parse(strField.Substring(6, 2)),
                                    int.Parse(strField.Substring(8, 2)),
                                    int.Parse(strField.Substring(10, 2)),
                                    int.Parse(strField.Substring(12, 2)), DateTimeKind.Utc);
            }
            else
            {
                // Assume seconds from 1970-01-01
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(double.Parse(strField));
            }
        }

        #endregion

        #region Helper methods

        protected override bool NoStartPrefix
        {
            get
            {
                return true;
            }
        }

        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            return new ATrackSentence(arrSentence);
        }

        protected override bool ValidateSentence(byte[] arrData)
        {
            // Sentences of three bytes or fewer are rejected.
            return arrData.Length > 3;
        }

        public static ATrackBase CreateBase(ATrackSentence sen)
        {
            return CreateBase(sen, null);
        }

        /// <summary>
        /// Returns the fifth comma-separated field as ASCII. For "a,b,c,d,123,x" the result is
        /// "123". It returns null if no comma follows that field.
        /// </summary>
        public static string PeekIMEI(byte[] arrData)
        {
            int iColonPos = 0;
            int iFieldIndex = 0;
            int iIMEILength = 0;

            foreach (byte d in arrData)
            {
                if (iFieldIndex == 4)
                {
                    // Compare with length.
                    if (d == ',')
                        return Encoding.ASCII.GetString(arrData, iColonPos, iIMEILength);

                    iIMEILength++;
                }
                else
                {
                    if (d == ',')
                        iFieldIndex++;

                    iColonPos++;
                }
            }

            return null;
        }

        public override int Write(byte[] arrData, int iStartIndex, int iLength)
        {
            byte[] bSlice = new byte[iLength];
            Array.Copy(arrData, iStartIndex, bSlice, 0, iLength);
            byte[] bTrimmed = _TrimNullCharacterStart(bSlice);
            _CheckChecksum(bTrimmed);

            return base.Write(bTrimmed, 0, bTrimmed.Length);
        }

        /// <summary>
        /// Expected layout: two leading bytes, then ",hex checksum,decimal length," and the data.
        /// Buffers with a different third byte, fewer than three commas or unparsable numbers pass
        /// unchecked.
        /// </summary>
        private void _CheckChecksum(byte[] arrData)
        {
            if (arrData == null || arrData.Length <= 2)
                return;

            if (arrData[2] != ',')
                return;

            int iComma1 = 0;
            int iComma2 = 0;
            for (int i = 2; i < arrData.Length; i++)
            {
                if (arrData[i] == ',')
                {
                    if (iComma1 == 0)
                        iComma1 = i;
                    else if (iComma2 == 0)
                        iComma2 = i;
                    else
                    {
                        int iDataStart = i;
                        int checksum = 0;
                        int length = 0;
                        if (int.TryParse(
                                Encoding.ASCII.GetString(arrData, iComma1 + 1, iComma2 - iComma1 - 1),
                                NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out checksum) &&
                            int.TryParse(Encoding.ASCII.GetString(arrData, iComma2 + 1, iDataStart - iComma2 - 1),
                                         NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out length))
                        {
                            // The length counts from the third comma to the end, including that
                            // comma. So for a message ending in ",12,ab" the length field must be
                            // 3.
                            if (length == arrData.Length - iDataStart)
                            {
                                if (_crc == null)
                                    _crc = new Crc16();

                                // The CRC starts at the second comma, so it covers the length
                                // field and everything after it.
                                int calculatedChecksum = _crc.ComputeChecksum(arrData, iComma2);

                                if (calculatedChecksum != checksum)
                                {
                                    throw new FormatException("Checksum error");
                                }
                            }
                            else
                            {
                                if (LengthCheckEnabled)
                                    throw new FormatException("Message has invalid length");
                            }
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the buffer for a sentence and returns it.
        /// </summary>        
        /// <returns>Sentence</returns>
        public override Sentence NextSentence()
        {
            Sentence sentence = base.NextSentence();

            if (sentence == null)
            {
                // When no complete sentence is available, the leftover bytes are discarded with
                // Reset if they end in a zero byte and are longer than one byte. Otherwise they
                // are written back to the buffer.
                byte[] buf = ReadBuffer();

                if (buf != null && buf.Length > 1 && buf[buf.Length - 1] == 0)
                {
                    // In case the start is coming from previous string.
                    Reset();
                }
                else if (buf != null)
                {
                    // Add rest of data to buffer.
                    base.Write(buf);
                }
            }

            return sentence;
        }

        /// <summary>
        /// Removes every leading zero byte. An all-zero chunk becomes an empty array, and a chunk
        /// whose first byte is not zero is returned as the same array.
        /// </summary>
        private static byte[] _TrimNullCharacterStart(byte[] data)
        {
            if (data != null && data.Length > 0 && data[0] == 0)
            {
                int i = 0;
                while (i < data.Length && data[i] == 0)
                    i++;

                byte[] trimmed = new byte[data.Length - i];

                Array.Copy(data, i, trimmed, 0, trimmed.Length);

                return trimmed;
            }

            return data;
        }

        public static ATrackBase CreateBase(ATrackSentence sen,
                                            ReportFormat format)
        {
            ATrackBase retBase = null;

            // The report test runs first, so a sentence matching both becomes a report. A sentence
            // matching neither returns null. format may be null when called through the
            // one-argument overload.
            if (ATrackReport.IsReport(sen))
            {
                retBase = new ATrackReport(sen, format);
            }
            else if (ATrackAT.IsAT(sen))
            {
                retBase = new ATrackAT(sen);
            }

            return retBase;
        }

        #endregion
    }
}
