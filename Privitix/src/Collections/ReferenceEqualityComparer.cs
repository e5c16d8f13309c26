/*
 * Compares items by object identity, ignoring Equals and GetHashCode overrides, so equal but
 * distinct objects stay separate keys.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Privitix.Collections
{
    public class ReferenceEqualityComparer<T> : IEqualityComparer<T>
    {
        public static readonly ReferenceEqualityComparer<T> Default = new ReferenceEqualityComparer<T>();

        public bool Equals(T x, T y)
        {
	        return object.ReferenceEquals(x, y);
	    }

	    public int GetHashCode(T obj)
        {
	        // Identity hash, matching the identity test in Equals.
	        return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
