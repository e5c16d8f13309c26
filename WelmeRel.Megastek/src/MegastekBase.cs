using System;
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.Megastek
{
    /// <summary>
    /// Base of parsed Megastek sentences: the device IMEI, one track point and its status values.
    /// Sentences are only parsed, never built.
    /// </summary>
    public abstract class MegastekBase : NmeaBase
    {
        private string m_strIMEI = null;
        private TrackPoint m_tp = null;
        private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

        protected MegastekBase(MegastekSentence sen)
            : base(sen)
        {
        }

        public string IMEI
        {
            get { return m_strIMEI; }
        }

        protected void SetIMEI(string strIMEI)
        {
            m_strIMEI = strIMEI;
        }

        public TrackPoint TrackPoint
        {
            get { return m_tp; }
        }

        protected void SetTrackPoint(TrackPoint tp)
        {
            m_tp = tp;
        }

        public Dictionary<string, object> Status
        {
            get { return m_dicStatus; }
        }

        /// <summary>
        /// A repeated name overwrites the earlier value.
        /// </summary>
        protected void AddStatus(string strName, object oValue)
        {
            m_dicStatus[strName] = oValue;
        }

        protected override Sentence BuildSentence()
        {
            throw new NotImplementedException("MegastekBase.BuildSentence() The method or operation is not implemented.");
        }
    }
}
