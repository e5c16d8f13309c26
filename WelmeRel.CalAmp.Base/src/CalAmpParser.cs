/*
 * Static helpers that read big-endian integers and times at a given offset and format ID bytes as
 * hex; CalAmpLMU.Parse uses them to walk a report, and ParseReport is the entry point. Each
 * numeric reader reverses its bytes in place on little-endian hosts, reads them with BitConverter,
 * then reverses them back. The array therefore ends unchanged but is modified while the call runs.
 */
using System;
using System.Text;

namespace WelmeRel.CalAmp.Base
{
    public class CalAmpParser
    {
        public static DateTime ParseDateTime(byte[] arrData, int iIndex)
        {
            // The data is big endian so the bytes are reversed on little endian hosts
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrData, iIndex, 4);
            }

            // The four bytes are unsigned seconds after the Unix epoch, so a raw 3600 gives one
            // hour past it.
            UInt32 iSeconds = BitConverter.ToUInt32(arrData, iIndex);

            DateTime dtEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dtEpoch = dtEpoch.AddSeconds(iSeconds);

            // Reverse back
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrData, iIndex, 4);
            }

            return dtEpoch;
        }

        public static int ParseInt16(byte[] arrData, int iStartIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrData, iStartIndex, 2);
            }

            // Bytes 0xFF 0x9C read as -100 here but as 65436 in ParseUInt16.
            int iResult = BitConverter.ToInt16(arrData, iStartIndex);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrData, iStartIndex, 2);
            }
            return iResult;
        }

        public static int ParseUInt16(byte[] arrData, int iStartIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrData, iStartIndex, 2);
            }
            int iResult = BitConverter.ToUInt16(arrData, iStartIndex);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrData, iStartIndex, 2);
            }
            return iResult;
        }

        public static int ParseInt32(byte[] arrData, int iStartIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrData, iStartIndex, 4);
            }

            Int32 iResult = BitConverter.ToInt32(arrData, iStartIndex);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrData, iStartIndex, 4);
            }


            return iResult;
        }

        public static UInt32 ParseUInt32(byte[] arrData, int iStartIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrData, iStartIndex, 4);
            }
            UInt32 iResult = BitConverter.ToUInt32(arrData, iStartIndex);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrData, iStartIndex, 4);
            }
            return iResult;
        }


        public static int ParseBCD(byte bteData)
        {
            // Decodes one packed decimal byte: 0x37 gives 7 + 3 * 10 = 37.
            return (bteData & 0xF) + (bteData >> 4) * 10;
        }

        public static string ParseBCDString(byte[] arrData, int iStartIndex, int iLength)
        {
            StringBuilder sbResult = new StringBuilder();

            for (int i = 0; i < iLength; i++)
                sbResult.Append(arrData[i + iStartIndex].ToString("X").PadLeft(2, '0'));

            return sbResult.ToString();
        }

        /// <summary>
        /// Equivalent to constructing CalAmpLMU directly: the result is never null, and bytes that
        /// cannot be parsed raise FormatException.
        /// </summary>
        public static CalAmpLMU ParseReport(byte[] arrData)
        {
            return new CalAmpLMU(arrData);
        }
    }
}
