/*
 * Process-wide cache of reusable Geocoder instances, grouped by application ID, each group a stack
 * of at most MAX_CAPACITY entries. Get pops a pooled geocoder or builds a fresh one through
 * GeocoderFactory; Release pushes it back. Clear empties every group and sends a "clear" operation
 * through the mirrorer so mirrored copies drop their geocoders too.
 */
using System;
using System.Collections;

using Privitix.Collections;
using Privitix.Threading;

namespace Privitix.Geo.Geocoding
{
    public class GeocoderPool : IMirrored
    {
		public static readonly int MAX_CAPACITY = 20;

		private static GeocoderPool _instance = new GeocoderPool();
		private Mirrorer _mirrorer;
		private Hashtable _pools = new Hashtable();
		private Object _poolLock = new Object();

		private GeocoderPool() 
		{
			_mirrorer = new RPCMirrorer(this);
			EnableMirroring = true;
		}

		public static GeocoderPool GetPool() 
		{
			return _instance;
		}

		public static void ClearSingleton() 
		{
			_instance = new GeocoderPool();
		}

		#region IMirrored

		public bool EnableMirroring { get; set; }
		public Mirrorer Mirrorer { get { return _mirrorer; } set { _mirrorer = value; } }
		public void HasMutated(MirroredMutatedArgument change) 
		{
			// Clears the current singleton directly without calling Clear, so the received change
			// is not propagated again.
			if (change.GetArgument<string>("operation") == "clear")
				GetPool()._Clear();
		}

		#endregion // IMirrored

		public Geocoder Get(int iApplicationID) 
		{
			return GetPool(iApplicationID).Get();
		}

        public void Release(int iApplicationID, Geocoder geocoder) 
        {
			GetPool(iApplicationID).Release(geocoder);
		}

		/// <summary>
		/// Clear and re-pool geocoders
		/// </summary>
		public void Clear() 
		{
			_Clear();
			Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("operation", "clear"));
		}

		/// <summary>
		/// Clear geocoders
		/// </summary>
		private void _Clear() 
		{
			using (TimedLock.Lock(_poolLock)) {
				_pools.Clear();
			}
		}


        private PoolByApplication GetPool(int iApplicationID) 
        {
			// Unlocked read first; the lock and second ContainsKey check below keep two threads
			// from each creating a pool for the same application.
			PoolByApplication pool = (_pools[iApplicationID] as PoolByApplication);
			if (pool == null) {				
				using (TimedLock.Lock(_poolLock)) {
					if (!_pools.ContainsKey(iApplicationID)) {
						_pools[iApplicationID] = new PoolByApplication(iApplicationID);
					}
				}
				pool = (_pools[iApplicationID] as PoolByApplication);
			}
			return pool;
		}

        private class PoolByApplication
        {
			private int _ApplicationID;
			private ConcurrentStack<Geocoder> _pool = new ConcurrentStack<Geocoder>();

            public PoolByApplication(int iApplicationID)
            {
				_ApplicationID = iApplicationID;
			}

			public Geocoder Get() 
			{
				Geocoder retval = _pool.Pop();
				if (retval != null)
					return retval;
				// Can be null when no geocoder is configured for the application.
				return CreateProvider();
			}

            public void Release(Geocoder geocoder)
            {
				// Geocoders released while the stack is full are simply dropped.
				if (_pool.Count < MAX_CAPACITY)
					_pool.Push(geocoder);
			}

			private Geocoder CreateProvider() 
			{
				return new GeocoderFactory().GetGeocoderByApplicationId(_ApplicationID);
			}
		}
    }
}
