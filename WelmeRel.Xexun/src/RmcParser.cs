/*
 * Validates GPRMC sentences by re-parsing each candidate through a second parser whose checksum is
 * optional, and keeps the result only if an RMC can be built from it. CreateSentence returns that
 * kept sentence, so it relies on ValidateSentence having run first.
 */
using System;
using System.Text;
using Privitix.Nmea;

namespace WelmeRel.Xexun
{
    //$GPRMC,075206,A,5741.0076,N,01159.2879,E,1.89,0.00,250912,,*34

    public class RmcParser : Parser
    {
        private Sentence m_rmc = null;
        private Parser m_parser = null;

        public RmcParser()
            : base(new string[] { "GPRMC" }, new string[] { "*" })
        {
            m_parser = new Parser();
            m_parser.ChecksumMandatory = false;
        }

        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            return m_rmc;
        }

        protected override bool ValidateSentence(byte[] arrData)
        {
            m_rmc = null;
            string msg = System.Text.Encoding.ASCII.GetString(arrData);
            // The '$' prefix and CRLF frame the bytes as a complete NMEA line for the inner
            // parser.
            m_parser.Write("$");
            m_parser.Write(arrData);
            m_parser.Write("\r\n");
            Sentence next = m_parser.NextSentence();

            try
            {
                new Privitix.Nmea.RMC(next);
                m_rmc = next;
            }
            catch (Exception)
            {
            }

            return m_rmc != null;
        }

    }
}
