/*
 * Fires repeatedly at fixed steps of days, hours or minutes, counted from the local midnight of
 * the offset start date in the trigger's time zone. TriggerTime is Offset + 1 steps after that
 * midnight, converted back to UTC. AddPeriod builds a copy with a new offset that keeps both the
 * offset start and the separate StartDate. Previous uses it to step back one period and stops when
 * the result is no longer after StartDate.
 */
using System;
using Privitix.Localization;
using TimeZone = Privitix.Localization.TimeZone;

namespace Privitix.Scheduling.Triggers
{
	public class PeriodicTrigger : CronTrigger, IHistoryAwareSchedulerTrigger, IScheduleTrigger, IComparable<IScheduleTrigger>
	{
		public enum PeriodType
		{
			Day,
			Hour,
			Minute
		}

		private DateTime m_dtOffsetStart;

		private DateTime m_dtStartDate;

		private PeriodType m_period;

		private TimeZone m_tz;

		public PeriodicTrigger() : this(DateTime.UtcNow, 0, PeriodType.Day, new TimeZone())
		{
		}

		/// <summary>
		/// The public constructor uses the offset start as the start date too. Only AddPeriod
		/// supplies a different one.
		/// </summary>
		public PeriodicTrigger(DateTime dtOffsetStart, int iOffset, PeriodType periodType, TimeZone tz)
			: this(dtOffsetStart, iOffset, periodType, tz, dtOffsetStart)
		{
		}

		private PeriodicTrigger(DateTime dtOffsetStart, int iOffset, PeriodType periodType, TimeZone tz, DateTime dtStart)
			: base(iOffset, bRepeat: true)
		{
			m_tz = tz;
			m_period = periodType;
			// Both dates are cut to whole seconds and marked Utc regardless of their input Kind.
			m_dtOffsetStart = new DateTime(dtOffsetStart.Year, dtOffsetStart.Month, dtOffsetStart.Day, dtOffsetStart.Hour, dtOffsetStart.Minute, dtOffsetStart.Second, DateTimeKind.Utc);
			m_dtStartDate = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day, dtStart.Hour, dtStart.Minute, dtStart.Second, DateTimeKind.Utc);
		}

		public PeriodType Period
		{
			get
			{
				return m_period;
			}
			set
			{
				m_period = value;
			}
		}

		public DateTime OffsetStart => m_dtOffsetStart;

		public DateTime StartDate
		{
			get
			{
				return m_dtStartDate;
			}
			set
			{
				m_dtStartDate = value;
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
				TimeZone timeZone = new TimeZoneManager().GetResource(value);
				m_tz = timeZone ?? new TimeZone();
			}
		}

		public TimeZone TimeZone => m_tz;

		public override DateTime TriggerTime
		{
			get
			{
				DateTime from = m_dtOffsetStart;
				from = TimeZone.ToLocalTime(from);
				from = from.Date;
				// Example: Hour period with Offset 0 gives 01:00 local on the start date. Offset 2
				// gives 03:00. Offset 0 never yields midnight itself.
				DateTime next = GetNext(from, Offset + 1);
				return TimeZone.ToUniversalTime(next);
			}
		}

		private DateTime GetNext(DateTime from, int iCount)
		{
			switch (m_period)
			{
			case PeriodType.Hour:
				return from.AddHours(iCount);
			case PeriodType.Minute:
				return from.AddMinutes(iCount);
			// Day is the fallback, so any value other than Hour or Minute steps in days.
			default:
				return from.AddDays(iCount);
			}
		}

		protected override IScheduleTrigger AddPeriod(int iOffset)
		{
			return new PeriodicTrigger(OffsetStart, iOffset, Period, TimeZone, StartDate);
		}

		public IHistoryAwareSchedulerTrigger Previous()
		{
			PeriodicTrigger periodicTrigger = (PeriodicTrigger)AddPeriod(Offset - 1);
			// This compares a UTC trigger time with the UTC StartDate. Null is returned once the
			// earlier occurrence would be at or before StartDate.
			if (periodicTrigger.TriggerTime > m_dtStartDate)
			{
				return periodicTrigger;
			}
			return null;
		}
	}
}
