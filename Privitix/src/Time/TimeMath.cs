/*
 * Rounds, floors and ceils DateTime values to multiples of a TimeSpan, and picks minimum or
 * maximum values. Floor and Ceiling measure from a base instant that defaults to
 * DateTime.MinValue. They shift by the base and round the tick offset with m_floor or m_ceiling.
 * Results that would fall outside the DateTime range are clamped, and the input's Kind is kept.
 */
using System;
using Privitix.Functional.Linq;

namespace Privitix.Time
{
    public static class TimeMath
    {
        public static DateTime Round(DateTime dateTime, TimeSpan timeSpan)
        {
            // MinValue and MaxValue pass through unchanged. With a 10-tick span, 13 ticks gives
            // (13+5+1)/10 = 1, so 10, and 15 gives 2, so 20; a zero span divides by zero.
            if (dateTime == DateTime.MinValue || dateTime == DateTime.MaxValue) return dateTime;
            long rounded = (dateTime.Ticks + timeSpan.Ticks / 2 + 1) / timeSpan.Ticks;
            return new DateTime(rounded * timeSpan.Ticks, dateTime.Kind);
        }

        public static DateTime Floor(DateTime dateTime, TimeSpan timeSpan)
        {
            return Floor(dateTime, timeSpan, DateTime.MinValue);
        }

        public static DateTime Floor(DateTime dateTime, TimeSpan timeSpan, DateTime baseDateTime)
        {
            // A dateTime before the base gives a negative offset, rounded away from the base: with
            // a 1h span, 90 minutes before the base floors to 2h before it.
            TimeSpan shifted = dateTime - baseDateTime;
            long floored = m_floor(shifted.Ticks, timeSpan);
            if (floored < DateTime.MinValue.Ticks - baseDateTime.Ticks) return DateTime.MinValue; // OVERFLOW AVOIDER
            return DateTime.SpecifyKind(baseDateTime.AddTicks(floored), dateTime.Kind);
        }

        public static DateTime Ceiling(DateTime dateTime, TimeSpan timeSpan)
        {
            return Ceiling(dateTime, timeSpan, DateTime.MinValue);
        }

        public static DateTime Ceiling(DateTime dateTime, TimeSpan timeSpan, DateTime baseDateTime)
        {
            TimeSpan shifted = dateTime - baseDateTime;
            long floored = m_ceiling(shifted.Ticks, timeSpan);
            if (floored > DateTime.MaxValue.Ticks - baseDateTime.Ticks) return DateTime.MaxValue; // OVERFLOW AVOIDER
            return DateTime.SpecifyKind(baseDateTime.AddTicks(floored), dateTime.Kind);
        }

        public static DateTime Min(DateTime dateTime, DateTime dateTimeOther)
        {
            // DateTime comparison ignores Kind; on equal ticks both Min and Max return the second
            // argument.
            return dateTime < dateTimeOther ? dateTime : dateTimeOther;
        }

        public static DateTime Min(DateTime dateTime, params DateTime[] dateTimes)
        {
            return new[] { dateTime }.Concat(dateTimes).Min();
        }

        public static DateTime Max(DateTime dateTime, DateTime dateTimeOther)
        {
            return dateTime > dateTimeOther ? dateTime : dateTimeOther;
        }

        public static DateTime Max(DateTime dateTime, params DateTime[] dateTimes)
        {
            return new[] { dateTime }.Concat(dateTimes).Max();
        }

        private static long m_floor(long dateTimeTicks, TimeSpan timeSpan)
        {
            // A negative span throws, and a zero span returns the ticks unchanged.
            if (timeSpan.Ticks < 0) throw new InvalidOperationException("TimeSpan can't be negative.");
            if (timeSpan.Ticks == 0) return dateTimeTicks;
            if (dateTimeTicks < 0) return -m_ceiling(Math.Abs(dateTimeTicks), timeSpan);
            long truncated = dateTimeTicks / timeSpan.Ticks;
            return truncated * timeSpan.Ticks;
        }

        private static long m_ceiling(long dateTimeTicks, TimeSpan timeSpan)
        {
            if (timeSpan.Ticks < 0) throw new InvalidOperationException("TimeSpan can't be negative.");
            if (timeSpan.Ticks == 0) return dateTimeTicks;
            if (dateTimeTicks < 0) return -m_floor(Math.Abs(dateTimeTicks), timeSpan);
            // Adding span - 1 before dividing rounds up: with 10 ticks, 11 gives 20 and 10 stays
            // 10.
            long truncated = (dateTimeTicks + timeSpan.Ticks - 1) / timeSpan.Ticks;
            return truncated * timeSpan.Ticks;
        }
    }
}
