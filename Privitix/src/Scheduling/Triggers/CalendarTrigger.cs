/*
 * Computes when a repeating trigger fires: at a fixed local time of day, on selected weekdays, in
 * selected weeks of the month, counted from an initial UTC date in the trigger's time zone.
 * TriggerTime starts from the local midnight of the initial date plus the time of day. It finds
 * the first matching day, then steps forward one match per unit of the base Offset, and converts
 * back to UTC. AddPeriod rebuilds the trigger with a new offset over the same settings, so each
 * occurrence is recomputed from the initial date. GetNext combines GetSelectedDays (single
 * weekdays) with m_GetWeek (week-of-month flags).
 */
using System;
using System.Collections.Generic;
using Privitix.Collections;
using Privitix.Localization;
using TimeZone = Privitix.Localization.TimeZone;

namespace Privitix.Scheduling.Triggers
{
	public class CalendarTrigger : CronTrigger
	{
		private DateTime m_dtInit;

		private WeekInMonth m_wim;

		private DaysInWeek m_diw;

		private TimeZone m_tz;

		/// <summary>
		/// Bit n stands for DayOfWeek value n (Sunday is 0), so GetNext can test a date with 1
		/// &lt;&lt; (int)DayOfWeek. Weekdays 0x3E is Monday through Friday, and Weekend 0x41 is
		/// Saturday plus Sunday.
		/// </summary>
		[Flags]
		public enum DaysInWeek
		{
			Sunday = 1,
			Monday = 2,
			Tuesday = 4,
			Wednesday = 8,
			Thursday = 0x10,
			Friday = 0x20,
			Saturday = 0x40,
			Weekdays = 0x3E,
			Weekend = 0x41,
			All = 0x7F
		}

		/// <summary>
		/// Bit n means the date is preceded by n earlier days of the same weekday in its month.
		/// Last is also added by m_GetWeek for a fourth occurrence in a month that has only four.
		/// </summary>
		[Flags]
		public enum WeekInMonth
		{
			First = 1,
			Second = 2,
			Third = 4,
			Fourth = 8,
			Last = 0x10,
			Every = 0x1F
		}

		/// <summary>
		/// Next(0, 7) yields 0 to 6, so the shift gives exactly one single-day flag, from Sunday
		/// (1) to Saturday (0x40).
		/// </summary>
		public static DaysInWeek RandomDay()
		{
			Random random = new Random();
			int num = random.Next(0, 7);
			return (DaysInWeek)(1 << num);
		}

		public CalendarTrigger()
			: this(DateTime.UtcNow, WeekInMonth.Every, DaysInWeek.All, 0, 0, 0, 0, new TimeZone())
		{
		}

		public CalendarTrigger(WeekInMonth wim, DaysInWeek diw, int iHours, int iMinutes, int iSeconds, TimeZone timeZone)
			: this(DateTime.UtcNow, wim, diw, iHours, iMinutes, iSeconds, 0, timeZone)
		{
		}

		private int m_iHours = 0;

		private int m_iMinutes = 0;

		private int m_iSeconds = 0;

		/// <summary>
		/// A negative offset is clamped to 0. The initial date is cut to whole seconds and marked
		/// Utc whatever its input Kind.
		/// </summary>
		public CalendarTrigger(DateTime dtInitialDate, WeekInMonth wim, DaysInWeek diw, int iHours, int iMinutes, int iSeconds, int iOffset, TimeZone timeZone)
			: base((iOffset < 0) ? 0 : iOffset, bRepeat: true)
		{
			m_tz = timeZone;
			m_dtInit = new DateTime(dtInitialDate.Year, dtInitialDate.Month, dtInitialDate.Day, dtInitialDate.Hour, dtInitialDate.Minute, dtInitialDate.Second, DateTimeKind.Utc);
			m_wim = wim;
			m_diw = diw;
			m_iHours = iHours;
			m_iMinutes = iMinutes;
			m_iSeconds = iSeconds;
		}

		public TimeZone TimeZone => m_tz;

		public long InitDate
		{
			get
			{
				return m_dtInit.Ticks;
			}
			set
			{
			}
		}

		public string TimeZoneName
		{
			get
			{
				return m_tz.Name;
			}
			set
			{
				// An unknown name falls back to a default TimeZone rather than null.
				TimeZone timeZone = new TimeZoneManager().GetResource(value);
				m_tz = timeZone ?? new TimeZone();
			}
		}

		public DaysInWeek Days
		{
			get
			{
				return m_diw;
			}
			set
			{
				m_diw = value;
			}
		}

		public WeekInMonth Weeks
		{
			get
			{
				return m_wim;
			}
			set
			{
				m_wim = value;
			}
		}

		public int Hours
		{
			get
			{
				return m_iHours;
			}
			set
			{
				m_iHours = value;
			}
		}

		public int Minutes
		{
			get
			{
				return m_iMinutes;
			}
			set
			{
				m_iMinutes = value;
			}
		}

