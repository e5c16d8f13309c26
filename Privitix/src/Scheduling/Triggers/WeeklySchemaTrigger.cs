/*
 * Fires weekly at a list of start times, where only each entry's local weekday and time of day
 * count. The list is sorted once by DayOfWeekTimeOfDayComparer. TriggerTime takes the first entry
 * later than the current local moment within the week, or wraps to the first entry of the next
 * week. The current moment comes from m_UtcNow, which is the live clock unless m_dtUtcNow is set.
 * Next returns a new instance over the same list object.
 */
using System;
using System.Collections.Generic;
using Privitix.Localization;
using TimeZone = Privitix.Localization.TimeZone;

namespace Privitix.Scheduling.Triggers
{
	public class WeeklySchemaTrigger : IScheduleTrigger, IComparable<IScheduleTrigger>
	{
		private List<DateTime> m_lstSortedWeeklySchemaStartTimes;

		private TimeZone m_timeZone;

		/// <summary>
		/// When null, m_UtcNow reads DateTime.UtcNow on every access.
		/// </summary>
		private Nullable<DateTime> m_dtUtcNow = null;

		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public WeeklySchemaTrigger()
		{
			m_lstSortedWeeklySchemaStartTimes = new List<DateTime>();
			m_timeZone = new TimeZone();
		}

		/// <summary>
		/// The caller's list is kept and sorted in place, not copied. An empty list throws.
		/// </summary>
		public WeeklySchemaTrigger(List<DateTime> lstWeeklySchemaStartTimes, TimeZone timeZone)
		{
			if (lstWeeklySchemaStartTimes.Count == 0)
			{
				throw new Exception("A weekly schema must have at least one start time");
			}
			m_timeZone = timeZone;
			m_lstSortedWeeklySchemaStartTimes = lstWeeklySchemaStartTimes;
			m_lstSortedWeeklySchemaStartTimes.Sort(new DayOfWeekTimeOfDayComparer(timeZone));
		}

		public IScheduleTrigger Next()
		{
			return new WeeklySchemaTrigger(m_lstSortedWeeklySchemaStartTimes, m_timeZone);
		}

