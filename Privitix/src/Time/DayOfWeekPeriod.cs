/*
 * Describes a recurring weekly window: a set of weekdays plus a time-of-day range, read either as
 * the times inside the range or the times outside it. Contains converts a UTC instant to the
 * zone's local time and tests its weekday against the flag mask. It then applies the Inside or
 * Outside rule, with range ends counting in both modes. Instances are immutable and compare by
 * value, and Always offers a shared period covering every day from midnight to the last
 * millisecond.
 */
using System;
using System.Text;
using NLog;
using TimeZone = Privitix.Localization.TimeZone;

namespace Privitix.Time
{
    /// <summary>A DayOfWeekPeriod is a period of time that has specified start and stop times on a weekly basis.</summary>
    public class DayOfWeekPeriod
    {
        /// <summary>
        /// Backs Always; being immutable, one instance can be shared.
        /// </summary>
        private static readonly DayOfWeekPeriod S_ALWAYS = new DayOfWeekPeriod(new TimeSpan(0, 0, 0), new TimeSpan(0, 23, 59, 59, 999), PeriodDayOfWeek.All, PeriodEvaluationMethod.Inside);

        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

        private readonly TimeSpan m_startTimeOfDay;
        private readonly TimeSpan m_stopTimeOfDay;
        private readonly PeriodDayOfWeek m_dayOfWeek;
        private readonly PeriodEvaluationMethod m_evaluationMethod = PeriodEvaluationMethod.Inside;

        public DayOfWeekPeriod(TimeSpan startTimeOfDay, TimeSpan stopTimeOfDay, PeriodDayOfWeek dayOfWeek, PeriodEvaluationMethod periodEvaluationMethod)
        {
            // Only start's lower bound and stop's upper bound are checked; start may equal or
            // exceed stop.
            if (startTimeOfDay < new TimeSpan(0, 0, 0))
            {
                throw new ArgumentException("The start time of day of a period must not be less than 00h 0m 0s 0ms.");
            }
            if (stopTimeOfDay > new TimeSpan(0, 23, 59, 59, 999))
            {
                throw new ArgumentException("The stop time of day of a period must not be larger than 23h 59m 59s 999ms.");
            }

            m_startTimeOfDay = startTimeOfDay;
            m_stopTimeOfDay = stopTimeOfDay;
            m_dayOfWeek = dayOfWeek;
            m_evaluationMethod = periodEvaluationMethod;
        }


        /// <summary>This function returns true if the passed DateTime variable is contained by this instance.</summary>
        /// <param name="timePointUtc">A point in time as UTC</param>
        /// <param name="timeZone">The TimeZone instance that holds the TimeZone information the DateTime objects will be evaluated against.</param>
        /// <returns>True if the passed time point is contained in this period.</returns>
        public bool Contains(DateTime timePointUtc, TimeZone timeZone)
        {
            bool contains = false;
            // The mask test shifts 1 by System.DayOfWeek, where Sunday is 0, so it matches only if
            // PeriodDayOfWeek gives each day that same bit.
            DateTime localTimePoint = timeZone.ToLocalTime(timePointUtc);

            // Check if the daysOfweek flag is positive for any specified day
            if (((1 << (int)(localTimePoint.DayOfWeek)) & (int)(m_dayOfWeek)) != 0)
            {
                if (this.m_evaluationMethod.Equals(PeriodEvaluationMethod.Outside))
                {
                    // Equal start and stop make the whole day count as outside, and the full-day
                    // range 00:00 to 23:59:59.999 never matches. Otherwise times at or before
                    // start or at or after stop match: with 08:00 to 17:00 both ends count, and a
                    // reversed range such as 22:00 to 06:00 makes every time match.
                    if ((m_startTimeOfDay == m_stopTimeOfDay) ||
                        (!(m_startTimeOfDay == new TimeSpan(0, 0, 0) && m_stopTimeOfDay == new TimeSpan(0, 23, 59, 59, 999)) &&
                        (localTimePoint.TimeOfDay <= m_startTimeOfDay || localTimePoint.TimeOfDay >= m_stopTimeOfDay)))
                    {
                        contains = true;
                    }
                }
                else
                {
                    // Check if the current time of day of the specified timeZone is within startTimeOfDay and stopTimeOfDay if they are not equal.
                    if (!(m_startTimeOfDay == m_stopTimeOfDay) && (localTimePoint.TimeOfDay >= m_startTimeOfDay && localTimePoint.TimeOfDay <= m_stopTimeOfDay))
                    {
                        // Reached only for start ≤ time ≤ stop, so in Inside mode a reversed range
                        // such as 22:00 to 06:00 never matches.
                        contains = true;
                    }
                }
            }
            return contains;
        }


