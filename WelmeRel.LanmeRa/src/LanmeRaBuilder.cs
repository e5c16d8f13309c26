using System;
using System.Globalization;
using System.Text;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// Builds commands and replies to LanmeRa devices: the command (field 0) and the fields
    /// separated by commas, written as they are (no checksum, no escapes), then the postfix,
    /// CR LF unless SetPostFix chose another.
    /// </summary>
    public class LanmeRaBuilder : SentenceBuilder
    {
        private byte[] m_arrPostfix = new byte[] { 0x0D, 0x0A };

        /// <summary>
        /// Date and time as the devices write it, yyyyMMddHHmmss.
        /// </summary>
        public static string BuildLanmeRaDateTime(DateTime dtUTC)
        {
            return dtUTC.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text written after the last field, e.g. "$".
        /// </summary>
        public void SetPostFix(string strPostfix)
        {
            m_arrPostfix = strPostfix != null ? Encoding.ASCII.GetBytes(strPostfix) : null;
        }

        protected override byte[] GetPostfix()
        {
            return m_arrPostfix;
        }

        protected override bool HasChecksum()
        {
            return false;
        }

        protected override bool EscapeUTF8
        {
            get { return false; }
        }

        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            return new LanmeRaSentence(arrSentence);
        }
    }
}
