/*
 * Treats two BOItem objects as equal when their ID values are equal, and hashes by ID to match,
 * for use in sets and distinct queries.
 */
using Privitix.DAO;
using System.Collections.Generic;

namespace Privitix.DAO
{
    public class ItemIDEqualityComparer<T> : IEqualityComparer<T> where T : BOItem
    {
        bool IEqualityComparer<T>.Equals(T x, T y)
        {
            return x.ID == y.ID;
        }

        int IEqualityComparer<T>.GetHashCode(T obj)
        {
            return obj.ID.GetHashCode();
        }
    }
}