		public int Seconds
		{
			get
			{
				return m_iSeconds;
			}
			set
			{
				m_iSeconds = value;
			}
		}

		/// <summary>
		/// Example: initial local time Wednesday 10:00, Hours 9, Days Monday, Weeks Every. Midnight
		/// plus 9:00 is Wednesday 09:00, and GetNext moves it to the next Monday 09:00. With Offset
		/// 1, one day is added and GetNext moves it to the Monday after that.
		/// </summary>
		public override DateTime TriggerTime
		{
			get
			{
				DateTime from = m_dtInit;
				from = TimeZone.ToLocalTime(from);
				from = from.Date;
				DateTime next = from + new TimeSpan(m_iHours, m_iMinutes, m_iSeconds);
				next = GetNext(next);
				if (Offset > 0)
				{
					// Adding a day before each search stops GetNext from returning the occurrence
					// just found.
					for (int i = Offset; i > 0; i--)
					{
						next = GetNext(next.AddDays(1.0));
					}
				}
				return TimeZone.ToUniversalTime(next);
			}
		}

		protected override IScheduleTrigger AddPeriod(int iOffset)
		{
			return new CalendarTrigger(m_dtInit, m_wim, m_diw, m_iHours, m_iMinutes, m_iSeconds, iOffset, TimeZone);
		}

		/// <summary>
		/// For each selected weekday, finds the earliest date on or after from that falls on that
		/// weekday, lies in a selected week and is not before the local initial time. It returns
		/// the smallest of these, or MaxValue if no day is selected.
		/// </summary>
		private DateTime GetNext(DateTime from)
		{
			DateTime dateTime = DateTime.MaxValue;
			IEnumerable<DaysInWeek> selectedDays = GetSelectedDays();
			foreach (DaysInWeek item in selectedDays)
			{
				DateTime dateTime2 = from;
				bool flag;
				do
				{
					while (((1 << (int)dateTime2.DayOfWeek) & (int)item) == 0)
					{
						dateTime2 = dateTime2.AddDays(1.0);
					}
					// Steps of 7 days keep the weekday while moving through the weeks of the
					// month.
					while (((uint)m_GetWeek(dateTime2) & (uint)m_wim) == 0)
					{
						dateTime2 = dateTime2.AddDays(7.0);
					}
					// A candidate before the initial moment moves on by one day, and the loops
					// above realign it. For example, Wednesday 09:00 against an initial Wednesday
					// 10:00 becomes the next qualifying Wednesday.
					if (dateTime2 < TimeZone.ToLocalTime(m_dtInit))
					{
						dateTime2 = dateTime2.AddDays(1.0);
						flag = true;
					}
					else
					{
						flag = false;
					}
				}
				while (flag);
				if (dateTime2 < dateTime)
				{
					dateTime = dateTime2;
				}
			}
			return dateTime;
		}

		/// <summary>
		/// Of the values returned by GetEnumeration, only those sharing a bit with m_diw are
		/// yielded, and the three combined members are dropped. GetNext therefore scans single
		/// weekdays only.
		/// </summary>
		private IEnumerable<DaysInWeek> GetSelectedDays()
		{
			DaysInWeek[] enums = Enumerable.GetEnumeration<DaysInWeek>(m_diw);
			foreach (DaysInWeek day in enums)
			{
				if (((uint)m_diw & (uint)day) > 0)
				{
					if (day != DaysInWeek.Weekdays && day != DaysInWeek.Weekend && day != DaysInWeek.All)
					{
						yield return day;
					}
				}
			}
		}

		/// <summary>
		/// Counts the days in dt's month that share its weekday (num2) and those that come before
		/// dt (num). Example: Mondays fall on the 1st, 8th, 15th, 22nd and 29th. The 22nd gives num
		/// 3, so Fourth, and num2 5 adds no Last. The 29th gives num 4, and 1 &lt;&lt; 4 is Last.
		/// </summary>
		private WeekInMonth m_GetWeek(DateTime dt)
		{
			// Going back Day - 1 days reaches the 1st of the month at the same time of day. One
			// month later bounds the scan.
			DateTime dt2 = dt.AddDays(((double)(dt.Date.Day - 1)) * -1.0);
			DateTime dateTime = dt2.AddMonths(1);
			int num = 0;
			int num2 = 0;
			while (dt2 < dateTime)
			{
				if (dt2.DayOfWeek == dt.DayOfWeek)
				{
					num2++;
					if (dt2 < dt)
					{
						num++;
					}
				}
				dt2 = dt2.AddDays(1.0);
			}
			WeekInMonth weekInMonth = (WeekInMonth)(1 << num);
			if (weekInMonth == WeekInMonth.Fourth && num2 == 4)
			{
				weekInMonth |= WeekInMonth.Last;
			}
			return weekInMonth;
		}
	}
}
