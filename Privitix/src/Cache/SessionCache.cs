using Privitix.Threading;

namespace Privitix.Cache
{
    /// <summary>
    /// Provides a session cache.
    /// </summary>
    public class SessionCache : FixedSizeCache
    {
        /// <summary>
        /// Gets the cache item.
        /// </summary>
        /// <param name="key">The unique cache key.</param>
        /// <returns></returns>
        public override object GetItem(string key)
        {
            return base.GetItem(key);
        }

        /// <summary>
        /// Removes an item from the cache at a specific key index.
        /// </summary>
        /// <param name="key">The key.</param>
        public override void Remove(string key)
        {
            base.Remove(key);
        }


        /// <summary>
        /// Clears this cache.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
        }

        /// <summary>
        /// Gets the cache item count.
        /// </summary>
        /// <returns>A count of cache items (-1 for unknown item count).</returns>
        public override int Count()
        {
            // Always -1 regardless of contents, so callers cannot size this cache through Count.
            return -1;
        }
    }

}
