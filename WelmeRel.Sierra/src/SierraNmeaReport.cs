/*
 * Reads a datagram of NMEA sentences that begins with $DEVID. It keeps the device ID from that
 * sentence and a track point from an RMC sentence. IsDEVID is the cheap prefix test that callers
 * run before constructing a report.
 */
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Geo;
using System.Globalization;

namespace WelmeRel.Sierra
{   
    /// <summary>
    /// Report in NMEA format, starting with a $DEVID sentence
    /// </summary>
    public class SierraNmeaReport
    {
        Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();
        TrackPoint m_tp = null;
        string m_strDEVID = null;
       
        public SierraNmeaReport(byte[] arrData)
        {
            m_Parse(arrData);
        }

        /// <summary>
        /// True only for a non-null array of at least six bytes that starts with the prefix; the
        /// rest of the data is not checked.
        /// </summary>
        public static bool IsDEVID(byte[] arrData)
        {
            // $DEVID
            return (arrData != null && arrData.Length >= 6 &&
                arrData[0] == 0x24 &&
                arrData[1] == 0x44 &&
                arrData[2] == 0x45 &&
                arrData[3] == 0x56 &&
                arrData[4] == 0x49 &&
                arrData[5] == 0x44);
        }

        public string DEVID
        {
            get { return m_strDEVID; }
        }

        public TrackPoint TrackPoint
        {
            get { return m_tp; }
        }

        /// <summary>
        /// Returns the same dictionary instance on every call, and this class adds no entries to
        /// it.
        /// </summary>
        public Dictionary<string, object> Status
        {
            get
            {
                return m_dicStatus;
            }
        }

        void m_Parse(byte[] arrData)
        {
            // A fresh parser is made for each report, so each datagram is parsed on its own.
            Parser parser = new Parser();
            parser.Write(arrData);
            Sentence sentence = null;
            while ((sentence = parser.NextSentence()) != null)
            {
                if (string.Compare(sentence.GetCommand(), "$DEVID", true, CultureInfo.InvariantCulture) == 0)
                {
                    m_strDEVID = sentence.GetField(1);
                }
                else if (RMC.IsRMC(sentence))
                {
                    // With several RMC sentences the last one wins; with none, TrackPoint stays
                    // null.
                    RMC rmc = new RMC(sentence);
                    m_tp = rmc.TrackPoint;
                }                
            }
        }
    }
}
