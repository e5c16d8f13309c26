/*
 * Defines a fixed report period between two dates. The period offset, multiplied by the period's
 * length, shifts that window forward or back. PeriodStart and PeriodEnd treat the shifted ticks as
 * local time in the parameter's time zone and convert them to UTC. ShiftTimeZone and AddPeriod
 * return new instances and leave this one unchanged.
 */
using System;
using Privitix.Serialization;

namespace WelmeRel.Online.Reporting
{
    [System.Xml.Serialization.XmlRootAttribute()]
    [SerializeAttribute()]
    public class CustomPeriodParameter : DaysInWeekPeriodicalParameter
    {
        
        [System.Xml.Serialization.XmlElement()]
        public DateTime m_dtStart;

        [System.Xml.Serialization.XmlElement()]
        public DateTime m_dtEnd;
        TimeSpan m_tsPeriodLength;
        
        public CustomPeriodParameter()
            : this(DateTime.MinValue, DateTime.MaxValue, DaysInWeek.All)
        { }

        public CustomPeriodParameter(DateTime dtStart, DateTime dtEnd, DaysInWeek days)
            : this(dtStart, dtEnd, new TimeSpan(0,0,0,000), new TimeSpan(0, 23, 59, 59, 999), days, 0, new Privitix.Localization.TimeZone())
        {
        }


        public CustomPeriodParameter(DateTime dtStart, DateTime dtEnd, TimeSpan tsSpanStart, TimeSpan tsSpanEnd, DaysInWeek days, int iPeriodOffset, Privitix.Localization.TimeZone timeZone)
            : base(tsSpanStart, tsSpanEnd, days, iPeriodOffset, timeZone)
        {
            // Rejects zero-length or reversed periods; the default MinValue to MaxValue range
            // passes.
            if (dtStart > dtEnd || dtStart == dtEnd)
            {
                throw new ArgumentException("Period End must be later than Period Start.");
            }
            // Only the Kind becomes Utc; the ticks stay exactly as given.
            m_dtStart = new DateTime(dtStart.Ticks, DateTimeKind.Utc);
            m_dtEnd = new DateTime(dtEnd.Ticks, DateTimeKind.Utc);
            m_tsPeriodLength = new TimeSpan(m_dtEnd.Ticks - m_dtStart.Ticks);
            // Example: 1 Jan 00:00 to 1 Jan 23:59:59.999 gives 23:59:59.999, which becomes one
            // day, so offset 1 starts exactly at 2 Jan 00:00.
            if (m_tsPeriodLength == new TimeSpan(0, 23, 59, 59, 999))
            {
                //End date at midnight. This most likely means that the person who created the period forgot about the seconds.
                //We expand the length of the period to accommodate
                m_tsPeriodLength = new TimeSpan(1, 0, 0, 0);
            }
        }

        public override PeroidicalParameter ShiftTimeZone(Privitix.Localization.TimeZone timeZone)
        {
            return new CustomPeriodParameter(m_dtStart, m_dtEnd, TimeOfDayStart, TimeOfDayEnd, Days, PeriodOffset, timeZone);
        }

        public override PeroidicalParameter AddPeriod(int iOffset)
        {
            return new CustomPeriodParameter(m_dtStart, m_dtEnd, TimeOfDayStart, TimeOfDayEnd, Days, iOffset, TimeZone);
        }

        [SerializeAttribute()]
        public override DateTime PeriodStart
        {
            get 
            {
                // If the shifted start would pass DateTime.MaxValue, the result is pinned one
                // period length before MaxValue, with no time zone conversion.
                if( PeriodOffset * m_tsPeriodLength.Ticks + m_dtStart.Ticks <= DateTime.MaxValue.Ticks)
                    return TimeZone.ToUniversalTime(new DateTime(m_dtStart.Add(new TimeSpan(m_tsPeriodLength.Ticks * PeriodOffset)).Ticks, DateTimeKind.Local));
                else
                    return DateTime.MaxValue.Add(new TimeSpan(m_tsPeriodLength.Ticks * -1));
            }
        }

        [SerializeAttribute()]
        public override DateTime PeriodEnd
        {
            get
            {
                // The same guard for the end, which is pinned at DateTime.MaxValue.
                if( PeriodOffset * m_tsPeriodLength.Ticks + m_dtEnd.Ticks <= DateTime.MaxValue.Ticks)
                    return TimeZone.ToUniversalTime(new DateTime(m_dtEnd.Add(new TimeSpan(m_tsPeriodLength.Ticks * PeriodOffset)).Ticks, DateTimeKind.Local));
                else
                    return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Builds a new widest-range instance on each access.
        /// </summary>
        public static PeroidicalParameter MaxValue
        {
            get
            {
                return new CustomPeriodParameter(DateTime.MinValue, DateTime.MaxValue, DaysInWeek.All);
            }
        }
    }
}
