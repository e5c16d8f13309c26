using System.Collections.Generic;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// Base of the parsed CydaTro ASCII sentences ($RP, OK, ER, MMSG): the subclass reads the
    /// sentence in ParseSentence (called from the constructor) into a track point, status values
    /// and one-wire sensor readings.
    /// </summary>
    public abstract class CydaTroBase : NmeaBase
    {
        private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();
        private Dictionary<string, double> m_dicOneWire = new Dictionary<string, double>();
        private TrackPoint m_tp = null;

        protected CydaTroBase(CydaTroSentence sentence) : base(sentence)
        {
        }

        /// <summary>
        /// The position of the sentence, null when it carries none.
        /// </summary>
        public virtual TrackPoint TrackPoint
        {
            get { return m_tp; }
        }

        public virtual Dictionary<string, object> Status
        {
            get { return m_dicStatus; }
        }

        /// <summary>
        /// The status values set while parsing, also where Status is closed to callers (the
        /// device definition copies them for $RP).
        /// </summary>
        internal Dictionary<string, object> StatusValues
        {
            get { return m_dicStatus; }
        }

        /// <summary>
        /// One-wire sensor readings by sensor ID, as sent (tenths of a degree).
        /// </summary>
        public Dictionary<string, double> OneWire
        {
            get { return m_dicOneWire; }
        }

        protected void SetTrackPoint(TrackPoint tp)
        {
            m_tp = tp;
        }

        /// <summary>
        /// A later value for the same name replaces the earlier one.
        /// </summary>
        protected void SetStatus(string strName, object oValue)
        {
            m_dicStatus[strName] = oValue;
        }

        protected void AddOneWire(string strSensorID, double dValue)
        {
            m_dicOneWire[strSensorID] = dValue;
        }
    }
}
