/*
 * Builds an IEqualityComparer from two delegates; GetHashCode returns 0 for null without calling
 * the hash delegate, while Equals passes nulls straight to the comparer.
 */
namespace Privitix.Collections
{
	using System.Collections.Generic;
	using Privitix.Functional;

	public class CustomEqualityComparer<T> : IEqualityComparer<T>
	{
		private Func<T, int> hashCoder;
		private Func<T, T, bool> comparer;

		public CustomEqualityComparer(Func<T, int> hashCoder, Func<T, T, bool> comparer)
		{
			this.hashCoder = hashCoder;
			this.comparer = comparer;
		}

		public bool Equals(T x, T y) 
		{
			return comparer(x, y);
		}

		public int GetHashCode(T obj)
		{
			return (obj != null) ? hashCoder(obj) : 0;
		}
	}

}
