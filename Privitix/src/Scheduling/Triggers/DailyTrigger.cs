/*
 * Fires once a day at a fixed time, counted in whole days from a start date. TriggerTime is the
 * start date plus Offset days plus the hours, minutes and seconds, and Next builds a copy with the
 * offset raised by one.
 */
using System;

using System.Xml.Serialization;

namespace Privitix.Scheduling.Triggers
{
    public class DailyTrigger : CronTrigger
    {
        protected int m_iHours = 0;
        protected int m_iMinutes = 0;
        protected int m_iSeconds = 0;

        /// <summary>
        /// Only the date part is kept, at midnight, so the time of day comes solely from the hour,
        /// minute and second fields.
        /// </summary>
        protected DateTime m_initDate;

        /// <summary>
        /// XmlSerializer stores only Hours, Minutes, Seconds and Repeat. A reloaded trigger
        /// therefore starts from the current UTC date with offset 0.
        /// </summary>
        public DailyTrigger() : this(DateTime.UtcNow, 0, 0, 0, 0, true)
        {
        }

        public DailyTrigger(int iHour, int iMinute, int iSecond, int iPeriodOffset, bool bRepeat)
            : this(DateTime.UtcNow, iHour, iMinute, iSecond, iPeriodOffset, bRepeat)
        {
        }
        
        public DailyTrigger(DateTime dateInit, int iHour, int iMinute, int iSecond, int iPeriodOffset, bool bRepeat)
            : base(iPeriodOffset, bRepeat)
        {
            m_iHours = iHour;
            m_iMinutes = iMinute;
            m_iSeconds = iSecond;
            m_initDate = dateInit.Date;
        }

        protected override IScheduleTrigger AddPeriod(int iOffset)
        {
            return new DailyTrigger(m_initDate, m_iHours, m_iMinutes, m_iSeconds, iOffset, this.Repeat);
        }

        /// <summary>
        /// Gets the time of trigger event.
        /// </summary>
        public override DateTime TriggerTime
        {
            // With offset 2 and the time 14:30:00, this gives midnight of the start date plus two
            // days, plus 14:30. TimeSpan also accepts out-of-range parts, so an hour of 25 rolls
            // into the following day.
            get { return m_initDate.AddDays(Offset).Add(new TimeSpan(m_iHours, m_iMinutes, m_iSeconds)); }
        }

        public int Hours
        {
            get { return m_iHours; }
            set { m_iHours = value; }
        }

        public int Minutes
        {
            get { return m_iMinutes; }
            set { m_iMinutes = value; }
        }

        public int Seconds
        {
            get { return m_iSeconds; }
            set { m_iSeconds = value; }
        }
    }
}
