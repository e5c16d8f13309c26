/*
 * Works out the stored position hash again for each geocoder cache row, in chunks, and reports
 * progress through an optional callback. It returns how far it got so a later call can resume from
 * LastProcessedID. On an MSSQL run starting from 0, it first makes sure a clustered primary key on
 * geocoder_cache_id exists, truncating the table if adding the key fails. If that also fails, no
 * rows are processed. Rows are then read 20000 at a time after the last processed id, and only
 * rows whose hash changed are updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Privitix.DAO;

using NLog;

namespace Privitix.Geo.Geocoding.Maintenance
{
	public class Reindexer
	{
		#region Private maintenance methods
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Recalculates the position hash of every geocoder cache row, in chunks.
		/// </summary>
		/// <param name="lStartID">The last cache id already processed; 0 to start from the beginning.</param>
		/// <param name="delProgressChange">An optional delegate that will be called every time partial progress is made.</param>
		public ReindexResult ReindexCache(long lStartID, ProgressChanged delProgressChange)
		{
			ReindexResult result = new ReindexResult();
			// bIsFake stays true unless the key could not be added even after truncating, and it
			// decides whether the chunk loop runs.
			bool bIsFake = true;

			try
			{
				ExecDAO dao = new ExecDAO();
				if (lStartID == 0 && DAOFactory.DatabaseType == "MSSQL")
				{
					try
					{
						updateProgress(0, 3, "Adding Indexes", result, delProgressChange);
						dao.ExecuteNonQuery("IF OBJECT_ID('PK_geocoder_cache_id') IS NULL ALTER TABLE geocoder_cache ADD CONSTRAINT PK_geocoder_cache_id PRIMARY KEY CLUSTERED (geocoder_cache_id)");
					}
					catch
					{
						updateProgress(0, 3, "Flusing data", result, delProgressChange);
						try
						{
							dao.ExecuteNonQuery("TRUNCATE TABLE geocoder_cache");
							dao.ExecuteNonQuery("ALTER TABLE geocoder_cache ADD CONSTRAINT PK_geocoder_cache_id PRIMARY KEY CLUSTERED (geocoder_cache_id)");
						}
						catch
						{
							bIsFake = false;
						}
					}
				}
				if (bIsFake)
				{
					GeocoderCacheMaintenanceReaderDAO readDao = new GeocoderCacheMaintenanceReaderDAO();
					updateProgress(1, 3, "Collecting statistics", result, delProgressChange);
					result.Completed = false;
					result.LastProcessedID = lStartID;
					// Rows up to lStartID count as already processed, so a resumed run's
					// percentage starts where the last one stopped.
					result.RowsProcessed = readDao.Count(lStartID);
					result.TotalRows = readDao.Count(-1/*;-1 to get total rows count*/);
					List<CacheItem> list = null;
					do
					{
						// For example, 50000 of 200000 rows gives 0.25, shown as 25%, and a total
						// of zero shows 0.
						double dblProcessed = result.TotalRows == 0 ? 0 : (((double)result.RowsProcessed)/ (double)result.TotalRows);
						updateProgress(2, 3, Math.Round(dblProcessed*100,2) + "% recalculated", result, delProgressChange);
						// Copying the chunk into a list reads it to the end before any updates run
						// on the other DAO.
						list = new List<CacheItem>(readDao.Read(result.LastProcessedID, CHUNK_SIZE));						
						foreach (CacheItem item in list)
						{
							if(item.OldLonLatHash != item.NewLonLatHash)
							{
								dao.ExecuteNonQuery("UPDATE geocoder_cache SET lon_lat_hash = " + item.NewLonLatHash + " WHERE geocoder_cache_id = " + item.ID);
							}
						}
						if (list.Count > 0)
						{
							result.RowsProcessed += list.Count;
							// The next read starts after this chunk's last id, and an empty chunk
							// ends the loop.
							result.LastProcessedID = list[list.Count - 1].ID;
						}
						System.Threading.Thread.Sleep(50);
					} while (list.Count > 0);

					result.Completed = true;
					updateProgress(3, 3, "100% (" + result.RowsProcessed + " rows processed)", result, delProgressChange);
				}
				else
				{
					result.Completed = true;
					updateProgress(3, 3, "Failed. Please empty 'geocoder_cache' table ", result, delProgressChange);
				}

			}
			catch(Exception ex)
			{
				// An exception leaves Completed false with LastProcessedID at the last finished
				// chunk, so the caller can resume from there.
				updateProgress(3, 3, "Failed, resume next service restart", result, delProgressChange);
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				result.Completed = false;
			}
			finally
			{
				
			}
			return result;
		}
		
		#endregion
		public class ReindexResult
		{
			public bool Completed { get; set; }
			public long LastProcessedID { get; set; }
			public long RowsProcessed { get; set; }
			public long TotalRows {get;set;}
		}
		public delegate void ProgressChanged(int iStepCurrent, int iStepTotal, string message, ReindexResult partialResult);

		private static readonly int CHUNK_SIZE = 20000;

		/// <summary>
		/// Exceptions thrown by the callback are swallowed, so a failing progress handler cannot
		/// stop the reindex.
		/// </summary>
		private void updateProgress(int iStepCurrent, int iStepTotal, string message, ReindexResult result, ProgressChanged delProgressChange)
		{
			if (delProgressChange != null)
			{
				try
				{
					delProgressChange.Invoke(iStepCurrent, iStepTotal, message, result);
				}
				catch { }
			}
		}

	}
}
