using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.Collections;
using Privitix.Threading;

using Privitix.DAO;
namespace Privitix.Geo
{
    #region SpatialCache<T>
    /// <summary>
    /// Base class for caching spartial objects
    /// </summary>
    /// <typeparam name="T">Spatial object type</typeparam>
    public abstract class SpatialCache<T>
        where T : ISpatialObject
    {
        /// <summary>
        /// Lock
        /// </summary>
        private ReaderWriterLock m_rwLock = new ReaderWriterLock();
        /// <summary>
        /// Id to spartial item
        /// </summary>
        private Dictionary<long, SpatialItemInfo<T>> m_IdToItem = new Dictionary<long, SpatialItemInfo<T>>();
        /// <summary>
        /// Cache with spartial items
        /// </summary>
        private RTree<SpatialItemInfo<T>> m_Cache = new RTree<SpatialItemInfo<T>>();
        /// <summary>
        /// Spatial index with loaded grid bounding box
        /// </summary>
        private RTree<int> m_Grid = new RTree<int>();
        /// <summary>
        /// Grid size
        /// </summary>
        private double m_dblGridSize;
        /// <summary>
        /// Capacity of cache
        /// </summary>
        private int m_iCapacity;
        /// <summary>
        /// Count of item in cache
        /// </summary>
        private int m_iCount;
        /// <summary>
        /// Grid count
        /// </summary>
        private int m_iGridCount;
        /// <summary>
        /// Call back
        /// </summary>
        /// <param name="box">Spatial area</param>
        /// <returns>Returns items</returns>
        protected abstract IEnumerable<T> LoadItems(BoundingBox box);
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iCapacity">Cache capacity</param>
        /// <param name="dblGridSize">Grid size (size of grid box in degree)</param>
        public SpatialCache(int iCapacity, double dblGridSize)
        {
            // Capacity is an item count, not bytes; grid size is in degrees, so cell edges fall on
            // multiples of it.
            m_iCapacity = iCapacity;
            m_dblGridSize = dblGridSize;
        }
        /// <summary>
        /// Get item assoicated with the id
        /// </summary>
        /// <param name="iID">Item id</param>
        /// <returns>Returns item associated with the id</returns>
        public T GetItem(long iID)
        {
            T returnValue = default(T);
            // A null or default item is returned when the id is not cached.
            using (TimedReaderWriterLock.ReaderLock(m_rwLock))
            {
                if (m_IdToItem.ContainsKey(iID))
                {
                    SpatialItemInfo<T> item = m_IdToItem[iID];
                    returnValue = item.Item;
                }
            }
            return (returnValue);
        }
        /// <summary>
        /// Add item to cache
        /// </summary>
        /// <param name="area">Item</param>
        public void AddItem(T area)
        {
            bool returnValue;
            using (TimedReaderWriterLock.ReaderLock(m_rwLock))
            {
                returnValue = m_IdToItem.ContainsKey(area.ID);
            }
            // The cheap read check skips the writer lock for known ids; the check is repeated
            // under the writer lock because another thread may add the id in between.
            if (returnValue == false)
            {
                using (TimedReaderWriterLock.WriterLock(m_rwLock))
                {
                    if (m_IdToItem.ContainsKey(area.ID) == false)
                    {
                        // Accessed starts at DateTime.MaxValue, meaning not counted yet; the first
                        // Find that returns the item increments the count.
                        SpatialItemInfo<T> p = new SpatialItemInfo<T>(area, DateTime.MaxValue);
                        m_Cache.Add(area.BoundingBox, p);
                        m_IdToItem[area.ID] = p;
                    }
                }
            }
        }
        /// <summary>
        /// Find items around the position
        /// </summary>
        /// <param name="pos">Position in WGS-84</param>
        /// <param name="dblToleranceMeter">Radius in meter around the given position which must be returned</param>
        /// <param name="searchOptions">Search options</param>
        /// <param name="filter">Filter</param>
        /// <returns>Returns items</returns>
        protected virtual List<T> Find(Position pos, double dblToleranceMeter, SearchOptions searchOptions, Predicate<T> filter)
        {
            // Eviction runs before the search so the count stays near capacity; the second check
            // under the writer lock stops two threads from evicting the same surplus.
            if (m_iCount > m_iCapacity)
            {
                using (TimedReaderWriterLock.WriterLock(m_rwLock))
                {
                    if (m_iCount > m_iCapacity)
                    {
                        RemoveLeastAccessed();
                    }
                }
            }
            if (filter == null)
            {
                // A null filter accepts every item, so callers may pass null.
                filter = (delegate(T item) { return (true); });
            }
            List<BoundingBox> boxes;
            using (TimedReaderWriterLock.ReaderLock(m_rwLock))
            {
                boxes = m_IsBoundsLoaded(pos, dblToleranceMeter);
            }

            if (boxes.Count > 0)
            {
                // The connection is ensured outside the writer lock so the lock is not held while
                // a connection is opened.
                DAOFactory.EnsureConnection();
                using (TimedReaderWriterLock.WriterLock(m_rwLock))
                {
                    // Missing cells are computed again under the writer lock because another
                    // thread may have loaded them after the read check.
                    boxes = m_IsBoundsLoaded(pos, dblToleranceMeter);
                    if (boxes.Count > 0)
                    {
                        foreach (BoundingBox box in boxes)
                        {
                            if (MoreAvailable == true)
                            {
                                // Items already present by id are skipped, so cells that overlap
                                // shared items never make duplicates.
                                foreach (T area in LoadItems(box))
                                {
                                    if (m_IdToItem.ContainsKey(area.ID) == false)
                                    {
                                        SpatialItemInfo<T> point = new SpatialItemInfo<T>(area, DateTime.MaxValue);
                                        m_Cache.Add(area.BoundingBox, point);
                                        m_IdToItem[area.ID] = point;
                                    }
                                }
                            }
                            // The cell is recorded as loaded even when MoreAvailable is false, so
                            // it is not requested again.
                            m_Grid.Add(box, m_iGridCount++);
                        }
                    }
                }
            }
            List<T> returnValue = new List<T>();
            List<SpatialItemInfo<T>> notFound = new List<SpatialItemInfo<T>>();
            using (TimedReaderWriterLock.ReaderLock(m_rwLock))
            {
                IEnumerable<SpatialItemInfo<T>> items;
                switch (searchOptions)
                {
                    default:
                    case SearchOptions.Within:
                        // The tree query is coarse; IsInside below applies the exact radius test.
                        items = m_Cache.Within(pos, dblToleranceMeter);
                        break;
                    case SearchOptions.Nearest:
                        items = m_Cache.Nearest(pos, dblToleranceMeter);
                        break;
                }
                foreach (SpatialItemInfo<T> item in items)
                {
                    try
                    {
                        // Only an item moving from the MaxValue state is counted, so touching it
                        // again does not inflate the count.
                        if (item.Accessed == DateTime.MaxValue)
                        {
                            Interlocked.Increment(ref m_iCount);
                        }
                        item.Touch();

                        if (filter(item.Item) == true)
                        {
                            if (item.Item.IsInside(pos, dblToleranceMeter) == true)
                            {
                                returnValue.Add(item.Item);
                            }
                        }

                    }
                    catch (NotFoundException)
                    {
                        // An item that throws NotFoundException is collected here and dropped
                        // from both the tree and the id map below, so later lookups do not return it.
                        notFound.Add(item);
                    }
                }
            }
            if (notFound.Count > 0)
            {
                using (TimedReaderWriterLock.WriterLock(m_rwLock))
                {
                    foreach (SpatialItemInfo<T> item in notFound)
                    {
                        SpatialItemInfo<T> current;
                        if (m_IdToItem.TryGetValue(item.Item.ID, out current) == true && current == item)
                        {
                            m_Cache.Delete(item.Item.BoundingBox, item);
                            m_IdToItem.Remove(item.Item.ID);
                            Interlocked.Decrement(ref m_iCount);
                        }
                    }
                }
            }
            return (returnValue);
        }
        /// <summary>
        /// Remove least accessed areas
        /// </summary>
        protected virtual void RemoveLeastAccessed()
        {
            // Frees the surplus plus ten percent of capacity, so eviction does not run again on
            // every call; with capacity 1000 and count 1050, 50 + 100 = 150 items are freed.
            int iToReleaseCount = (m_iCount - m_iCapacity) + (int)((m_iCapacity / 100.0) * 10);
            SpatialItemInfo<T>[] toRelease = new SpatialItemInfo<T>[iToReleaseCount];
            int iIndex = 0;
            int iMax = -1;

            // Get items to release
            foreach (SpatialItemInfo<T> item in m_IdToItem.Values)
            {
                // The first slots are filled directly while the index of the newest candidate is
                // kept in iMax.
                if (iIndex < iToReleaseCount)
                {
                    toRelease[iIndex] = item;
                    if ((iMax == -1) || (toRelease[iMax].Accessed < item.Accessed))
                    {
                        iMax = iIndex;
                    }
                }
                else
                {
                    // Once the array is full, an older item replaces the newest candidate and the
                    // newest is searched for again, leaving the oldest iToReleaseCount items.
                    if (toRelease[iMax].Accessed > item.Accessed)
                    {
                        toRelease[iMax] = item;
                        iMax = 0;
                        for (int iBubbleIndex = 0; iBubbleIndex < toRelease.Length; iBubbleIndex++)
                        {
                            if (toRelease[iMax].Accessed < toRelease[iBubbleIndex].Accessed)
                            {
                                iMax = iBubbleIndex;
                            }
                        }
                    }
                }
                iIndex++;
            }
            // Release items
            foreach (SpatialItemInfo<T> item in toRelease)
            {
                // Slots stay null when fewer items exist than the number to release.
                if (item != null)
                {
                    // Release resets Accessed to MaxValue, so the item is counted again on its
                    // next access; the item stays in the tree and id map.
                    item.Release();
                    m_iCount--;
                }
            }
        }
        /// <summary>
        /// Check if bounding boxes around the untill now are not loaded
        /// </summary>
        /// <param name="position">Position of object</param>
        /// <param name="dblTolerance">Range</param>
        /// <returns>Returns the unloaded bounding boxes around the point</returns>
        protected virtual List<BoundingBox> m_IsBoundsLoaded(Position position, double dblTolerance)
        {
            List<BoundingBox> returnValue = new List<BoundingBox>();

            // A zero or negative tolerance only checks the cell holding the position itself.
            BoundingBox box = m_CreateBox(position);

            if (dblTolerance > 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Moves the tolerance distance at 0, 90, 180 and 270 degrees to reach
                    // neighbouring cells the radius may cross.
                    Position posTol = position.Move(dblTolerance, (i * 90));
                    BoundingBox boxTol = m_CreateBox(posTol);
                    if (boxTol.Center.Equals(box.Center) == false)
                    {
                        if (m_Grid.Nearest(posTol, 0).Count == 0)
                        {
                            returnValue.Add(boxTol);
                        }
                    }
                }
            }

            // The centre cell is checked as well as the neighbouring cells.
            {
                if (m_Grid.Nearest(position, 0).Count == 0)
                {
                    returnValue.Add(box);
                }
            }
            return (returnValue);
        }
        /// <summary>
        /// Create a boundingbox arround the given position based on the 
        /// parameters given in the constructor
        /// </summary>
        /// <param name="pos">Position in WGS-84</param>
        /// <returns>Returns a bouding box</returns>
        protected virtual BoundingBox m_CreateBox(Position pos)
        {
            // Snaps the position down to the grid toward zero, then extends one cell away from
            // zero; for grid 0.5 and longitude 4.3, the edges are 4.0 and 4.5, and for -4.3 they
            // are -4.0 and -4.5.
            double dblLower = pos.Longitude - (pos.Longitude % m_dblGridSize);
            double dblLat = pos.Latitude - (pos.Latitude % m_dblGridSize);
            // A coordinate of exactly zero has sign 0, so its cell extends toward the negative
            // side.
            double dblMinLon = Math.Sign(pos.Longitude) > 0 ? dblLower + m_dblGridSize : dblLower - m_dblGridSize;
            double dblMinLat = Math.Sign(pos.Latitude) > 0 ? dblLat + m_dblGridSize : dblLat - m_dblGridSize;
            return new BoundingBox(Math.Min(dblLower, dblMinLon), Math.Max(dblLower, dblMinLon), Math.Min(dblLat, dblMinLat), Math.Max(dblLat, dblMinLat));
        }
        /// <summary>
        /// Get is more area available
        /// </summary>
        protected virtual bool MoreAvailable
        {
            // Subclasses return false to stop loading items while cells are still marked as
            // loaded.
            get { return (true); }
        }
        /// <summary>
        /// Gets the cache size
        /// </summary>
        protected int CacheSize
        {
            get 
            {
                using (TimedReaderWriterLock.ReaderLock(m_rwLock))
                {
                    return (m_Cache.Count);
                }
            }
        }

