/*
 * Extension methods that do day arithmetic on DateTime values in a Privitix.Localization.TimeZone
 * while keeping the input's Kind. Add and ConvertToKind move non-local values into the zone's
 * local time and back. DayMinTime and DayMaxTime build on them to find the bounds of a day that
 * may start at a shifted hour, and Truncate rounds ticks down.
 */
using System;
using Privitix.Localization;
using TimeZone = Privitix.Localization.TimeZone;

namespace Privitix.Time
{
    public static class DateTimeExtensions
    {
        public static DateTime Add(this DateTime dateTime, TimeSpan timeSpan, TimeZone timeZone)
        {
            // Non-local values are moved into the zone's local time before the span is added, then
            // converted back to their original Kind.
            return dateTime.Kind == DateTimeKind.Local ?
                   dateTime.Add(timeSpan) :
                   timeZone.ToUniversalTime(timeZone.ToLocalTime(dateTime).Add(timeSpan)).ConvertToKind(dateTime.Kind, timeZone);
        }

        // Kind conversions.
        public static DateTime ConvertToKind(this DateTime dateTime, DateTimeKind kind, TimeZone timeZone)
        {
            if (dateTime.Kind == kind) 
            { 
                return dateTime; 
            }

            return kind == DateTimeKind.Local ? 
                   timeZone.ToLocalTime(dateTime) : 
                   DateTime.SpecifyKind(timeZone.ToUniversalTime(dateTime), kind);
        }

        // Day time methods.
        public static DateTime DayMinTime(this DateTime dateTime)
        {
            return DayMinTime(dateTime, TimeSpan.Zero);
        }

        public static DateTime DayMinTime(this DateTime dateTime, TimeSpan dayTurningTime)
        {
            return DayMinTime(dateTime, dayTurningTime, new TimeZone());
        }

        public static DateTime DayMinTime(this DateTime dateTime, TimeSpan dayTurningTime, TimeZone timeZone)
        {
            if (dayTurningTime.Duration() >= TimeSpan.FromDays(1))
            {
                throw new ArgumentOutOfRangeException("dayTurningTime", "The absolute value of dayTurningTime must be less than 24 hours.");
            }

            DateTimeKind kind = dateTime.Kind;
            // With a 06:00 turning time, 03:00 minus 6h is 21:00 the previous day; its Date is
            // that midnight, and adding 6h gives 06:00 on the previous day, the start of the day
            // containing 03:00.
            DateTime dayTurningDateTime = dateTime.Subtract(dayTurningTime);
            DateTime dayTurningLocal = kind == DateTimeKind.Local ? dayTurningDateTime : timeZone.ToLocalTime(dayTurningDateTime);
            dayTurningLocal = dayTurningLocal.Date.ConvertToKind(kind, timeZone);

            return dayTurningLocal.Add(dayTurningTime, timeZone);
        }

        public static DateTime DayMaxTime(this DateTime dateTime)
        {
            return DayMaxTime(dateTime, TimeSpan.Zero);
        }

        public static DateTime DayMaxTime(this DateTime dateTime, TimeSpan dayTurningTime)
        {
            return DayMaxTime(dateTime, dayTurningTime, new TimeZone());
        }

        public static DateTime DayMaxTime(this DateTime dateTime, TimeSpan dayTurningTime, TimeZone timeZone)
        {
            // Start of the following day minus one millisecond: with no turning time, 10:00 gives
            // 23:59:59.999 of the same day.
            return DayMinTime(Add(dateTime, TimeSpan.FromDays(1), timeZone), dayTurningTime, timeZone).AddMilliseconds(-1);
        }

        public static DateTime Truncate(this DateTime dateTime, long resolution)
        {
            if (resolution <= 0L) throw new ArgumentOutOfRangeException("resolution", "Resolution has to be a positive number.");
            // resolution is in ticks, so TimeSpan.TicksPerSecond drops fractions of a second; Kind
            // is kept.
            return new DateTime(dateTime.Ticks - dateTime.Ticks % resolution, dateTime.Kind);
        }
    }
}
