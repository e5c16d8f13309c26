using System;
using System.Collections.Generic;
using System.Globalization;

namespace Privitix.Time
{
	public class Util
	{
		/// <summary>
		/// Tries to parse an ISO timestamp.
		/// 
		/// The parser supports timestamps with and without milliseconds.
		/// </summary>
		/// <param name="strIsoTimeStamp"></param>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static bool TryParseISOTimeStamp(string strIsoTimeStamp, out DateTime dt)
		{
			// Try with milliseconds
			if (!DateTime.TryParseExact(strIsoTimeStamp, "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out dt)) {
				// No milliseconds, or invalid
				if (!DateTime.TryParseExact(strIsoTimeStamp, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out dt)) {
					// No milliseconds and invalid, return false
					return false;
				}
			}
			// Reached when either format matched; dt then holds a UTC time. On failure dt is
			// DateTime.MinValue from the last TryParseExact.
			return true;
		}

		/// <summary>
		/// Creates an IEnumerable<DateTime> for a time range
		/// </summary>
		/// <param name="dtStartTime">Range [Inclusive] start time</param>
		/// <param name="dtEndTime">Range [Inclusive] end time</param>
		/// <param name="timestep">The time step between returned items</param>
		/// <returns>IEnumerable of DateTime</returns>
		public static IEnumerable<DateTime> Range(DateTime dtStartTime, DateTime dtEndTime, TimeSpan timestep)
		{
			// Both ends are inclusive. A zero or negative timestep never moves past dtEndTime, so
			// the enumeration never ends; start after end yields nothing.
			for (; dtStartTime <= dtEndTime; dtStartTime = dtStartTime.Add(timestep)) {
				// Lazy iterator: arguments are only read once enumeration begins, and each pass
				// re-runs from the start values.
				yield return dtStartTime;
			}
		}

		/// <summary>
		/// Returns the minimum DateTime value for a timestamp.
		/// 
		/// Use DayTurningTime for TimeSpan if your 
		/// week is available during your night shift.
		/// 
		/// Use TimeSpan.Zero (default) for systems with no
		/// estimation of a turning time.
		/// </summary>
		/// <param name="dtTimestamp">Base time</param>
		/// <param name="dayTurningTime">Specifies the time of day when the next day starts.</param>
		/// <returns>DateTime of beginning of day</returns>
		[Obsolete("Use Privitix.Time.DateTimeExtensions.DayMinTime() instead.")]
		public static DateTime GetDayMinTime(DateTime dtTimestamp, TimeSpan dayTurningTime)
		{
			// Kept only as a forwarding shim so existing callers keep compiling, with a warning.
			return dtTimestamp.DayMinTime(dayTurningTime);
		}

		/// <summary>
		/// Returns the maximum DateTime value for a timestamp.
		/// 
		/// Use DayTurningTime for TimeSpan if your 
		/// week is available during your night shift.
		/// 
		/// Use TimeSpan.Zero (default) for systems with no
		/// estimation of a turning time.
		/// </summary>
		/// <param name="dtTimestamp">Base time</param>
		/// <param name="dayTurningTime">Specifies the time of day when the next day starts.</param>
		/// <returns>DateTime of end of day</returns>
		[Obsolete("Use Privitix.Time.DateTimeExtensions.DayMaxTime() instead.")]
		public static DateTime GetDayMaxTime(DateTime dtTimestamp, TimeSpan dayTurningTime)
		{
			// Same forwarding shim as GetDayMinTime, for the end of the day.
			return dtTimestamp.DayMaxTime(dayTurningTime);
		}
	}
}