        public static DayOfWeekPeriod Always { get { return S_ALWAYS; } }

        public TimeSpan StartTimeOfDay { get { return m_startTimeOfDay; } }
        public TimeSpan StopTimeOfDay { get { return m_stopTimeOfDay; } }
        public PeriodDayOfWeek DayOfWeek { get { return m_dayOfWeek; } }
        public PeriodEvaluationMethod EvaluationMethod { get { return m_evaluationMethod; } }


        public override bool Equals(object obj)
        {
            Boolean b = false;

            DayOfWeekPeriod wdp = obj as DayOfWeekPeriod;

            if (wdp != null)
            {
                // Times compare by ticks; all four fields must match, the same set GetHashCode
                // combines.
                if (DayOfWeek.Equals(wdp.DayOfWeek))
                {
                    if (EvaluationMethod.Equals(wdp.EvaluationMethod))
                    {
                        if (StartTimeOfDay.Ticks.Equals(wdp.StartTimeOfDay.Ticks))
                        {
                            if (StopTimeOfDay.Ticks.Equals(wdp.StopTimeOfDay.Ticks))
                            {
                                b = true;
                            }
                        }
                    }
                }
            }

            return b;
        }

        public override int GetHashCode()
        {
            return m_dayOfWeek.GetHashCode() ^ m_evaluationMethod.GetHashCode() ^ m_startTimeOfDay.Ticks.GetHashCode() ^ m_stopTimeOfDay.Ticks.GetHashCode();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Days of week: ");
            // All is reported only when every day flag is set; otherwise days are listed Monday to
            // Sunday with the trailing comma removed, so Monday and Friday give Days of week:
            // Monday,Friday.
            if ((m_dayOfWeek & PeriodDayOfWeek.All) == PeriodDayOfWeek.All)
            {
                sb.Append("All");
            }
            else
            {
                if ((m_dayOfWeek & PeriodDayOfWeek.Monday) == PeriodDayOfWeek.Monday)
                {
                    sb.Append("Monday,");
                }
                if ((m_dayOfWeek & PeriodDayOfWeek.Tuesday) == PeriodDayOfWeek.Tuesday)
                {
                    sb.Append("Tuesday,");
                }
                if ((m_dayOfWeek & PeriodDayOfWeek.Wednesday) == PeriodDayOfWeek.Wednesday)
                {
                    sb.Append("Wednesday,");
                }
                if ((m_dayOfWeek & PeriodDayOfWeek.Thursday) == PeriodDayOfWeek.Thursday)
                {
                    sb.Append("Thursday,");
                }
                if ((m_dayOfWeek & PeriodDayOfWeek.Friday) == PeriodDayOfWeek.Friday)
                {
                    sb.Append("Friday,");
                }
                if ((m_dayOfWeek & PeriodDayOfWeek.Saturday) == PeriodDayOfWeek.Saturday)
                {
                    sb.Append("Saturday,");
                }
                if ((m_dayOfWeek & PeriodDayOfWeek.Sunday) == PeriodDayOfWeek.Sunday)
                {
                    sb.Append("Sunday,");
                }
            }

            string weekdays = sb.ToString().TrimEnd(new char[] { ',' });

            string strEvaluationMethod = "EvaluationMethod:";
            if (m_evaluationMethod == PeriodEvaluationMethod.Inside)
            {
                strEvaluationMethod += "Inside.";
            }
            else
            {
                strEvaluationMethod += "Outside.";
            }

            string strStartTime = "StartTimeOfDay: " + m_startTimeOfDay.Hours + "h " + m_startTimeOfDay.Minutes + "min " + m_startTimeOfDay.Seconds + "s " + m_startTimeOfDay.Milliseconds + "ms.";
            string strStopTime = "StopTimeOfDay: " + m_stopTimeOfDay.Hours + "h " + m_stopTimeOfDay.Minutes + "min " + m_stopTimeOfDay.Seconds + "s " + m_stopTimeOfDay.Milliseconds + "ms.";

            // Returns five lines: a heading, the days, the evaluation method, and the start and
            // stop times split into h, min, s and ms.
            StringBuilder summary = new StringBuilder();
            summary.AppendLine("Period definition - ");
            summary.AppendLine(weekdays);
            summary.AppendLine(strEvaluationMethod);
            summary.AppendLine(strStartTime);
            summary.AppendLine(strStopTime);

            return summary.ToString();
        }
    }
}
