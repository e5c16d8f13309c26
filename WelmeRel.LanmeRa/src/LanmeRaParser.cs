/*
 * Frames LanmeRa text reports from incoming bytes, wraps each frame as a LanmeRaSentence and maps
 * a sentence to the matching LanmeRaBase report type. Write buffers each chunk in the base parser
 * and, on its first call per instance, inspects the second comma field to clear the extra-zero
 * flag. Callers pull sentences from the base parser and pass each one to CreateBase, which returns
 * the first report type whose check matches, or null.
 */
using System;
using System.Text;
using Privitix.Nmea;
using System.Net.Sockets;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// Parser for comma-separated LanmeRa reports that may insert one zero byte ahead of the data
    /// for the first writes of a session.
    /// </summary>
    public class LanmeRaParser : Parser
    {
        /// <summary>
        /// While true, Write appends one zero byte after each chunk; once cleared it stays false.
        /// </summary>
        bool m_bAddZero;
        /// <summary>
        /// Makes the GL check run on the first Write of this parser instance only.
        /// </summary>
        bool m_bGLcheckMade;

        /// <summary>
        /// Messages run from '+' ("+RESP:", "+BUFF:", "+ACK:", "+GTHBD") to the '$' terminator, or to CR LF
        /// when no '$' is buffered.
        /// </summary>
        public LanmeRaParser()
            : base(new string[] { "+" }, new string[] { "$", "\r\n" })
        {
        }
        
        /// <summary>
        /// Parses the date time as it is defined in the SENSOR manual
        /// </summary>
        public static DateTime ParseLanmeRaDateTime(String strDateTime)

        {
            // Reads fixed positions: year 0-3, month 4-5, day 6-7, hour 8-9, minute 10-11, second
            // 12-13, and ignores anything after them. Fewer than 14 characters make Substring
            // throw, non-digits make Int32.Parse throw, and an impossible date makes the DateTime
            // constructor throw.
            int iYear = Int32.Parse(strDateTime.Substring(0, 4));
            int iMonth = Int32.Parse(strDateTime.Substring(4, 2));
            int iDay = Int32.Parse(strDateTime.Substring(6, 2));
            int iHourUTC = Int32.Parse(strDateTime.Substring(8, 2));
            int iMinuteUTC = Int32.Parse(strDateTime.Substring(10, 2));
            int iSecondUTC = Int32.Parse(strDateTime.Substring(12, 2));

            // The fields are taken as UTC as they stand; no offset is applied.
            DateTime dtUTC = new DateTime(iYear, iMonth, iDay, iHourUTC, iMinuteUTC, iSecondUTC, DateTimeKind.Utc);

            return dtUTC;
        }

        public override int Write(byte[] arrData, int iStartIndex, int iLength)
        {
            // Buffers the chunk first, so any extra zero comes after it; the count returned is the
            // base result and excludes that zero.
            iLength = base.Write(arrData, iStartIndex, iLength);

            // only check if GL is used once per session
            if (!m_bGLcheckMade)
            {
                m_bGLcheckMade = true;

                // check if it is a GL modem
                string str = Encoding.ASCII.GetString(arrData);
                // Splits the whole arrData on commas; e.g. "+X,abcdef,..." gives strSubSet[1] =
                // "abcdef", which has six characters and so clears the zero flag.
                string[] strSubSet = str.Split(new char[] { ',' });
                if (strSubSet.Length >= 2 && strSubSet[1].Length == 6)
                {
                    m_bAddZero = false;
                }
            }

            if (m_bAddZero)
            {
                // The first 0, '$' or CR byte anywhere in arrData clears the flag and ends the
                // scan.
                foreach (byte b in arrData)
                {
                    if (b == 0 || b == (byte) '$' || b == 0x0D)
                    {
                        m_bAddZero = false;            // We'we passed the preamble...
                        break;
                    }
                }
            }

            if (m_bAddZero)
                // Write an additional 0 as GLs indicate the length of the IMEI (14)
                // but Privitix expects 15, as on of the cool new devices exceeds 14.
                base.Write(new byte[1], 0, 1);
            return iLength;
        }

        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            // Each frame becomes a LanmeRaSentence, which LanmeRaProtocol relies on when it casts
            // NextSentence results.
            return new LanmeRaSentence(arrSentence);
        }

        protected override bool ValidateSentence(byte[] arrData)
        {
            // Frames of zero or one byte fail validation.
            return arrData.Length > 1;
        }

        protected override bool IgnoreRepeatedStartPrefix
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Order matters: the checks run as written and the first match is built, with ACK ahead of
        /// every report type; returns null when nothing matches.
        /// </summary>
        public static LanmeRaBase CreateBase(LanmeRaSentence sSen)
        {
            LanmeRaBase b = null;
            try
            {
                if (LanmeRaBase.IsAck(sSen))
                    b = new LanmeRaACK(sSen);
                else if (LanmeRaGTEST.IsGTEST(sSen))
                    b = new LanmeRaGTEST(sSen);
                else if (LanmeRaGTLBC.IsGTLBC(sSen))
                    b = new LanmeRaGTLBC(sSen);
                else if (LanmeRaGTMSA.IsGTMSA(sSen))
                    b = new LanmeRaGTMSA(sSen);
                else if (LanmeRaGTPFA.IsGTPFA(sSen))
                    b = new LanmeRaGTPFA(sSen);
                else if (LanmeRaGTPLA.IsGTPLA(sSen))
                    b = new LanmeRaGTPLA(sSen);
                else if (LanmeRaGTPNA.IsGTPNA(sSen))
                    b = new LanmeRaGTPNA(sSen);
                else if (LanmeRaGTRTL.IsGTRTL(sSen))
                    b = new LanmeRaGTRTL(sSen);
                else if (LanmeRaGTSOS.IsGTSOS(sSen))
                    b = new LanmeRaGTSOS(sSen);
                else if (LanmeRaGTSZI.IsGTSZI(sSen))
                    b = new LanmeRaGTSZI(sSen);
                else if (LanmeRaGTTRI.IsGTTRI(sSen))
                    b = new LanmeRaGTTRI(sSen);
                else if (LanmeRaGTGEO.IsGTGEO(sSen))
                    b = new LanmeRaGTGEO(sSen);
                else if (LanmeRaGTSTT.IsGTSTT(sSen))
                    b = new LanmeRaGTSTT(sSen);
                else if (LanmeRaGTEPN.IsGTEPN(sSen))
                    b = new LanmeRaGTEPN(sSen);
                else if (LanmeRaGTEPF.IsGTEPF(sSen))
                    b = new LanmeRaGTEPF(sSen);
                else if (LanmeRaGTBPL.IsGTBPL(sSen))
                    b = new LanmeRaGTBPL(sSen);
                else if (LanmeRaGTBTC.IsGTBTC(sSen))
                    b = new LanmeRaGTBTC(sSen);
                else if (LanmeRaGTFRI.IsGTFRI(sSen))
                    b = new LanmeRaGTFRI(sSen);
                else if (LanmeRaGTBAT.IsGTBAT(sSen))
                    b = new LanmeRaGTBAT(sSen);
                else if (LanmeRaGTINF.IsGTINF(sSen))
                    b = new LanmeRaGTINF(sSen);
                else if (LanmeRaGTNMR.IsGTNMR(sSen))
                    b = new LanmeRaGTNMR(sSen);
                else if (LanmeRaGTPOR.IsGTPOR(sSen))
                    b = new LanmeRaGTPOR(sSen);
                else if (LanmeRaGTIGN.IsGTIGN(sSen))
                    b = new LanmeRaGTIGN(sSen);
                else if (LanmeRaGTIGF.IsGTIGF(sSen))
                    b = new LanmeRaGTIGF(sSen);
                else if (LanmeRaGTDIS.IsGTDIS(sSen))
                    b = new LanmeRaGTDIS(sSen);
                else if (LanmeRaGTSTR.IsGTSTR(sSen))
                    b = new LanmeRaGTSTR(sSen);
                else if (LanmeRaGTCTN.IsGTCTN(sSen))
                    b = new LanmeRaGTCTN(sSen);
                else if (LanmeRaGTERI.IsGTERI(sSen))
                    b = new LanmeRaGTERI(sSen);
                else if (LanmeRaGTMPx.IsGTMPx(sSen))
                    b = new LanmeRaGTMPx(sSen);
            }
            catch (Exception ex)
            {
                // Wraps any failure from a check or constructor in FormatException with the
                // sentence text, keeping the original as inner exception.
                throw new FormatException(string.Format("Could not parse {0}", sSen), ex);
            }

            return b;
        }
    }
}
