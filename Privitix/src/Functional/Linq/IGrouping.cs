using System.Collections.Generic;

namespace Privitix.Functional.Linq
{
    /// <summary>
    /// A grouping that is similar to an IEnumerator
    /// </summary>
    /// <typeparam name="TKey">The Key</typeparam>
    /// <typeparam name="TElement">The Value</typeparam>
    public interface IGrouping<TKey, TElement> : IEnumerable<TElement>
    {
        /// <summary>
        /// Returns the key of the grouping
        /// </summary>
        TKey Key
        {
            // Key that every element in this grouping shares.
            get;
        }

    }
}