		/// <summary>
		/// Example: the local time is Wednesday 14:00 and the entries are Monday 09:00, Wednesday
		/// 16:00 and Friday 08:00. The first entry later in the week is Wednesday 16:00, which
		/// gives today at 16:00. On Saturday at 12:00 nothing matches, so the result wraps to
		/// Monday 09:00, stepped forward to the next Monday.
		/// </summary>
		public DateTime TriggerTime
		{
			get
			{
				bool flag = false;
				DateTime result = DateTime.MinValue;
				DateTime dateTime = m_timeZone.ToLocalTime(m_UtcNow);
				foreach (DateTime lstSortedWeeklySchemaStartTime in m_lstSortedWeeklySchemaStartTimes)
				{
					DateTime dateTime2 = m_timeZone.ToLocalTime(lstSortedWeeklySchemaStartTime);
					// Relies on the sort by weekday then time, so the first hit is the earliest
					// remaining this week. Sunday (0) begins the week.
					if (dateTime2.DayOfWeek > dateTime.DayOfWeek || (dateTime2.DayOfWeek >= dateTime.DayOfWeek && dateTime2.TimeOfDay > dateTime.TimeOfDay))
					{
						dateTime = dateTime.Date.Add(dateTime2.TimeOfDay);
						dateTime = m_StepToDay(dateTime, dateTime2.DayOfWeek);
						result = m_timeZone.ToUniversalTime(dateTime);
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					DateTime dateTime3 = m_timeZone.ToLocalTime(m_lstSortedWeeklySchemaStartTimes[0]);
					dateTime = dateTime.Date.Add(dateTime3.TimeOfDay);
					dateTime = m_StepToDay(dateTime, dateTime3.DayOfWeek);
					result = m_timeZone.ToUniversalTime(dateTime);
				}
				return result;
			}
		}

		/// <summary>
		/// Advances one day at a time until the weekday matches and the date is not before the
		/// current local moment. The second condition pushes a wrapped entry into the following
		/// week.
		/// </summary>
		private DateTime m_StepToDay(DateTime date, DayOfWeek day)
		{
			DateTime dateTime = m_timeZone.ToLocalTime(m_UtcNow);
			while (date.DayOfWeek != day || date < dateTime)
			{
				date = date.AddDays(1.0);
			}
			return date;
		}

		private DateTime m_UtcNow
		{
			get
			{
				if (!m_dtUtcNow.HasValue)
				{
					return DateTime.UtcNow;
				}
				return m_dtUtcNow.Value;
			}
			set
			{
				m_dtUtcNow = value;
			}
		}

		public bool Repeat
		{
			get
			{
				return true;
			}
		}

		public bool FireImmediately
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The arguments are reversed relative to TriggerTime order: a later TriggerTime on this
		/// instance gives a negative result.
		/// </summary>
		public int CompareTo(IScheduleTrigger other)
		{
			return other.TriggerTime.CompareTo(TriggerTime);
		}

		public List<DateTime> WeeklySchema
		{
			get
			{
				return m_lstSortedWeeklySchemaStartTimes;
			}
			set
			{
				m_lstSortedWeeklySchemaStartTimes = value;
			}
		}

		public string TimeZoneName
		{
			get
			{
				return m_timeZone.Name;
			}
			set
			{
				TimeZone timeZone = new TimeZoneManager().GetResource(value);
				m_timeZone = timeZone ?? new TimeZone();
			}
		}

		public override string ToString()
		{
			return $"{GetType().Name}@{TriggerTime}";
		}

		/// <summary>
		/// Orders entries by weekday, then time of day, after shifting x by the difference between
		/// the zone's UTC offsets at x and at y.
		/// </summary>
		internal class DayOfWeekTimeOfDayComparer : IComparer<DateTime>
		{
			private TimeZone m_timeZone;

			public DayOfWeekTimeOfDayComparer(TimeZone timeZone) => m_timeZone = timeZone;

			public int Compare(DateTime x, DateTime y)
			{
				DateTime dateTime = AdjustForUTCOffset(x, y);

				int num = 0;
				DayOfWeek dayOfWeek = dateTime.DayOfWeek;
				DayOfWeek dayOfWeek2 = y.DayOfWeek;
				long ticks = dateTime.TimeOfDay.Ticks;
				long ticks2 = y.TimeOfDay.Ticks;
				if (dayOfWeek < dayOfWeek2 || (dayOfWeek == dayOfWeek2 && ticks < ticks2))
				{
					num = -1;
				}
				else if (dayOfWeek > dayOfWeek2 || (dayOfWeek == dayOfWeek2 && ticks > ticks2))
				{
					num = 1;
				}
				return num;
			}

			/// <summary>
			/// The offsets are treated as seconds. Example: offsets of 3600 at x and 7200 at y
			/// shift x back one hour. Equal offsets return x unchanged in value but marked Utc.
			/// </summary>
			private DateTime AdjustForUTCOffset(DateTime dtToAdjustX, DateTime dtUtcY)
			{
				double utcOffset = m_timeZone.GetUTCOffset(dtToAdjustX);
				double utcOffset2 = m_timeZone.GetUTCOffset(dtUtcY);
				//Normalize dtToAdjust
				DateTime dateTime = new DateTime(dtToAdjustX.Ticks, DateTimeKind.Utc);
				// Convert.ToInt32 rounds the offset difference to whole seconds.
				TimeSpan value = TimeSpan.FromSeconds(Convert.ToInt32(Math.Abs(utcOffset - utcOffset2)));
				if (utcOffset < utcOffset2)
				{
					dateTime = dtToAdjustX.Subtract(value);
				}
				else if (utcOffset > utcOffset2)
				{
					dateTime = dtToAdjustX.Add(value);
				}
				return dateTime;
			}
		}
	}
}
