/*
 * Reads geocoder cache rows in id order for reindexing. Read fetches one page of rows by id, using
 * the SQL dialect chosen from DAOFactory.DatabaseType. It wraps each row in a CacheItem that keeps
 * the stored hash and works out a new one from lon and lat. Count gives row totals. Both methods
 * set m_strSQL before Execute, and the base reads it back through GetSqlCommand.
 */
#region Using directives
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;
using Privitix.Geo.Geocoding.Providers;
#endregion

namespace Privitix.Geo.Geocoding.Maintenance
{
	struct CacheItem
	{
		private long m_ID;
		private long m_HashOld;
		private long m_HashNew;
		
		internal CacheItem(long ID,long lHashOld, double dblLongitude, double dblLatitude)
		{
			m_ID = ID;
			m_HashOld = lHashOld;
			// The new hash is worked out when the item is built, so comparing old and new shows
			// whether the stored hash is out of date.
			m_HashNew = CacheGeocoderProvider.PositionToHash(dblLongitude,dblLatitude);
		}

		internal long ID
		{
			get { return m_ID; }
		}
		internal long NewLonLatHash
		{
			get { return m_HashNew; }
		}
		internal long OldLonLatHash
		{
			get { return m_HashOld; }
		}
	}

	class GeocoderCacheMaintenanceReaderDAO : DAOReaderBase
	{
		#region DAO Methods
		/// <summary>
		/// Keyset paging: rows with id above lStartID, at most iCount of them, in ascending id
		/// order.
		/// </summary>
		internal IEnumerable<CacheItem> Read(long lStartID, int iCount)
		{
			if (DAOFactory.DatabaseType == "MySQL")
			{
				m_strSQL = "SELECT geocoder_cache_id, lon_lat_hash, lon, lat FROM geocoder_cache WHERE geocoder_cache_id > " + lStartID + " ORDER BY geocoder_cache_id LIMIT " + iCount;
			}
			else
			{
				m_strSQL = "SELECT TOP(" + iCount + ") geocoder_cache_id, lon_lat_hash, lon, lat FROM geocoder_cache WHERE geocoder_cache_id > " + lStartID + " ORDER BY geocoder_cache_id";
			}

			foreach (IDataReader dr in Execute())
			{
				// The id column is read with GetInt32 and widened to long.
				CacheItem item = new CacheItem(dr.GetInt32(0), dr.GetInt64(1),dr.GetDouble(2), dr.GetDouble(3));
				yield return item;
			}
		}

		internal long Count(long lToID)
		{
			long result = 0;
			// A negative lToID counts all rows, and any other value counts rows up to and
			// including that id.
			m_strSQL = "SELECT COUNT(geocoder_cache_id) AS cnt FROM geocoder_cache " + (lToID >= 0 ? " WHERE geocoder_cache_id <= " + lToID : "");
			foreach (IDataReader dr in Execute())
			{
				result = GetLong(dr, "cnt");
			}
			return result;
		}
		#endregion
		#region OtherBaseMethods
		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}
		#endregion

		#region Private member variables
		private string m_strSQL;
		#endregion
	}
}
