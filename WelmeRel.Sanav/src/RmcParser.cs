using System;
using Privitix.Nmea;
using System.IO.Ports;
using System.Timers;
using Privitix.Geo;
using Privitix.Nmea.Command;
using System.Net.Sockets;
using Privitix.Serialization;


namespace WelmeRel.Sanav
{
    /// <summary>
    /// Accepts a line only if it can be turned into an RMC sentence. The line is wrapped as
    /// "$...\r\n" and fed to an inner NMEA parser. Lines are cut as OldNmeaParser cuts them, at
    /// the checksum, so the report fields after it stay in the buffer (ReadBuffer).
    /// </summary>
    public class RmcParser : OldNmeaParser
    {
        Sentence m_rmc = null;
        Parser m_parser = new OldNmeaParser();

        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            // Returns the sentence kept by the last successful ValidateSentence call. This relies
            // on validation running first for the same bytes.
            return m_rmc;
        }

        protected override bool ValidateSentence(byte[] arrData)
        {
            // Reset so that a failed validation never leaves an earlier RMC in place.
            m_rmc = null;
            m_parser.Write("$");
            m_parser.Write(arrData);
            m_parser.Write("\r\n");
            
            Sentence sentence = m_parser.NextSentence();
            
            try
            {
                RMC rmc = new RMC(sentence);
                m_rmc = sentence;
            }
            catch (Exception)
            {
                //We could not convert the sentence to a RMC sentence. Fail.
            }
            
            // Anything the RMC constructor rejects gives false.
            return m_rmc != null;
        }

    }
}
