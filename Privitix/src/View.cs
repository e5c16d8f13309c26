/*
 * Static helpers that build sequences over enumerables and lists, mostly as iterator blocks, so no
 * work (not even an argument check) runs until the result is enumerated, and each enumeration runs
 * it again. Constant(value), Count(start) and Circular over a non-empty range never end, so
 * callers must bound them, for example with ViewUntil or Zip. IsEmpty, NumElements,
 * GetFirstElement, Advance, Exhaust and ToArray run at once and return a result.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Privitix.Functional;
using Privitix.Collections;

namespace Privitix
{
	public static class View
	{
		public static IEnumerable<T> Filter<T>(IEnumerable<T> range, UnaryPredicate<T> pred)
		{
			foreach (var e in range)
				if (pred(e))
					yield return e;
		}
		
		public static IEnumerable<Tout> Map<T, Tout>(IEnumerable<T> range, UnaryFunction<T, Tout> map)
		{
			// Because Map is an iterator, these checks throw on the first MoveNext, not at the
			// call.
			if (range == null)
				throw new ArgumentNullException("range", "range is null.");
			
			if (map == null)
				throw new ArgumentNullException("map", "map is null.");
			
			foreach (var e in range) {
				yield return map(e);
			}
		}

		public static IEnumerable<T> ArrayRange<T>(IList<T> data, int startIndex, int count)
		{
			// Indices are not checked here; the indexer of data decides what happens when
			// startIndex + count passes its end.
			for (int i = 0; i < count; ++i)
				yield return data[startIndex + i];
		}
		
		public static IEnumerable<T> ArrayRange<T>(IList<T> data, int startIndex)
		{
			// Yields the tail: with Count 5 and startIndex 2, count is 3, giving items 2, 3 and 4.
			return ArrayRange(data, startIndex, data.Count - startIndex);
		}
		
		public static IEnumerable<T> Join<T>(params IEnumerable<T>[] ranges)
		{
			foreach (var range in ranges)
				foreach (var e in range)
					yield return e;
		}

		public static IEnumerable<T> Flatten<T>(IEnumerable<IEnumerable<T>> enumerables)
		{
			foreach (var enumerable in enumerables)
				foreach (var e in enumerable)
					yield return e;
		}

		public static IEnumerable<Pair<T0, T1>> Zip<T0, T1>(IEnumerable<T0> range0, IEnumerable<T1> range1)
		{
			using(var enum0 = range0.GetEnumerator())
			using(var enum1 = range1.GetEnumerator()) {
				// Ends at the shorter input; with lengths 3 and 5 it yields 3 pairs, and && leaves
				// enum1 unadvanced once enum0 ends.
				while (enum0.MoveNext() && enum1.MoveNext())
					yield return Factory.MakePair(enum0.Current, enum1.Current);
			}
		}
		
		public static IEnumerable<T> Reverse<T>(IList<T> list)
		{
			for (int i = list.Count - 1; i >= 0; i -= 1)
				yield return list[i];
		}
		
		public static IEnumerable<T> Downcast<T>(IEnumerable objList)
		{
			foreach (Object obj in objList)
				yield return (T)obj;
		}
		
		public static IEnumerable<T> Empty<T>()
		{
			yield break;
		}
		
		public static IEnumerable<T> Constant<T> (T value)
		{
			while (true) 
				yield return value;
		}
		
		public static IEnumerable<T> Constant<T>(T value, int count)
		{
			for (int index = 0; index < count; ++index)
				yield return value;
		}
		
		public static IEnumerable<T> EnumeratorView<T>(IEnumerator<T> e)
		{
			// Advances the caller's enumerator, sharing its position, and does not dispose it.
			while (e.MoveNext())
				yield return e.Current;
		}
		
		public static IEnumerable<T> WrapEnumerable<T>(IEnumerable<T> collection)
		{
			// Yields the same items through a new iterator object, disposing the enumerator when
			// enumeration finishes or is abandoned.
			using (IEnumerator<T> enumerator = collection.GetEnumerator())
				while (enumerator.MoveNext())
					yield return enumerator.Current;
		}

		public static bool IsEmpty(IEnumerable range)
		{
			// A fresh enumerator is taken each call and disposed afterwards.
			IEnumerator enumerator = range.GetEnumerator();
			try {
				return !enumerator.MoveNext();
			} finally {
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
		}
		
		public static int NumElements(IEnumerable range)
		{
			// Collections report Count without being enumerated.
			if (range is ICollection)
				return ((ICollection)range).Count;

			int numElements = 0;
			
			foreach (var e in range)
				++numElements;
			
			return numElements;
		}

		public static IEnumerable<T> Circular<T>(IEnumerable<T> range)
		{
			// Checked first so an empty range yields nothing instead of spinning forever in the
			// loop below; each pass re-enumerates range.
			bool rangeIsEmpty = View.IsEmpty(range);
			
			if(rangeIsEmpty)
				yield break;
			
			while (true)
				foreach (T value in range)
					yield return value;
		}
		
		public static IEnumerable<T> Unique<T>(IEnumerable<T> range)
		{
			// Only adjacent equal items collapse: 1, 1, 2, 1 yields 1, 2, 1.
			return Unique(range, (lhs, rhs) => object.Equals(lhs, rhs));
		}
		
		public static IEnumerable<T> Unique<T>(IEnumerable<T> range, BinaryPredicate<T, T> cmp)
		{
			using (IEnumerator<T> enumerator = range.GetEnumerator()) {
				if (!enumerator.MoveNext())
					yield break;
				
				bool hasValue = true;
				do {
					T value = enumerator.Current;
					
					// Skips followers equal to value; hasValue tells whether the skip stopped on a
					// new item, which becomes the next value, or at the end. For 1, 1, 2: yield 1
					// when 2 is reached, then yield 2 when MoveNext fails.
					while ((hasValue = enumerator.MoveNext()) && cmp(value, enumerator.Current)) 
						continue;
					
					yield return value;
				} while (hasValue);
			}
		}
		
		public static IEnumerable<T> ViewUntil<T>(IEnumerable<T> range, UnaryPredicate<T> pred)
		{
			using (IEnumerator<T> enumerator = range.GetEnumerator())
				while (enumerator.MoveNext()) {
					T value = enumerator.Current;
					// The first matching item is dropped along with everything after it.
					if (pred(value))
						yield break;
					yield return value;
				}
		}
		

		public static IEnumerable<int> Count(int start, int stop)
		{
			// Half-open: Count(2, 5) yields 2, 3, 4; nothing when start >= stop.
			for (int index = start; index < stop; ++index)
				yield return index;
		}

		public static IEnumerable<int> Count(int start)
		{
			// In an unchecked context start wraps from int.MaxValue to int.MinValue.
			while (true) 
				yield return start++;
		}

		public static IEnumerable<int> Count()
		{
			return Count(0);
		}

		public static IEnumerable<T> Peek<T, R>(IEnumerable<T> range, UnaryFunction<T, R> inspector)
		{
			foreach (T value in range) {
				// The inspector runs once per item as it is pulled, and its result is discarded.
				inspector(value);
				yield return value;
			}
		}
		
		public static IEnumerable<T> Permutation<T>(IList<T> list, IEnumerable<int> remapIndices)
		{
			// Indices may repeat or skip items, so the result can differ in length from list.
			foreach (int index in remapIndices)
				yield return list[index];
		}

		public static IEnumerable<T> Literal<T>(params T[] items)
		{
			foreach (T item in items)
				yield return item;
		}

		public static bool GetFirstElement<T>(IEnumerable<T> range, out T firstElem)
		{
			foreach(T e in range) {
				firstElem = e;
				return true;
			}
			
			firstElem = default(T);
			return false;
		}
		
		public static IEnumerable<T> FirstElement<T>(IEnumerable<T> range)
		{
			using(IEnumerator<T> enumerator = range.GetEnumerator())
				if (enumerator.MoveNext())
					yield return enumerator.Current;
		}

		public static IEnumerator<T> Advance<T>(IEnumerator<T> e, int numSteps)
		{
			// MoveNext's result is ignored, so stepping past the end leaves e exhausted without
			// error.
			while (numSteps-- > 0)
				e.MoveNext();

			return e;
		}
		
		public static void Exhaust(IEnumerator e)
		{
			while (e.MoveNext()) 
				continue;
		}
		
		public static T[] ToArray<T>(IEnumerable<T> range) 
		{
			// Enumerates range fully, so it never returns on an endless view.
			return new List<T>(range).ToArray();
		}


	}
}
