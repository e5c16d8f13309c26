using System;

namespace Privitix.Geo.Geocoding.Providers
{   
    /// <summary> Pool of caching providers, one per application
    /// 
    /// </summary>
    public class MemoryCacheGeocoderPool
    {
        /// <summary> Memory cache
        /// 
        /// </summary>
        private static System.Collections.Generic.Dictionary<int, MemoryCacheGeocoderProvider> _cache = new System.Collections.Generic.Dictionary<int, MemoryCacheGeocoderProvider>();

        /// <summary> Reader/writer lock
        /// 
        /// </summary>
        private static System.Threading.ReaderWriterLock _lock = new System.Threading.ReaderWriterLock();
        
        /// <summary> Get or create cache
        /// 
        /// </summary>
        /// <param name="iAppID">Application id
        /// 
        /// </param>
        /// <returns> A provider
        /// 
        /// </returns>
        public static MemoryCacheGeocoderProvider Get(int iAppID)
        {
            // Stays null when the id is absent, which is what triggers creation.
            MemoryCacheGeocoderProvider cache;
            using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(_lock))
                _cache.TryGetValue(iAppID, out cache);
            // A miss under the read lock only means no provider was seen then; another thread may
            // add one before the write lock is taken, so the lookup is repeated under it.
            if (cache == null)
            {
                // Checking again under the write lock keeps exactly one provider per application
                // id, so every caller shares the same cache instance.
                using (Privitix.Threading.TimedReaderWriterLock.WriterLock(_lock))
                    if (_cache.TryGetValue(iAppID, out cache) == false)
                        _cache[iAppID] = cache = new MemoryCacheGeocoderProvider(0);
            }
            return cache;
        }
    }
}
