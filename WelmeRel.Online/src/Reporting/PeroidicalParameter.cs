/*
 * Abstract base for report periods. It stores a period offset, a time zone and a daily time-of-day
 * window in ticks, and leaves the concrete bounds and the building of shifted copies to
 * subclasses. Previous and Next build neighbouring periods through AddPeriod.
 */
using System;


namespace WelmeRel.Online.Reporting
{
    [System.Xml.Serialization.XmlRootAttribute()]
    public abstract class PeroidicalParameter : ReportParameter
    {
        private int m_iPeriodOffset;
        private Privitix.Localization.TimeZone m_tz;
        /// <summary>
        /// Public fields, so XML serialization writes the time-of-day window as ticks under these
        /// element names.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName="TimeSpanTicksStart")]
        public long m_lTimeSpanStart;
        [System.Xml.Serialization.XmlElement(ElementName = "TimeSpanTicksEnd")]
        public long m_lTimeSpanEnd;
        public abstract PeroidicalParameter AddPeriod(int iOffset);

        public abstract PeroidicalParameter ShiftTimeZone(Privitix.Localization.TimeZone timeZone);

        public abstract DateTime PeriodStart
        {
            get;
        }

        public abstract DateTime PeriodEnd
        {
            get;
        }

        public PeroidicalParameter( TimeSpan tsSpanStart, TimeSpan tsSpanEnd, int iPeriodOffset, Privitix.Localization.TimeZone timeZone)
        {
            m_iPeriodOffset = iPeriodOffset;
            m_tz = timeZone;
            m_lTimeSpanStart = tsSpanStart.Ticks;
            m_lTimeSpanEnd = tsSpanEnd.Ticks;
        }

        protected virtual Privitix.Localization.TimeZone TimeZone
        {
            get { return m_tz; }
        }

        public virtual int PeriodOffset
        {
            get { return m_iPeriodOffset; }
        }

        public TimeSpan TimeOfDayStart
        {
            get { return new TimeSpan(m_lTimeSpanStart); }
        }

        public TimeSpan TimeOfDayEnd
        {
            get { return new TimeSpan(m_lTimeSpanEnd); }
        }

        public virtual PeroidicalParameter Previous()
        {
            return AddPeriod(PeriodOffset - 1);
        }

        public virtual PeroidicalParameter Next()
        {
            return AddPeriod(PeriodOffset + 1);
        }

        /// <summary>
        /// Local time is used only for the time-of-day test, while the bounds are compared in UTC.
        /// Both ends are inclusive, so with the full-day window, 23:59:59.999 still counts.
        /// </summary>
        public virtual bool IsInside(DateTime dtUTC)
        {
            DateTime dt = TimeZone.ToLocalTime(dtUTC);
            return dtUTC <= PeriodEnd && dtUTC >= PeriodStart && dt.TimeOfDay >= TimeOfDayStart && dt.TimeOfDay <= TimeOfDayEnd;  
        }

        public bool IsFullDay
        {
            get
            {
                // True only for the exact window 00:00 to 23:59:59.999; a window ending at
                // 23:59:59 is not full day.
                return (new TimeSpan(m_lTimeSpanStart) == new TimeSpan(0, 0, 0, 000)) && (new TimeSpan(m_lTimeSpanEnd) == new TimeSpan(0, 23, 59, 59, 999)) ? true : false; 
            }
        }

        public override string ToString()
        {
            return String.Format("{0} -> {1}", PeriodStart, PeriodEnd);
        }
    }
}
