/*
 * Keeps one process-wide spatial cache of locations, built lazily with a capacity and grid size
 * taken from site settings or the defaults, and lets callers fetch a location by ID or search
 * around a position, optionally limited to categories. When the base cache needs data for an area,
 * LoadItems reads the locations inside that bounding box and wraps each in a bag. Clearing drops
 * the singleton so the next GetCache call builds a fresh cache. A nested mirrorer sends a "clear"
 * operation to peers, which drop their own singleton on receipt without sending it on again.
 */
#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;


using Privitix;
using Privitix.Geo;
using Privitix.Threading;
using Privitix.Directory;
using Privitix.Reflection;

#endregion

namespace WelmeRel.PointsOfInterest
{
	public class POICache : SpatialCache<LocationCacheBag>
	{
		private static readonly int DefaultCapacity = 20000;
		private static readonly double DefaultGridSize = 0.05;
		private static POICache m_Singleton = null;
		private static object m_SingletonLock = new object();

		/// <summary>
		/// Double-checked locking: the outer null test skips the lock once the cache exists, and
		/// the inner test stops a second thread that passed the outer test from building another
		/// instance. The settings values are unboxed directly, so a stored capacity must be a boxed
		/// int and a grid size a boxed double, or the cast throws InvalidCastException.
		/// </summary>
		public static POICache GetCache()
        {
            if (m_Singleton == null)
            {
                using (TimedLock.Lock(m_SingletonLock, "POICache.GetCache()"))
                {
                    if (m_Singleton == null)
                    {
                        object objCapacity = SettingsManager.GetSiteSettings().GetValue("POI_CACHE_CAPACITY");
                        int iCapacity = objCapacity != null ? (int)objCapacity : DefaultCapacity;

                        object objGridSize = SettingsManager.GetSiteSettings().GetValue("POI_GRID_SIZE");
                        double dblGridSize = objGridSize != null ? (double)objGridSize : DefaultGridSize;

                        m_Singleton = new POICache(iCapacity, dblGridSize);
                    }
                }
            }
            return m_Singleton;
        }

        /// <summary>
        /// Clears locally first, then asks the mirrorer to clear the cache on peers.
        /// </summary>
        public static void ClearSingleton()
        {
            // Clear the singleton
            _ClearSingleton();

            // Propagate changes
            new POICacheMirrorer().PropagateClear();
        }
        /// <summary>
        /// Shared by the local and the mirrored clear. It never propagates, so a peer handling a
        /// mirrored clear does not send it back out.
        /// </summary>
        private static void _ClearSingleton()
        {
            using (TimedLock.Lock(m_SingletonLock, "POICache.ClearSingleton()"))
            {
                m_Singleton = null;
            }
        }

		public POICache() : base(DefaultCapacity, DefaultGridSize) { }

		public POICache(int iCapacity, double dblGridSize) : base(iCapacity, dblGridSize) { }

        public Location GetByID( long ID)
        {

            LocationCacheBag lcb = GetItem(ID);
            if (lcb != null)
                return lcb.GetLocation();
            else
                return null;

        }

        public List<Location> Find(Position pos, double distance)
        {
            // The cast on null picks the predicate overload of the base Find, and each returned
            // bag is unwrapped into its Location.
            return (Find(pos, distance, 0, (Predicate<LocationCacheBag>)null).ConvertAll( ( lcb) => lcb.GetLocation()));
        }


        public List<Location> Find(Position pos, double distance,  int[] arrCategories)
        {
            // A null or empty category array accepts every bag. Otherwise a bag is kept only if
            // its location's CategoryID is in the array: with {3, 7}, a category 7 location is
            // kept and a category 5 one is dropped.
            return (Find(pos, distance, 0,  (  ( lcb) => { return (arrCategories == null || arrCategories.Length == 0 || 
                                                                    Array.IndexOf(arrCategories, lcb.GetLocation().CategoryID) > -1) ? true : false; } )).ConvertAll( ( lcb) => lcb.GetLocation()));
        }




		/// <summary>
		/// An iterator, so the reader is created and queried only when the base class enumerates
		/// the result.
		/// </summary>
		protected override IEnumerable< LocationCacheBag> LoadItems( BoundingBox box)
        {
			LocationReader locationReader = new LocationReader();
			foreach( Location loc in locationReader.GetByBoundingBox( box))
			{
				yield return new LocationCacheBag( loc);

			}

		}



        #region POICacheMirrorer

        /// <summary>
        /// Sends and receives cache-clear messages through an RPC mirrorer, with mirroring switched
        /// on at construction.
        /// </summary>
        internal class POICacheMirrorer : IMirrored
        {
            internal POICacheMirrorer()
            {
                EnableMirroring = true;
                Mirrorer = new RPCMirrorer(this);
            }

            #region IMirrored Members

            public Mirrorer Mirrorer { get; set; }

            public bool EnableMirroring { get; set; }

            public void PropagateClear()
            {
                Mirrorer.PropagateChanges(new MirroredMutatedArgument(this)
                .AddArgument("operation", "clear"));
            }
            /// <summary>
            /// Only the "clear" operation is acted on; any other operation value is ignored.
            /// </summary>
            public void HasMutated(MirroredMutatedArgument change)
            {
                string strOperation = change.GetArgument<string>("operation");

                // Check if this is a clear
                if (strOperation == "clear")
                {
                    // Clear
                    _ClearSingleton();
                }
            }
            #endregion
        }

        #endregion

    }
}
