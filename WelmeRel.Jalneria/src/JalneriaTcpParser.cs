/*
 * Frames and checks incoming Jalneria binary sentences and decodes their fixed fields. The parser
 * splits the stream on "$$" or "@@" and CR LF, keeps only frames whose trailing CRC matches, and
 * wraps them as JalneriaTcpSentence. CreateBase then picks the message class by command. The
 * static helpers read big-endian integers and the packed decimal device ID.
 */
using Privitix.Buffer.CRC;
using System.Text;
using Privitix.Nmea;

namespace WelmeRel.Jalneria
{
    public class JalneriaTcpParser : Parser
    {
        public static int ParseJalneriaUint16(byte[] arrData, int iStart)
        {
            return ((int)(arrData[iStart]) << 8) + (int)arrData[iStart + 1];
        }

        public static int ParseJalneriaInt32(byte[] arrData, int iStart)
        {
            // Big-endian; a first byte of 0x80 or above yields a negative int.
            return ((int)(arrData[iStart]) << 24) + ((int)(arrData[iStart + 1])<<16) + ((int)(arrData[iStart + 2]) << 8) + (int)arrData[iStart + 3];
        }

        public static string ParseJalneriaID(byte[] arrData, int iStart)
        {
            StringBuilder sb = new StringBuilder();

            // Seven bytes hold up to 14 digits, high nybble first. Nybbles from 10 to 15 are
            // skipped, so 0x12 followed by 0xFF bytes decodes to "12".
            for (int i = 0; i < 7; ++i)
            {
                int iHighNybble = arrData[iStart + i] >> 4;
                if (iHighNybble < 10) //Only 10 numbers allowed, 0..9
                    sb.Append(iHighNybble);
                int iLowNybble = arrData[iStart + i] &0x0F;
                if (iLowNybble< 10)
                    sb.Append(iLowNybble);
            }
            return sb.ToString();
        }

        public JalneriaTcpParser()
            : base(new string[] {"$$", "@@"}, "\r\n") { }

        protected override bool IgnoreRepeatedStartPrefix
        {
            get
            {
                return true;
            }
        }
        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            return new JalneriaTcpSentence(arrSentence);
        }
        protected override bool ValidateSentence(byte[] arrData)
        {
            bool bRet = false;
            // Null frames and frames of eight bytes or fewer are rejected. Otherwise, the
            // CRC-CCITT over all bytes before the last four has to equal the big-endian value in
            // the two bytes before CR LF.
            if (arrData != null && arrData.Length > 8)
            {
                int iLength = ParseJalneriaUint16(arrData, arrData.Length - 4);
                CrcCCITT crc = new CrcCCITT();
                //Skip the the CRC TAIL itself
                ushort iCRC = crc.Calc(arrData, 0, arrData.Length - 4);
                //The checksum is in this case calced from 36 to DATA=END
                
                bRet = iCRC == iLength;
            }
            return bRet;
        }

        public static JalneriaTcpBase CreateBase(JalneriaTcpSentence sen)
        {
            JalneriaTcpBase jalneriaSentence = null;
            // The checks run in order: login, report, alarms, then read-logged-data. A command
            // that matches none of them returns null.
            if (JalneriaTcpLogin.IsLogin(sen))
            {
                jalneriaSentence = new JalneriaTcpLogin(sen);
            }
            else if (JalneriaTcpReport.IsReport(sen))
            {
                jalneriaSentence = new JalneriaTcpReport(sen);
            }
            else if (JalneriaTcpAlarms.IsAlarms(sen))
            {
                jalneriaSentence = new JalneriaTcpAlarms(sen);
            }
            else if (JalneriaTcpReadLoggedData.IsReadLoggedData(sen))
            {
                jalneriaSentence = new JalneriaTcpReadLoggedData(sen);
            }
            return jalneriaSentence;
        }

    }
}
