using System;

namespace WelmeRel.Online.Reporting
{
    public abstract class DaysInWeekPeriodicalParameter : PeroidicalParameter
    {
        DaysInWeek m_Days;

        public DaysInWeekPeriodicalParameter(TimeSpan tsSpanStart, TimeSpan tsSpanEnd, DaysInWeek days, int iPeriodOffset, Privitix.Localization.TimeZone timeZone) : base(tsSpanStart, tsSpanEnd, iPeriodOffset, timeZone) 
        {
            m_Days = days;
        }

        [System.Xml.Serialization.XmlElement()]
        public DaysInWeek Days
        {
            get { return m_Days; }
            set { m_Days = value; }
        }

        /// <summary>
        /// Checks if given DateTime belongs to this period.
        /// Problem to solve:
        /// 1. the time period is from 21:00 to 24:00
        /// 2. the days of week is Thursday
        /// Invoke this function with dtUTC of Friday at midnight, which is not a valid day in the peroid, but it has the time of day within the [start, end).
        /// The results should be false because Friday is not a valid day.
        /// </summary>
        public override bool IsInside(System.DateTime dtUTC)
        {
            // Both the date range with time-of-day window and the weekday mask must match, so a
            // matching hour on an excluded day is rejected.
            return base.IsInside(dtUTC) && IsInWeekDays(dtUTC);
        }

        public virtual bool IsInWeekDays(System.DateTime dtUTC)
        {
            DateTime dt = TimeZone.ToLocalTime(dtUTC);

            int iDay = (int)dt.DayOfWeek;
            // .NET numbers Sunday as 0, and it is remapped to 7 so that Monday to Sunday map to 1
            // to 7.
            iDay = (iDay == 0) ? 7 : iDay;

            // Monday sets bit 1 and Sunday sets bit 7, so bit 0 of Days is never tested.
            int iValue = 1 << iDay; // See definition of DayInWeek for days a Mon = 1, Sun = 7
            return (iValue & (int)Days) != 0;
        }
    }
}