        private class SpatialItemInfo<Titem>
            where Titem : ISpatialObject
        {
            /// <summary>
            /// Object Lock
            /// </summary>
            private object oLock = new object();
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="item">Item</param>
            /// <param name="accessed">Last time accessed</param>
            public SpatialItemInfo(Titem item, DateTime accessed)
            {
                ID = item.ID;
                Item = item;
                Accessed = accessed;
            }
            /// <summary>
            /// Gets the id
            /// </summary>
            public long ID { get; private set; }
            /// <summary>
            /// Gets the item
            /// </summary>
            public Titem Item { get; private set; }
            /// <summary>
            /// Gets last time accessed
            /// </summary>
            public DateTime Accessed { get; private set; }
            /// <summary>
            /// Release item
            /// </summary>
            public void Release()
            {
                // The lock guards only the timestamp; Item.Release runs outside it.
                using (TimedLock.Lock(oLock))
                {
                    Accessed = DateTime.MaxValue;
                }
                Item.Release();
            }
            /// <summary>
            /// Touch item
            /// </summary>
            public void Touch()
            {
                using (TimedLock.Lock(oLock))
                {
                    Accessed = DateTime.UtcNow;
                }
            }
            /// <returns>Returns a hashcode of the item</returns>
            public override int GetHashCode()
            {
                // The hash uses only the id, so two infos for the same item hash alike.
                return (ID.GetHashCode());
            }
        }

        public enum SearchOptions
        {
            Within,
            Nearest
        }
    }
    #endregion
}
