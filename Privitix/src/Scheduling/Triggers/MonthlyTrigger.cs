using System;
using Privitix.Localization;
using TimeZone = Privitix.Localization.TimeZone;

namespace Privitix.Scheduling.Triggers
{
	public sealed class MonthlyTrigger : IScheduleTrigger, IComparable<IScheduleTrigger>
	{
		private DateTime m_dtUtcStart;

		private int m_iDayOfMonth;

		private int m_iHour;

		private int m_iMinute;

		private int m_iSecond;

		private TimeZone m_tz;

		private Nullable<DateTime> m_calculatedTrigger;

		public MonthlyTrigger(int dayOfMonth, int hour, int minute, int second, TimeZone timeZone) : this(DateTime.UtcNow, dayOfMonth, hour, minute, second, timeZone)
		{
		}

		public MonthlyTrigger(DateTime utcStart, int dayOfMonth, int hour, int minute, int second, TimeZone timeZone)
		{
			if (timeZone == null)
				throw new ArgumentNullException("timeZone");
			// Only relabels the Kind as Utc; the ticks are kept, so a local time passed here is
			// read as UTC.
			m_dtUtcStart = DateTime.SpecifyKind(utcStart, DateTimeKind.Utc);
			m_iDayOfMonth = dayOfMonth;
			m_iHour = hour;
			m_iMinute = minute;
			m_iSecond = second;
			m_tz = timeZone;
		}

		private MonthlyTrigger()
			: this(1, 0, 0, 0, new TimeZone())
		{
		}

		public DateTime UtcStart
		{
			get { return m_dtUtcStart; }
			set
			{
				m_dtUtcStart = value;
				// Each setter clears the cached trigger so TriggerTime is recomputed from the new
				// settings.
				m_calculatedTrigger = null;
			}
		}

		public int DayOfMonth
		{
			get { return m_iDayOfMonth; }
			set
			{
				// 31 is accepted for every month; shorter months are clamped when the date is
				// computed.
				if (value < 1 || value > 31)
					throw new ArgumentException("DayOfMonth");
				m_iDayOfMonth = value;
				m_calculatedTrigger = null;
			}
		}

		public int Hour
		{
			get { return m_iHour; }
			set
			{
				if (value < 0 || value > 23)
					throw new ArgumentException("Hour");
				m_iHour = value;
				m_calculatedTrigger = null;
			}
		}

		public int Minute
		{
			get { return m_iMinute; }
			set
			{
				if (value < 0 || value > 59)
					throw new ArgumentException("Minute");
				m_iMinute = value;
				m_calculatedTrigger = null;
			}
		}

		public int Second
		{
			get { return m_iSecond; }
			set
			{
				if (value < 0 || value > 59)
					throw new ArgumentException("Second");
				m_iSecond = value;
				m_calculatedTrigger = null;
			}
		}

		public string TimeZoneName
		{
			get { return m_tz.Name; }
			set
			{
				m_tz = new TimeZoneManager().GetResource(value) ?? new TimeZone();
				m_calculatedTrigger = null;
			}
		}

		public bool Repeat
		{
			get { return true; }
		}

		public DateTime TriggerTime
		{
			get
			{
				// Cached after the first read until a setter clears it.
				if (!m_calculatedTrigger.HasValue)
					m_calculatedTrigger = GetUtcNextAfter(m_dtUtcStart);
				return m_calculatedTrigger.Value;
			}
		}

		public IScheduleTrigger Next()
		{
			// The next trigger starts from this one's fire time, and because the same instant
			// counts as already run it yields the following month.
			return new MonthlyTrigger(TriggerTime, m_iDayOfMonth, m_iHour, m_iMinute, m_iSecond, m_tz);
		}

		public int CompareTo(IScheduleTrigger other)
		{
			return TriggerTime.CompareTo(other.TriggerTime);
		}

		private DateTime GetUtcNextAfter(DateTime dtUtcFrom)
		{
			// Set current date to when the trigger was last run (or when it was supposed to run last).
			DateTime dtLocalFrom = m_tz.ToLocalTime(dtUtcFrom);

			// Create a dummy date time for comparing times of day.
			DateTime dtTimeOfDay = new DateTime(1, 1, 1, m_iHour, m_iMinute, m_iSecond);

			// Do we need to advance a month (have we not yet run this month)?
			int iDayDiff = dtLocalFrom.Day - Math.Min(m_iDayOfMonth, DateTime.DaysInMonth(dtLocalFrom.Year, dtLocalFrom.Month));
			// Advances when from is past this month's (clamped) day, or on that day at or after
			// the time of day, e.g. from the 20th with day 15 moves to next month.
			bool fAdvanceAMonth = iDayDiff > 0 || (iDayDiff == 0 && dtLocalFrom.TimeOfDay >= dtTimeOfDay.TimeOfDay);

			// Base next trigger month on current year and month
			int iYear = dtLocalFrom.Year;
			int iMonth = dtLocalFrom.Month;
			int iDay = m_iDayOfMonth;

			if (fAdvanceAMonth)
			{
				if (iMonth == 12)
				{
					iMonth = 1;
					iYear++;
				}
				else
				{
					iMonth++;
				}
			}

			// The month may not have the number of days we're looking for. If
			// configured to trigger on the 30th and we've triggered in Feb, 
			// jump to the 28th instead (or 29th in a leap year).
			iDay = Math.Min(m_iDayOfMonth, DateTime.DaysInMonth(iYear, iMonth));

			// Kind is Local only as a label; the zone conversion below decides the UTC result.
			DateTime dtLocalResult = new DateTime(iYear, iMonth, iDay, m_iHour, m_iMinute, m_iSecond, DateTimeKind.Local);
			return m_tz.ToUniversalTime(dtLocalResult);
		}
	}
}
