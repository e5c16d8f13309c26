using System;
using Privitix.Nmea;

namespace WelmeRel.Megastek
{
    /// <summary>
    /// Cuts Megastek sentences out of the stream: each starts with "STX" and ends with ';' (what
    /// follows it up to the next "STX" is dropped), or with CR LF when it has no ';'. The embedded
    /// GPRMC carries its own checksum in the middle of the text, so sentences are not validated.
    /// </summary>
    public class MegastekParser : Parser
    {
        public MegastekParser()
            : base(new string[] { "STX" }, new string[] { ";", "\r\n" })
        {
        }

        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            return new MegastekSentence(arrSentence);
        }

        protected override bool ValidateSentence(byte[] arrData)
        {
            return true;
        }

        /// <summary>
        /// Reads the number at the start of a tag value, so "80%" or "4.12V" give 80 and 4.12; an
        /// empty or missing value gives 0, and a value that does not start with a number throws.
        /// </summary>
        public static double ParseValue(string strValue)
        {
            if (strValue == null)
                return 0;

            int iEnd = 0;
            while (iEnd < strValue.Length && (char.IsDigit(strValue[iEnd]) || strValue[iEnd] == '.' || (iEnd == 0 && strValue[iEnd] == '-')))
                iEnd++;

            if (iEnd == 0 && strValue.Length > 0)
                throw new FormatException(string.Format("Not a number '{0}'", strValue));

            return Parser.ParseNmeaDouble(strValue.Substring(0, iEnd));
        }
    }
}
