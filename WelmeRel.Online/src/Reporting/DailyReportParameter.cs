/*
 * A one-day report period anchored to the current date when the instance is built, moved by whole
 * days through the period offset; the end is always one day after the start.
 */
using System;

namespace WelmeRel.Online.Reporting
{
    [System.Xml.Serialization.XmlRootAttribute()]
    public class DailyReportParameter : PeroidicalParameter
    {
        public DailyReportParameter()
            : this(new TimeSpan(0, 0, 0, 000), new TimeSpan(0, 23, 59, 59, 999), 0, new Privitix.Localization.TimeZone())
        {
        }
        public DailyReportParameter(TimeSpan tsSpanStart, TimeSpan tsSpanEnd)
            : this(tsSpanStart, tsSpanEnd, 0, new Privitix.Localization.TimeZone())
        {
        }

        /// <summary>
        /// Captured at construction, so PeriodStart stays on the creation day however long the
        /// object lives.
        /// </summary>
        private DateTime m_dtInitUtcNow = DateTime.UtcNow;
        public DailyReportParameter(TimeSpan tsSpanStart, TimeSpan tsSpanEnd, int iPeriodOffset, Privitix.Localization.TimeZone timeZone)
            : base(tsSpanStart, tsSpanEnd, iPeriodOffset, timeZone)
        {
            try
            {
                // Converted with the session's time zone; if reading the session throws, the
                // supplied time zone is used instead.
                m_dtInitUtcNow = Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(m_dtInitUtcNow);
            }
            catch
            {
                m_dtInitUtcNow = timeZone.ToLocalTime(m_dtInitUtcNow);
            }
        }

        public override PeroidicalParameter ShiftTimeZone(Privitix.Localization.TimeZone timeZone)
        {
            // A new instance reads the current time again, so its anchor is the day of this call.
            return new DailyReportParameter(TimeOfDayStart, TimeOfDayEnd, PeriodOffset, timeZone);
        }

        public override PeroidicalParameter AddPeriod(int iOffset)
        {
            return new DailyReportParameter(TimeOfDayStart, TimeOfDayEnd, iOffset, TimeZone);
        }

        public override DateTime PeriodStart
        {
            get 
            {
                // Local midnight of the anchor day plus PeriodOffset days, in UTC; offset -1 gives
                // yesterday's midnight.
                return TimeZone.ToUniversalTime(new DateTime(m_dtInitUtcNow.Year, m_dtInitUtcNow.Month, m_dtInitUtcNow.Day, 0, 0, 0, DateTimeKind.Local).AddDays(PeriodOffset));
            }
        }

        public override DateTime PeriodEnd
        {
            get { return PeriodStart.AddDays(1); }
        }
    }
}
