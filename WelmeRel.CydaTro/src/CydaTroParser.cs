/*
 * Sets up the base Parser for ASCII sentences: CR LF ends each sentence, no start prefix is
 * required, every sentence passes validation, and each one is wrapped as a CydaTroSentence. Also
 * holds the shared date parser for yyyyMMddHHmmss fields.
 */
using System;
using Privitix.Nmea;

namespace WelmeRel.CydaTro
{
    public class CydaTroParser : Parser
    {
        /// <summary>
        /// Report format set on the units (site setting "Format" of the CydaTro namespace).
        /// </summary>
        public enum CydaTroFormat
        {
            Ascii = 0,
            Binary = 1
        }

        /// <summary>
        /// Reads the first 14 characters as yyyyMMddHHmmss in UTC. Any substring, number or range
        /// failure is rethrown as NmeaParserException naming the field text.
        /// </summary>
        public static DateTime ParseCydaTroDateTime(string strField)
        {
            try
            {
                int iYear = int.Parse(strField.Substring(0, 4));
                int iMonth = int.Parse(strField.Substring(4, 2));
                int iDay = int.Parse(strField.Substring(6, 2));

                int iHours = int.Parse(strField.Substring(8, 2));
                int iMinutes = int.Parse(strField.Substring(10, 2));
                int iSeconds = int.Parse(strField.Substring(12, 2));

                return new DateTime(iYear, iMonth, iDay, iHours, iMinutes, iSeconds, DateTimeKind.Utc);
            }
            catch (Exception ex)
            {
                throw new NmeaParserException("Error parsing " + strField, ex);
            }
        }

        /// <summary>
        /// Passes null and "\r\n" to the base constructor.
        /// </summary>
        public CydaTroParser() : base((string[])null, "\r\n") { }

        protected override bool NoStartPrefix
        {
            get
            {
                return true;
            }
        }

        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            return new CydaTroSentence(arrSentence);
        }

        #region Methods

        /// <summary>
        /// Returns true for every framed sentence, so no check happens at this stage.
        /// </summary>
        protected override bool ValidateSentence(byte[] arrData)
        {
            return true;
        }

        #endregion
    }
}
