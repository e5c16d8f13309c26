// Stands in for the old Jint 0.9 API (Jint.Native.LocaleDelegator); hands the work to Jint 2.10.4.
using System;
using System.Globalization;

namespace Jint.Native
{
	/// <summary>
	/// Gives the time zone and culture that script dates use (local-time Date functions,
	/// getTimezoneOffset, toLocaleString...). Set on IGlobal.LocaleDelegator before a run. This
	/// base class answers with the machine's time zone and the thread's culture; subclasses
	/// override what they know better.
	/// </summary>
	public class LocaleDelegator
	{
		/// <summary>
		/// The local time of the UTC time dt.
		/// </summary>
		public virtual DateTime ConvertToLocalTime(DateTime dt)
		{
			return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(dt, DateTimeKind.Utc), TimeZoneInfo.Local);
		}

		/// <summary>
		/// The UTC time of the local time dt.
		/// </summary>
		public virtual DateTime ConvertToUniversalTime(DateTime dt)
		{
			return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), TimeZoneInfo.Local);
		}

		/// <summary>
		/// Local time minus UTC, in seconds, at the UTC time dt.
		/// </summary>
		public virtual double GetUTCOffsetInSeconds(DateTime dt)
		{
			return TimeZoneInfo.Local.GetUtcOffset(DateTime.SpecifyKind(dt, DateTimeKind.Utc)).TotalSeconds;
		}

		/// <summary>
		/// The culture for locale-dependent formatting.
		/// </summary>
		public virtual CultureInfo GetCultureInfo()
		{
			return CultureInfo.CurrentCulture;
		}
	}
}
