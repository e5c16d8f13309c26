/*
 * Keeps locations in memory keyed by a Hilbert-curve cell key of their position, so a lookup for
 * any position in the same cell returns the cached location. Entries are spread over one Hashtable
 * per shard, picked from the key modulo the shard count. Cache stores entries and then calls
 * _cleanup, which evicts the least recently touched entries once a shard passes its share of the
 * configured capacity; ReverseGeocode reads without locking and refreshes the entry's access time.
 * A single flag shared by all shards lets only one cleanup run at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Privitix.Geo.Index;
using Privitix.Threading;

namespace Privitix.Geo.Geocoding.Providers
{
    /// <summary>
    /// Implements an address search provider using a memory-caced.
    /// </summary>
    /// <remarks>Provides support for use across multiple sharded databases.</remarks>
	public class MemoryCacheGeocoderProvider
	{
        /// <summary>
        /// Resolution 22 sets the cell size; locations whose positions fall in the same cell share
        /// a key, and the later one overwrites the earlier.
        /// </summary>
        private HilbertIndex2D _index = HilbertIndex2D.Create(HilbertIndexResolution, new LinearProjection());
        
        private const int HilbertIndexResolution = 22;

        private static MemoryCacheGeocoderProvider _singleton = null;

        private Dictionary<int, Hashtable> _dicShards = new Dictionary<int, Hashtable>();

        private int _iShards = 0;

        private bool _bCleanupActive = false;

        /// <summary>
        /// 0 means the setting has not been read yet.
        /// </summary>
        private int _iCapacity = 0;

        /// <summary>
        /// Pairs a location with its key and last access time in UTC ticks; CompareTo orders by
        /// that time, oldest first, which is the order _cleanup evicts in.
        /// </summary>
        private class CachedLocation : IComparable
        {
            private readonly ulong _key;
            private long _accessed;

            public CachedLocation(Location loc, ulong key)
            {
                Location = loc;
                Accessed = DateTime.UtcNow.Ticks;
                _key = key;
            }
            public Location Location
            {
                get;
                private set;
            }
            public long Accessed
            {
                get
                {
                    return _accessed;
                }
                private set
                {
                    _accessed = value;
                }
            }
            public ulong Key
            {
                get
                {
                    return _key;
                }
            }
            public void Touch()
            {
                // Interlocked makes the 64-bit write atomic, since lookups touch entries without
                // holding the shard lock.
                System.Threading.Interlocked.Exchange(ref _accessed, DateTime.UtcNow.Ticks);
            }
            public int CompareTo(Object obj)
            {
                return Accessed.CompareTo(((CachedLocation)obj).Accessed);
            }
        }


        public static MemoryCacheGeocoderProvider Singleton
        {
            get
            {
                // The unlocked test avoids the lock once the instance exists; the second test
                // inside the lock stops two threads that both saw null from each creating one.
                if (_singleton == null)
                {
                    using (TimedLock tl = TimedLock.Lock(typeof(MemoryCacheGeocoderProvider), "MemoryCacheGeocoderProvider.Singleton"))
                    {
                        if (_singleton == null) // Check again once we got the lock.
                            _singleton = new MemoryCacheGeocoderProvider(0);
                    }

                }
                return _singleton;
            }
        }

        public MemoryCacheGeocoderProvider(int iShards)
        {
            // 0 takes the shard count from DAOFactory.
            _iShards = (iShards == 0) ? Privitix.DAO.DAOFactory.Shards : iShards;

            for (int i = 0; i < _iShards; i++)
            {
                _dicShards[i] = new Hashtable(Capacity / _iShards);
            }
        }
        private Hashtable _Cache(ulong ulKey)
        {
            // Casting the ulong key to int keeps its low 32 bits, which may be negative, and the
            // remainder then carries that sign; Math.Abs folds it into 0 to shards-1. With 4
            // shards an int value of -7 gives -3, so shard 3.
            return _dicShards[Math.Abs((int)ulKey % _iShards)];
        }


        /// <summary>
        /// Performs a reverse geocode by looking up the position in the memory cache.
        /// </summary>
        /// <returns>
        /// A value indicating if a cached location was found for the position.
        /// </returns>
        public bool ReverseGeocode(Position position, out Location location)
        {
            location = _searchMemoryCache(position);
            return location != null;
        }

        protected virtual int Capacity
        {
            get
            {
                if (_iCapacity == 0)
                {
                    string strSize = System.Configuration.ConfigurationManager.AppSettings["GeocodeMemCache"];
                    // TryParse leaves 0 for a missing or non-numeric setting, which then falls to
                    // the 10000 default.
                    Int32.TryParse(strSize, out _iCapacity);
                    if (_iCapacity == 0)
                        _iCapacity = 10000;
                }
                // With the default 10000 and 4 DAO shards this returns 2500, and FlushSize returns
                // 250.
                return _iCapacity / Privitix.DAO.DAOFactory.Shards;
            }
        }

        protected virtual int FlushSize
        {
            get
            {
                return Capacity / 10; 
            }
        }

        public void Cache(List<Location> lstLocations)
        {
            // Locations without a Position are dropped, since they cannot be keyed.
            var lstCachedLocations = lstLocations.FindAll(m => m.Position != null).ConvertAll<CachedLocation>(_location => new CachedLocation(_location, _index.PositionToKey(_location.Position)));
            if (lstLocations.Count > 0)
            {
                foreach (CachedLocation cachedLoc in lstCachedLocations)
                {
                    Hashtable cache = _Cache(cachedLoc.Key);
                    // TryEnter does not wait, so if another thread holds this shard the location
                    // is not cached; _cleanup runs after the lock is released and takes the shard
                    // lock itself.
                    if (System.Threading.Monitor.TryEnter(cache))
                    {
                        try
                        {
                            cache[cachedLoc.Key] = cachedLoc;
                        }
                        finally
                        {
                            System.Threading.Monitor.Exit(cache);
                        }
                        _cleanup(cache);
                    }
                }
            }
        }
        public void Clear()
        {
            foreach (Hashtable cache in _dicShards.Values)
            {
                using (TimedLock tl = TimedLock.Lock(cache, "Clear"))
                {
                    cache.Clear();
                }
            }
        }

        private Location _searchMemoryCache(Position position)
        {
            Location result = null;

            ulong key = _index.PositionToKey(position);
            Hashtable cache = _Cache(key);
            // The as-cast yields null for a missing key, which becomes a cache miss.
            CachedLocation cachedLoc = cache[key] as CachedLocation;
            if (cachedLoc != null)
            {
                result = cachedLoc.Location;
                cachedLoc.Touch();
            }

            return result;
        }
        private void _cleanup(Hashtable cache)
        {
            // The values from Capacity and FlushSize are divided again by the shard count: with
            // 2500, 250 and 4 shards, a shard is trimmed once it passes 625 entries, removing its
            // 62 oldest.
            int iFlushSize = FlushSize / _iShards;
            int iCapacity = Capacity / _iShards;

            // The unlocked flag test skips the lock in the common case; the flag is tested again
            // under the lock before it is set.
            if (cache.Count > iCapacity && !_bCleanupActive)
            {
                bool bActiveFlag = false;
                try
                {
                    CachedLocation[] values = null;
                    using (TimedLock tl = TimedLock.Lock(cache, "_cleanup() _CleanupActive"))
                    {
                        if (!_bCleanupActive)
                        {
                            _bCleanupActive = true;
                            bActiveFlag = true;
                            // When the flush size exceeds the entry count the shard is emptied
                            // instead; the return still runs the finally block, which clears the
                            // flag.
                            if (iFlushSize > cache.Count)
                            {
                                cache.Clear();
                                return;
                            }
                            else
                            {
                                values = new CachedLocation[cache.Count];

                                int i = 0;
                                foreach (CachedLocation cachedLoc in cache.Values)
                                {
                                    values[i++] = cachedLoc;
                                }
                            }
                        }
                        else
                        {
                            return;
                        }
                    }

                    // Sorting the snapshot outside the lock leaves the shard open to lookups and
                    // writes meanwhile; the smallest Accessed values come first.
                    Array.Sort(values);

                    using (TimedLock tl = TimedLock.Lock(cache, "_cleanup() remove old entries"))
                    {
                        for (int i = 0; i < iFlushSize; i++)
                            cache.Remove(values[i].Key);
                    }
                }
                finally
                {
                    // Only the call that set the flag resets it, so a call that found a cleanup
                    // already running cannot clear that run's flag.
                    if (bActiveFlag)
                        _bCleanupActive = false;
                }
            }
        }
	}
}
