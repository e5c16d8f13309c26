using System;
using System.Xml.Serialization;

namespace Privitix.Scheduling.Triggers
{
    /// <summary>
    /// Provides a time based trigger, that will generate events within an interval. I.e. if you wand an event
    /// to be triggered every 5 seconds, the interval should be five seconds.
    /// </summary>
    public class IntervalTrigger : CronTrigger
    {
        
        [XmlElement("InitDate")]
        public DateTime m_dtTrigger;

        private DateTime _dtInit;

        private int m_iInterval;

        /// <summary>
        /// Used by XmlSerializer; the interval is not written to XML, so a reloaded trigger has an
        /// interval of zero.
        /// </summary>
        public IntervalTrigger() : base(1, false) { }

        public IntervalTrigger(int iInterval, DateTime dtStartAt, int iPeriodOffset, bool bRepeat)
            : base(iPeriodOffset, bRepeat)
        {
            this.m_iInterval = iInterval;
            // The first trigger is one interval after the start, e.g. 5000 ms after 12:00:00 gives
            // 12:00:05.
            this.m_dtTrigger = dtStartAt.AddMilliseconds(iInterval);
        }

        public override DateTime TriggerTime
        {
            get { return m_dtTrigger; }
        }

        protected override IScheduleTrigger AddPeriod(int iOffset)
        {
            // The next trigger starts from this trigger's time, so each step adds one interval no
            // matter what the offset is.
            return new IntervalTrigger(m_iInterval, m_dtTrigger, iOffset, Repeat);
        }

        public int Interval
        {
            get { return m_iInterval; }
            set { m_iInterval = value; }
        }       
    }
}
