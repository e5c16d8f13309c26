using System;
using System.Collections;
using System.Collections.Generic;

namespace Privitix.Functional.Linq
{
    /// <summary>
    /// The query operators used by the framework. They run on System.Linq; this namespace only
    /// keeps the callers' imports and adds ForEach. Delegates are System's (written out, since
    /// Privitix.Functional has its own Func and Action). First() and FindIf come from
    /// Privitix.Collections.Enumerable; First() is also here so that files importing only this
    /// namespace find it, and wins where both are imported.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// As in System.Linq, the sequence operators are lazy. The source is read only when the
        /// result is enumerated, so changes made to it before then show up.
        /// </summary>
        public static IEnumerable<TResult> Select<TSource, TResult>(this IEnumerable<TSource> source, System.Func<TSource, TResult> selector)
        {
            return System.Linq.Enumerable.Select(source, selector);
        }

        /// <summary>
        /// The int passed to the selector is the zero-based position of the item.
        /// </summary>
        public static IEnumerable<TResult> Select<TSource, TResult>(this IEnumerable<TSource> source, System.Func<TSource, int, TResult> selector)
        {
            return System.Linq.Enumerable.Select(source, selector);
        }

        public static IEnumerable<TResult> SelectMany<TSource, TResult>(this IEnumerable<TSource> source, System.Func<TSource, IEnumerable<TResult>> selector)
        {
            return System.Linq.Enumerable.SelectMany(source, selector);
        }

        public static IEnumerable<TResult> SelectMany<TSource, TResult>(this IEnumerable<TSource> source, System.Func<TSource, int, IEnumerable<TResult>> selector)
        {
            return System.Linq.Enumerable.SelectMany(source, selector);
        }

        public static IEnumerable<TSource> Where<TSource>(this IEnumerable<TSource> source, System.Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.Where(source, predicate);
        }

        /// <summary>
        /// OfType skips nulls and items of other types. Cast throws InvalidCastException at the
        /// first mismatch, during enumeration.
        /// </summary>
        public static IEnumerable<TResult> OfType<TResult>(this IEnumerable source)
        {
            return System.Linq.Enumerable.OfType<TResult>(source);
        }

        public static IEnumerable<TResult> Cast<TResult>(this IEnumerable source)
        {
            return System.Linq.Enumerable.Cast<TResult>(source);
        }

        /// <summary>
        /// Stops at the first item, so it does not walk a long sequence.
        /// </summary>
        public static bool Any<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Any(source);
        }

        public static bool Any<TSource>(this IEnumerable<TSource> source, System.Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.Any(source, predicate);
        }

        /// <summary>
        /// True for an empty sequence.
        /// </summary>
        public static bool All<TSource>(this IEnumerable<TSource> source, System.Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.All(source, predicate);
        }

        /// <summary>
        /// Throws InvalidOperationException for an empty sequence or when nothing matches.
        /// FirstOrDefault returns default(TSource) instead, such as null or 0.
        /// </summary>
        public static TSource First<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.First(source);
        }

        public static TSource First<TSource>(this IEnumerable<TSource> source, System.Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.First(source, predicate);
        }

        public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.FirstOrDefault(source);
        }

        public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source, System.Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.FirstOrDefault(source, predicate);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a negative index or one at or past the end.
        /// </summary>
        public static TSource ElementAt<TSource>(this IEnumerable<TSource> source, int index)
        {
            return System.Linq.Enumerable.ElementAt(source, index);
        }

        public static int Count<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Count(source);
        }

        public static int Count<TSource>(this IEnumerable<TSource> source, System.Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.Count(source, predicate);
        }

        public static bool Contains<TSource>(this IEnumerable<TSource> source, TSource value)
        {
            return System.Linq.Enumerable.Contains(source, value);
        }

        public static bool Contains<TSource>(this IEnumerable<TSource> source, TSource value, IEqualityComparer<TSource> comparer)
        {
            return System.Linq.Enumerable.Contains(source, value, comparer);
        }

        /// <summary>
        /// Distinct and Union use the default equality comparer. Union drops duplicates from both
        /// sequences, Concat keeps them.
        /// </summary>
        public static IEnumerable<TSource> Distinct<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Distinct(source);
        }

        public static IEnumerable<TSource> Concat<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second)
        {
            return System.Linq.Enumerable.Concat(first, second);
        }

        public static IEnumerable<TSource> Union<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second)
        {
            return System.Linq.Enumerable.Union(first, second);
        }

        /// <summary>
        /// Take with a count of zero or less gives nothing. Skip with such a count gives
        /// everything, and past the end it gives nothing.
        /// </summary>
        public static IEnumerable<TSource> Take<TSource>(this IEnumerable<TSource> source, int count)
        {
            return System.Linq.Enumerable.Take(source, count);
        }

        public static IEnumerable<TSource> Skip<TSource>(this IEnumerable<TSource> source, int count)
        {
            return System.Linq.Enumerable.Skip(source, count);
        }

        /// <summary>
        /// Buffers the whole source at the first step of enumeration.
        /// </summary>
        public static IEnumerable<TSource> Reverse<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Reverse(source);
        }

        /// <summary>
        /// Ascending and stable: items with equal keys keep their source order.
        /// </summary>
        public static System.Linq.IOrderedEnumerable<TSource> OrderBy<TSource, TKey>(this IEnumerable<TSource> source, System.Func<TSource, TKey> keySelector)
        {
            return System.Linq.Enumerable.OrderBy(source, keySelector);
        }

        /// <summary>
        /// For an empty sequence, Min and Max throw InvalidOperationException for a value type and
        /// return null for a reference type.
        /// </summary>
        public static TSource Min<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Min(source);
        }

        public static TSource Max<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Max(source);
        }

        /// <summary>
        /// Checked arithmetic: for example, int.MaxValue plus 1 throws OverflowException. An empty
        /// sequence sums to 0.
        /// </summary>
        public static int Sum(this IEnumerable<int> source)
        {
            return System.Linq.Enumerable.Sum(source);
        }

        public static int Sum<TSource>(this IEnumerable<TSource> source, System.Func<TSource, int> selector)
        {
            return System.Linq.Enumerable.Sum(source, selector);
        }

        public static List<TSource> ToList<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.ToList(source);
        }

        public static TSource[] ToArray<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.ToArray(source);
        }

        /// <summary>
        /// Throws ArgumentException on a duplicate key and ArgumentNullException on a null key.
        /// </summary>
        public static Dictionary<TKey, TElement> ToDictionary<TSource, TKey, TElement>(this IEnumerable<TSource> source, System.Func<TSource, TKey> keySelector, System.Func<TSource, TElement> elementSelector)
        {
            return System.Linq.Enumerable.ToDictionary(source, keySelector, elementSelector);
        }

        /// <summary>
        /// Runs the action on every item, in order. A null source has no items (ObjectEventManager
        /// passes null when an event has no subscribers).
        /// </summary>
        public static void ForEach<TSource>(this IEnumerable<TSource> source, System.Action<TSource> action)
        {
            if (source == null)
                return;
            foreach (TSource item in source)
                action(item);
        }

        /// <summary>
        /// Runs the action on every item of an untyped collection (such as an ArrayList), in order.
        /// </summary>
        public static void ForEach(this IEnumerable source, System.Action<object> action)
        {
            // Unlike the typed overload, source must not be null here.
            foreach (object item in source)
                action(item);
        }
    }
}
