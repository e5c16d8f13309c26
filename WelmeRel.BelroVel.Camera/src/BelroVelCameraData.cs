/*
 * Decodes the camera's text picture packets into their fixed-position fields and binary payloads.
 * IsPictureBase screens a sentence, and the sequence field picks the subclass. Sequence "001" is a
 * header packet that carries a timestamp, a position and the first payload chunk; any other
 * sequence is a plain data chunk. Each class parses in ParseSentence, with derived classes running
 * the base field parse first, and a parse failure is rethrown as a FormatException wrapping the
 * cause. The parser subclass passes raw bytes to the shared Parser, and its ValidateSentence
 * returns true for any input.
 */
using System;
using Privitix.Nmea;
using System.Globalization;
using Privitix.Geo;
using Privitix.Reflection;

namespace WelmeRel.BelroVel.Camera
{
    /// <summary>
    /// Holds the header fields shared by every picture packet; instances only parse, since
    /// BuildSentence throws.
    /// </summary>
    public class BelroVelPictureBase : NmeaBase
    {
        private int m_iPictureNumber;

        private int m_iTotalPackets;

        private int m_iSequenceNumber;

        private string m_strPrefix = null;

        private string m_strIMEI = null;

        public BelroVelPictureBase(Sentence sen)
            : base(sen)
        {
        }

        public static bool IsPictureBase(Sentence sen)
        {
            // A picture packet needs at least 30 characters, the "$V" start and the "#\r\n" end;
            // the length check also guarantees that offsets 0 to 27 read by ParseSentence exist,
            // including the sequence field at 25.
            return sen != null && sen.ToString() != null && sen.ToString().Length > 29 &&
                sen.ToString().Substring(0, 2) == "$V" &&
                sen.ToString().Substring(sen.ToString().Length - 3, 3) == "#\r\n";
        }

        public string Prefix { get { return m_strPrefix; } }

        public string IMEI { get { return m_strIMEI; } }

        public int PictureNumber { get { return m_iPictureNumber; } }

        public int TotalPackets { get { return m_iTotalPackets; } }

        public int SequenceNumber { get { return m_iSequenceNumber; } }

        protected override Sentence BuildSentence()
        {
            throw new NotSupportedException();
        }

        protected override void ParseSentence(Sentence sentence)
        {
            try
            {
                string str = sentence.ToString();

                // Fixed layout: characters 0-1 are the prefix, 2-16 the IMEI, 17-21 the picture
                // number, 22-24 the total packets and 25-27 the sequence; the payload starts at
                // 28.
                m_strPrefix = str.Substring(0, 2);
                m_strIMEI = str.Substring(2, 15);
                // A non-numeric field makes int.Parse throw, and the catch below wraps that as a
                // FormatException.
                m_iPictureNumber = int.Parse(str.Substring(17, 5));
                m_iTotalPackets = int.Parse(str.Substring(22, 3));
                m_iSequenceNumber = int.Parse(str.Substring(25, 3));
            }
            catch(Exception ex)
            {
                throw new FormatException(string.Format("BelroVelPictureBase could not parse {0}", sentence), ex);
            }
        }
    }

    public class BelroVelPictureData : BelroVelPictureBase
    {
        private byte[] m_arrPictureData = null;

        public BelroVelPictureData(Sentence sen)
            : base(sen)
        {
        }

        public static bool IsPictureData(Sentence sen)
        {
            // A picture packet whose sequence field is not "001" is a data chunk, the exact
            // complement of IsPictureHeaderData.
            return IsPictureBase(sen) && sen.ToString().Substring(25, 3) != "001";
        }

        public byte[] PictureData { get { return m_arrPictureData; } }

        protected override void ParseSentence(Sentence sentence)
        {
            base.ParseSentence(sentence);

            try
            {
                byte[] arrSentence = sentence.ToByteArray();

                // The payload is everything between the 28 header bytes and the 3-byte "#\r\n"
                // trailer, read from the byte form of the sentence; for example, a 100-byte
                // sentence yields 100 - 28 - 3 = 69 bytes.
                int iPictureDataLen = arrSentence.Length - 28 - 3;

                m_arrPictureData = new byte[iPictureDataLen];
                System.Buffer.BlockCopy(arrSentence, 28, m_arrPictureData, 0, iPictureDataLen);
            }
            catch (Exception ex)
            {
                throw new FormatException(string.Format("BelroVelPictureData could not parse {0}", sentence), ex);
            }
        }
    }

    public class BelroVelPictureHeaderData : BelroVelPictureBase
    {
        private TrackPoint m_trackpoint = null;
        private byte[] m_arrPictureData = null;

        public BelroVelPictureHeaderData(Sentence sen)
            : base(sen)
        {
        }

        public static bool IsPictureHeaderData(Sentence sen)
        {
            // Sequence "001" marks the header packet, the only kind that carries time and
            // position.
            return IsPictureBase(sen) && sen.ToString().Substring(25, 3) == "001";
        }

        public TrackPoint Trackpoint { get { return m_trackpoint; } }

        public byte[] PictureData { get { return m_arrPictureData; } }

        protected override void ParseSentence(Sentence sentence)
        {
            base.ParseSentence(sentence);

            try
            {
                string str = sentence.ToString();

                // parse date

                DateTime dtmpUTC = DateTime.ParseExact(str.Substring(28, 12), "yyMMddHHmmss", CultureInfo.InvariantCulture);
                // The 12 characters at 28-39 are read as yyMMddHHmmss and then only marked as UTC,
                // with no conversion of the value.
                dtmpUTC = DateTime.SpecifyKind(dtmpUTC, DateTimeKind.Utc);

                // parse position

                string strLat = str.Substring(40, 4) + "." + str.Substring(44, 4);
                string strNS = str.Substring(48, 1);
                string strLong = str.Substring(49, 5) + "." + str.Substring(54, 4);
                string strWE = str.Substring(58, 1);

                // Both coordinates are built by inserting a dot into fixed digits: latitude from
                // characters 40-47 with its N/S letter at 48, longitude from 49-57 with its W/E
                // letter at 58.
                double dLat = Parser.ParseNmeaCoordinate(strLat, strNS);
                double dLong = Parser.ParseNmeaCoordinate(strLong, strWE);

                // A fix is treated as invalid only when both coordinate strings are all zeros,
                // "0000.0000" and "00000.0000"; the processor records a track point only for a
                // valid fix.
                bool bValid = !(strLat == "0000.0000" && strLong == "00000.0000");

                // Position takes longitude first, then latitude.
                m_trackpoint = new TrackPoint(new Position(dLong, dLat), null, dtmpUTC, bValid);

                byte[] arrSentence = sentence.ToByteArray();

                // The header payload starts at 59, after the 28 common characters and 31 time and
                // position characters, and stops before the 3-byte trailer.
                int iPictureDataLen = arrSentence.Length - 59 - 3;

                m_arrPictureData = new byte[iPictureDataLen];
                System.Buffer.BlockCopy(arrSentence, 59, m_arrPictureData, 0, iPictureDataLen);
            }
            catch (Exception ex)
            {
                throw new FormatException(string.Format("BelroVelPictureHeaderData could not parse {0}", sentence), ex);
            }
        }
    }

    public class BelroVelPictureParser : Parser
    {
        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            return base.CreateSentence(arrSentence);
        }

        /// <summary>
        /// Every byte sequence is accepted here without a check.
        /// </summary>
        protected override bool ValidateSentence(byte[] arrData)
        {
            return true;
        }

        protected override bool IgnoreRepeatedStartPrefix { get { return true; } }
    }
}
