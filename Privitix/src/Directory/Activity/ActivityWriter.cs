/*
 * Writes one activity row per cache key, serialising database access per key through lock objects
 * kept in a static dictionary. LockLoadAndUpdate finds or creates the key's lock, loads the live
 * or latest row, then either moves its timestamp or fills a new row, and saves. Update failures
 * are swallowed. RemoveLock drops a key's lock object when ActivityCache discards that key.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory.DAO;
using Privitix.Directory.Activity.DAO;
using Privitix.Threading;

namespace Privitix.Directory.Activity
{
	/// <summary>
	/// Use this class to deposit new or update current activities in database.
	/// </summary>
	public class ActivityWriter : BOItem
	{
		/// <summary>
		/// Deposit lock to make sure that all access goes via cache.
		/// </summary>
		static object m_oLock = new object();
		/// <summary>
		/// Key equality ignores IP, so one lock object serves each session, application and
		/// interface combination.
		/// </summary>
		static Dictionary<ActivityCache.Key, Object> m_dicKeyLocks = new Dictionary<ActivityCache.Key, object>();

		public ActivityWriter()
		{
			SetDaoObject(DirDAOFactory.GetDAOFactory().GetActivityWriterDAO());
		}

		protected virtual ActivityWriterDAOSQL DAO
		{
			get { return (ActivityWriterDAOSQL)DaoBaseObject; }
		}

		private bool TryLoad(ActivityCache.Key key, bool bLive)
		{
			return DAO.TryLoad(key.SessionID, key.ApplicationID, key.Interface, bLive);
		}


		private void AddNew(ActivityCache.Key key, DateTime dtTimestamp, ActivityOptions options)
		{
			// Start must be assigned before Timestamp, because the Timestamp setter drops values
			// earlier than Start.
			DAO.SessionID = key.SessionID;
			DAO.ApplicationID = key.ApplicationID;
			DAO.IP = key.IP;
			DAO.Interface = key.Interface;
			DAO.Start = dtTimestamp;
			DAO.Timestamp = dtTimestamp;
			DAO.StartIsLogin = ((options & ActivityOptions.Login) != 0);
			DAO.LoggedOut = ((options & ActivityOptions.Logout) != 0);
		}

		public void LockLoadAndUpdate(ActivityCache.Key key, bool bLive, DateTime dtTimestamp, ActivityOptions options)
		{
			object oKeyLock;
			// The global lock is held only while the key's lock object is found or added. Writes
			// for different keys can therefore run at the same time, and writes for the same key
			// run one after another.
			using (TimedLock.Lock(m_oLock))
			{
				if (!m_dicKeyLocks.TryGetValue(key, out oKeyLock))
				{
					oKeyLock = new object();
					m_dicKeyLocks.Add(key, oKeyLock);
				}
			}
			using (TimedLock.Lock(oKeyLock))
			{
				// With bLive true, only a row touched within the idle limit is found. With bLive
				// false, the newest row by activity_id is taken.
				if (TryLoad(key, bLive))
				{
					DAO.Timestamp = dtTimestamp;

					if ((options & ActivityOptions.Logout) != 0)
					{
						DAO.LoggedOut = true;
					}
				}
				else
				{
					AddNew(key, dtTimestamp, options);
				}

				try
				{
					DAO.Update();
				}
				catch (UpdateDBException) { }
			}
		}

		internal static void RemoveLock(ActivityCache.Key key)
		{
			using (TimedLock.Lock(m_oLock))
			{
				m_dicKeyLocks.Remove(key);
			}
		}
	}


}
