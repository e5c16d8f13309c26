// Stands in for the old Jint 0.9 API (the time zone behind LocaleDelegator); hands the work to Jint 2.10.4.
using System;
using System.Collections.Generic;
using System.Globalization;
using Jint.Native;

namespace Jint.Legacy
{
	/// <summary>
	/// Jint 2.10.4 takes the local time zone as a TimeZoneInfo, while a LocaleDelegator only
	/// answers "what is the UTC offset at this instant". This builds a TimeZoneInfo that gives the
	/// same offsets: a fixed offset when January and July agree, else one daylight-saving rule
	/// (weekday, week, month and time of its two changes in the current year, repeated every
	/// year). Built zones are cached; a cached rule is checked against the delegator at its two
	/// changes before it is used again.
	/// </summary>
	internal static class LocaleTimeZone
	{
		private sealed class Entry
		{
			public TimeZoneInfo Zone;
			public DateTime StartUtc;
			public DateTime EndUtc;
		}

		private static readonly object s_lock = new object();
		private static readonly Dictionary<int, TimeZoneInfo> s_dicFixed = new Dictionary<int, TimeZoneInfo>();
		private static readonly Dictionary<string, Entry> s_dicDaylight = new Dictionary<string, Entry>();

		internal static TimeZoneInfo FromDelegator(LocaleDelegator delegator)
		{
			int iYear = DateTime.UtcNow.Year;
			int iJanuary = OffsetMinutes(delegator, new DateTime(iYear, 1, 1, 0, 0, 0, DateTimeKind.Utc));
			int iJuly = OffsetMinutes(delegator, new DateTime(iYear, 7, 1, 0, 0, 0, DateTimeKind.Utc));

			if (iJanuary == iJuly)
				return Fixed(iJanuary);

			int iStandard = Math.Min(iJanuary, iJuly);
			int iDaylight = Math.Max(iJanuary, iJuly);
			string strKey = iYear + ":" + iJanuary + ":" + iJuly;

			Entry entry;
			lock (s_lock)
			{
				s_dicDaylight.TryGetValue(strKey, out entry);
			}

			if (entry != null && IsChange(delegator, entry.StartUtc, iStandard, iDaylight)
				&& IsChange(delegator, entry.EndUtc, iDaylight, iStandard))
			{
				return entry.Zone;
			}

			entry = Build(delegator, iYear, iStandard, iDaylight);
			if (entry == null)
				return Fixed(OffsetMinutes(delegator, DateTime.UtcNow));

			lock (s_lock)
			{
				s_dicDaylight[strKey] = entry;
			}
			return entry.Zone;
		}

		private static int OffsetMinutes(LocaleDelegator delegator, DateTime dtUtc)
		{
			return (int)Math.Round(delegator.GetUTCOffsetInSeconds(dtUtc) / 60.0);
		}

		private static bool IsChange(LocaleDelegator delegator, DateTime dtUtc, int iBefore, int iAfter)
		{
			return OffsetMinutes(delegator, dtUtc.AddMinutes(-1)) == iBefore && OffsetMinutes(delegator, dtUtc) == iAfter;
		}

		private static TimeZoneInfo Fixed(int iOffsetMinutes)
		{
			lock (s_lock)
			{
				TimeZoneInfo zone;
				if (!s_dicFixed.TryGetValue(iOffsetMinutes, out zone))
				{
					string strName = "UTC" + (iOffsetMinutes < 0 ? "-" : "+") + TimeSpan.FromMinutes(Math.Abs(iOffsetMinutes)).ToString(@"hh\:mm");
					zone = TimeZoneInfo.CreateCustomTimeZone(strName, TimeSpan.FromMinutes(iOffsetMinutes), strName, strName);
					s_dicFixed[iOffsetMinutes] = zone;
				}
				return zone;
			}
		}

		/// <summary>
		/// Finds the two changes of the year by the offsets at the first of each month and a
		/// search to the minute between the months where it changes. Null when the year does not
		/// have exactly one change to daylight time and one back.
		/// </summary>
		private static Entry Build(LocaleDelegator delegator, int iYear, int iStandard, int iDaylight)
		{
			DateTime? start = null;
			DateTime? end = null;
			DateTime dtFrom = new DateTime(iYear, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			int iFrom = OffsetMinutes(delegator, dtFrom);

			for (int iMonth = 1; iMonth <= 12; iMonth++)
			{
				DateTime dtTo = dtFrom.AddMonths(1);
				int iTo = OffsetMinutes(delegator, dtTo);
				if (iTo != iFrom)
				{
					if (iFrom == iStandard && iTo == iDaylight && start == null)
						start = FindChange(delegator, dtFrom, dtTo, iFrom);
					else if (iFrom == iDaylight && iTo == iStandard && end == null)
						end = FindChange(delegator, dtFrom, dtTo, iFrom);
					else
						return null;
				}
				dtFrom = dtTo;
				iFrom = iTo;
			}

			if (start == null || end == null)
				return null;

			// The rule's start is given in local standard time, its end in local daylight time.
			TimeZoneInfo.TransitionTime transitionStart = Floating(start.Value.AddMinutes(iStandard));
			TimeZoneInfo.TransitionTime transitionEnd = Floating(end.Value.AddMinutes(iDaylight));
			TimeZoneInfo.AdjustmentRule rule = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(
				DateTime.MinValue.Date, DateTime.MaxValue.Date, TimeSpan.FromMinutes(iDaylight - iStandard),
				transitionStart, transitionEnd);

			string strName = "Locale" + iStandard + "/" + iDaylight + "/" + start.Value.ToString("MMddHHmm", CultureInfo.InvariantCulture)
				+ "/" + end.Value.ToString("MMddHHmm", CultureInfo.InvariantCulture);
			TimeZoneInfo zone = TimeZoneInfo.CreateCustomTimeZone(strName, TimeSpan.FromMinutes(iStandard), strName, strName,
				strName + " daylight", new[] { rule });

			return new Entry { Zone = zone, StartUtc = start.Value, EndUtc = end.Value };
		}

		/// <summary>
		/// The first minute in (dtLow, dtHigh] whose offset is no longer iLowOffset.
		/// </summary>
		private static DateTime FindChange(LocaleDelegator delegator, DateTime dtLow, DateTime dtHigh, int iLowOffset)
		{
			while ((dtHigh - dtLow).TotalMinutes > 1)
			{
				DateTime dtMiddle = dtLow.AddMinutes(Math.Floor((dtHigh - dtLow).TotalMinutes / 2));
				if (OffsetMinutes(delegator, dtMiddle) == iLowOffset)
					dtLow = dtMiddle;
				else
					dtHigh = dtMiddle;
			}
			return dtHigh;
		}

		/// <summary>
		/// "The n-th (or last) weekday of the month at hh:mm" for a local time.
		/// </summary>
		private static TimeZoneInfo.TransitionTime Floating(DateTime dtLocal)
		{
			int iWeek = (dtLocal.Day - 1) / 7 + 1;
			if (dtLocal.Day + 7 > DateTime.DaysInMonth(dtLocal.Year, dtLocal.Month))
				iWeek = 5;
			return TimeZoneInfo.TransitionTime.CreateFloatingDateRule(
				new DateTime(1, 1, 1, dtLocal.Hour, dtLocal.Minute, 0), dtLocal.Month, iWeek, dtLocal.DayOfWeek);
		}
	}
}
