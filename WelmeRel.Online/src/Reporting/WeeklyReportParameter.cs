/*
 * A seven-day report period that starts on the culture's first day of the week. The anchor time is
 * taken at construction, converted to local time and walked back day by day to that weekday, and
 * PeriodStart is its local midnight. The period offset moves the window by whole weeks. Copies
 * made by AddPeriod and ShiftTimeZone go through the public constructor, so they re-anchor to the
 * current week.
 */
using System;
using System.Linq;

namespace WelmeRel.Online.Reporting
{
    [System.Xml.Serialization.XmlRootAttribute()]
    public class WeeklyReportParameter : DaysInWeekPeriodicalParameter
    {
        public WeeklyReportParameter()
            : this(new TimeSpan(0, 0, 0, 000), new TimeSpan(0, 23, 59, 59,999), 0, new Privitix.Localization.TimeZone(), DaysInWeek.All)
        { 
        }
        public WeeklyReportParameter(DaysInWeek days)
            : this(new TimeSpan(0, 0, 0, 000), new TimeSpan(0, 23, 59, 59, 999), 0, new Privitix.Localization.TimeZone(), days)
        {
        }
        public WeeklyReportParameter(TimeSpan tsSpanStart, TimeSpan tsSpanEnd, DaysInWeek days)
            : this(tsSpanStart, tsSpanEnd, 0, new Privitix.Localization.TimeZone(), days)
        { 
        }
        public WeeklyReportParameter(TimeSpan tsSpanStart, TimeSpan tsSpanEnd, int iPeriodOffset, Privitix.Localization.TimeZone timeZone, DaysInWeek days)
            : this(tsSpanStart, tsSpanEnd, iPeriodOffset, timeZone, days, DateTime.UtcNow)
        { 

        }
        /// <summary>
        /// The initializer value is always replaced by the constructor's dtUtcNow argument.
        /// </summary>
        private DateTime m_dtInitUtcNow = DateTime.UtcNow;
        protected WeeklyReportParameter(TimeSpan tsSpanStart, TimeSpan tsSpanEnd, int iPeriodOffset, Privitix.Localization.TimeZone timeZone, DaysInWeek days, DateTime dtUtcNow)
            : base(tsSpanStart, tsSpanEnd, days, iPeriodOffset, timeZone)
        {
            m_dtInitUtcNow = dtUtcNow;
            // Monday is kept if the session culture cannot be read; any exception there is
            // swallowed.
            DayOfWeek firstDayOfWeek = DayOfWeek.Monday;
            try
            {
                System.Globalization.CultureInfo culture = Privitix.Directory.Session.CurrentSession.Locale.CultureInfo;
                firstDayOfWeek = culture.DateTimeFormat.FirstDayOfWeek;
            }
            catch
            {
            }
            try
            {
               m_dtInitUtcNow =  Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(m_dtInitUtcNow);
            }
            catch
            {
                m_dtInitUtcNow = timeZone.ToLocalTime(m_dtInitUtcNow);
            }
            // Walks back at most six days; a Thursday anchor with Monday as the first day moves
            // back three days.
            while( m_dtInitUtcNow.DayOfWeek != firstDayOfWeek)
                m_dtInitUtcNow = m_dtInitUtcNow.AddDays(-1);
        }

        public override PeroidicalParameter ShiftTimeZone(Privitix.Localization.TimeZone timeZone)
        {
            return new WeeklyReportParameter(TimeOfDayStart, TimeOfDayEnd, PeriodOffset, timeZone, Days);
        }

        public override PeroidicalParameter AddPeriod(int iOffset)
        {
            return new WeeklyReportParameter(TimeOfDayStart, TimeOfDayEnd, iOffset, TimeZone, Days);
        }

        public override DateTime PeriodStart
        {
            get 
            {
                // The offset is added in days, seven per week: offset 2 adds 14 days to the
                // anchor's midnight.
                return TimeZone.ToUniversalTime(new DateTime(m_dtInitUtcNow.Year, m_dtInitUtcNow.Month, m_dtInitUtcNow.Day, 0, 0, 0, DateTimeKind.Local).AddDays(PeriodOffset*7)); 
            }
        }

        public override DateTime PeriodEnd
        {
            // Always seven days after PeriodStart.
            get { return PeriodStart.AddDays(7); }
        }
    }
}
