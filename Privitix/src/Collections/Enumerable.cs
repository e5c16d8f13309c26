using System;
using System.Collections;
using System.Collections.Generic;

namespace Privitix.Collections
{
    /// <summary>
    /// Search and conversion helpers over any enumerable, callable as extension methods or
    /// statically. None of their extension forms shares a signature with System.Linq or
    /// Privitix.Functional.Linq except First and Last, whose optional default argument makes the
    /// LINQ form win where both are imported (C# prefers the overload needing no default).
    /// </summary>
    public static class Enumerable
    {
        public static IEnumerable<T> Empty<T>()
        {
            return new T[0];
        }

        /// <summary>
        /// Returns the first item, or defaultValue (null unless given) when there is none.
        /// </summary>
        public static T First<T>(this IEnumerable<T> range, T defaultValue = default(T))
        {
            foreach (T item in range)
                return item;
            return defaultValue;
        }

        /// <summary>
        /// Returns the last item, or defaultValue (null unless given) when there is none.
        /// </summary>
        public static T Last<T>(this IEnumerable<T> range, T defaultValue = default(T))
        {
            T last = defaultValue;
            foreach (T item in range)
                last = item;
            return last;
        }

        public static bool IsEmpty<T>(this IEnumerable<T> range)
        {
            foreach (T item in range)
                return false;
            return true;
        }

        /// <summary>
        /// True when the list is null or holds no text other than null, empty or white space.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this IEnumerable<string> range)
        {
            if (range == null)
                return true;
            foreach (string item in range)
            {
                if (!String.IsNullOrWhiteSpace(item))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first item that matches, or the default value (null) when none does.
        /// </summary>
        public static T FindIf<T>(this IEnumerable<T> range, Predicate<T> match)
        {
            foreach (T item in range)
            {
                if (match(item))
                    return item;
            }
            return default(T);
        }

        public static IEnumerable<T> FindAll<T>(this IEnumerable<T> range, Predicate<T> match)
        {
            foreach (T item in range)
            {
                if (match(item))
                    yield return item;
            }
        }

        public static bool Exists<T>(this IEnumerable<T> range, Predicate<T> match)
        {
            foreach (T item in range)
            {
                if (match(item))
                    return true;
            }
            return false;
        }

        public static int Count<T>(IEnumerable<T> range, Predicate<T> match)
        {
            int iCount = 0;
            foreach (T item in range)
            {
                if (match(item))
                    ++iCount;
            }
            return iCount;
        }

        public static IEnumerable<TOutput> ConvertAll<TInput, TOutput>(this IEnumerable<TInput> range, Converter<TInput, TOutput> converter)
        {
            foreach (TInput item in range)
                yield return converter(item);
        }

        /// <summary>
        /// Keeps the first item of every key, in the order of the range.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(IEnumerable<T> range, Func<T, TKey> keySelector)
        {
            HashSet<TKey> setKeys = new HashSet<TKey>();
            foreach (T item in range)
            {
                if (setKeys.Add(keySelector(item)))
                    yield return item;
            }
        }

        /// <summary>
        /// Runs through all ranges one after the other, each item cast to T, so ranges of
        /// different (or non-generic) collection types can be walked together.
        /// </summary>
        public static IEnumerable<T> ForEachAll<T>(params IEnumerable[] ranges)
        {
            foreach (IEnumerable range in ranges)
            {
                if (range == null)
                    continue;
                foreach (object item in range)
                    yield return (T)item;
            }
        }

        /// <summary>
        /// The defined values of the enum T whose bits are all set in flags, in ascending value
        /// order; combined values (such as Weekdays) are included when all their bits are set.
        /// </summary>
        public static T[] GetEnumeration<T>(T flags) where T : struct
        {
            ulong ulFlags = Convert.ToUInt64(flags);
            List<T> lstResult = new List<T>();
            foreach (T value in (T[])Enum.GetValues(typeof(T)))
            {
                ulong ulValue = Convert.ToUInt64(value);
                if (ulValue != 0 && (ulFlags & ulValue) == ulValue)
                    lstResult.Add(value);
            }
            return lstResult.ToArray();
        }
    }
}
