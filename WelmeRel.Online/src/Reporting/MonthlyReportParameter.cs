/*
 * A calendar-month report period anchored to the month the instance is built in and moved by whole
 * months through the period offset. Day-of-week filtering comes from the base class.
 */
using System;
using System.Linq;

namespace WelmeRel.Online.Reporting
{
    [System.Xml.Serialization.XmlRootAttribute()]
    public class MonthlyReportParameter : DaysInWeekPeriodicalParameter
    {
        public MonthlyReportParameter()
            : this(new TimeSpan(0, 0, 0, 000), new TimeSpan(0, 23, 59, 59, 999), DaysInWeek.All, 0, new Privitix.Localization.TimeZone())
        {

        }
        public MonthlyReportParameter(DaysInWeek days)
            : this(new TimeSpan(0, 0, 0, 000), new TimeSpan(0, 23, 59, 59, 999), days, 0, new Privitix.Localization.TimeZone())
        {

        }
        public MonthlyReportParameter(TimeSpan tsSpanStart, TimeSpan tsSpanEnd, DaysInWeek days)
            : this(tsSpanStart, tsSpanEnd, days, 0, new Privitix.Localization.TimeZone())
        {

        }

        /// <summary>
        /// Captured at construction, then converted to local time, so the anchor month does not
        /// move later.
        /// </summary>
        private DateTime m_dtInitUtcNow = DateTime.UtcNow;
        public MonthlyReportParameter(TimeSpan tsSpanStart, TimeSpan tsSpanEnd, DaysInWeek days, int iPeriodOffset, Privitix.Localization.TimeZone timeZone)
            : base(tsSpanStart, tsSpanEnd, days, iPeriodOffset, timeZone)
        {
            try
            {
                // Uses the session's time zone; if reading the session throws, the supplied time
                // zone is used instead.
                m_dtInitUtcNow = Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(m_dtInitUtcNow);
            }
            catch
            {
                m_dtInitUtcNow = timeZone.ToLocalTime(m_dtInitUtcNow);
            }
        }

        public override PeroidicalParameter ShiftTimeZone(Privitix.Localization.TimeZone timeZone)
        {
            return new MonthlyReportParameter(TimeOfDayStart, TimeOfDayEnd, Days, PeriodOffset, timeZone);
        }

        public override PeroidicalParameter AddPeriod(int iOffset)
        {
            // A new instance re-reads the current time, so a copy is anchored to the month of this
            // call.
            return new MonthlyReportParameter(TimeOfDayStart, TimeOfDayEnd, Days, iOffset, TimeZone);
        }

        public override DateTime PeriodStart
        {
            get
            {
                // Local midnight on the first day of the anchor month plus PeriodOffset months;
                // built in March with offset -2, it gives 1 January.
                return TimeZone.ToUniversalTime(new DateTime(m_dtInitUtcNow.Year, m_dtInitUtcNow.Month, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(PeriodOffset));
            }
        }

        public override DateTime PeriodEnd
        {
            get
            {
                // The first day of the following month; because base IsInside compares with <=,
                // that exact instant also counts as inside.
                return TimeZone.ToUniversalTime(new DateTime(m_dtInitUtcNow.Year, m_dtInitUtcNow.Month, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(PeriodOffset + 1));
            }
        }
    }
}
