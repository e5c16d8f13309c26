/*
 * Builds outgoing command sentences for units on top of SentenceBuilder, with no checksum, no
 * UTF-8 escaping and '=' as the delimiter after the first field. The static helper formats times
 * in the same digit layout that the parsers read.
 */
using System;
using Privitix.Nmea;

namespace WelmeRel.CydaTro
{
    public class CydaTroBuilder : SentenceBuilder
    {
        static byte[] m_arrDelimiter = new byte[] { 0x3D }; // Equal sign

        #region Conversion methods

        /// <summary>
        /// Produces yyyyMMddHHmmss with no conversion, so callers must pass UTC. Month 3 and day 5
        /// become "03" and "05"; the year is not padded.
        /// </summary>
        public static string BuildCydaTroDateTime(DateTime dtUTC)
        {
            return dtUTC.Year.ToString() + dtUTC.Month.ToString().PadLeft(2, '0') + dtUTC.Day.ToString().PadLeft(2, '0') + dtUTC.Hour.ToString().PadLeft(2, '0') + dtUTC.Minute.ToString().PadLeft(2, '0') + dtUTC.Second.ToString().PadLeft(2, '0');
        }

        #endregion

        #region Commands

        public void SetATCommand(string strCommand)
        {
            // Adds the "AT$" prefix and passes the result to the single-string SetCommand.
            SetCommand("AT$" + strCommand);
        }

        /// <summary>
        /// Joins prefix, command and tag with '+'; a null tag drops the last '+' and the tag.
        /// </summary>
        public void SetCommand(string strPrefix, string strCommand, string strTag)
        {
            string strAllCommand = null;

            if (strTag != null)
            {
                strAllCommand = strPrefix + "+" + strCommand + "+" + strTag;
            }
            else
            {
                strAllCommand = strPrefix + "+" + strCommand;
            }

            SetCommand(strAllCommand);            
        }

        #endregion

        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            return new CydaTroSentence(arrSentence);
        }

        protected override bool HasChecksum()
        {
            return false;
        }

        protected override bool EscapeUTF8
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Only field 0 is followed by '='; later fields use the base delimiter.
        /// </summary>
        protected override byte[] GetDelimiter(int iFieldIndex)
        {
            if (iFieldIndex == 0)
            {
                return m_arrDelimiter;
            }
            else 
            {
                return base.GetDelimiter(iFieldIndex);
            }
        }
    }
}
