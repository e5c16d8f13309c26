using System;
using System.Collections.Generic;
using Privitix.Threading;
using System.Threading;
using NLog;
using Privitix.DAO;



namespace Privitix.Directory.Activity
{
	/// <summary>
	/// Use this class to cache frequently updated activity instances.
	/// 
	/// <para>The cache will update the database with new data after a given timeout and/or on timer flush.</para>
	/// </summary>
	public static class ActivityCache
	{


		/// <summary>
		/// Gets called by timer to push cache changes to database.
		/// </summary>
		private static void m_TimerElapsed(object sender)
		{
			// Runs on a timer thread, so any exception is logged here instead of escaping and
			// ending the process.
			try
			{
				using (new AutoRoundTrip())
				{
					FlushCache(sender);
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
			}
		}

		/// <summary>
		/// Pushes all cached activity instances to database.
		/// Will never throw exception if queued database update fail.
		/// </summary>
		public static void FlushCache(object oSender)
		{
			try
			{
				// Only a flush asked for by a reader or a closing session restarts the timer, so
				// the next periodic flush comes a full FLUSH_TICK later; timer and finalizer
				// flushes leave the schedule alone.
				if ((oSender is ActivityReader || oSender is Session)) {
					using (TimedLock.Lock(m_timerLock)) {
						m_timerFlush.Change(ActivitySettings.FLUSH_TICK * 1000, ActivitySettings.FLUSH_TICK * 1000);
					}
				}

				// The cache is copied under the reader lock so the slow database writes below run
				// without holding it.
				List<KeyValuePair<Key, Value>> oCacheCopy;
				using (TimedReaderWriterLock.ReaderLock(m_rwLock))
				{
					oCacheCopy = new List<KeyValuePair<Key, Value>>(m_dicActivityCache);
				}

				foreach (KeyValuePair<Key, Value> pair in oCacheCopy)
				{
					Value val = pair.Value;
					Key key = pair.Key;

					// Values are shared with the cache, so a Refresh on another thread can clear
					// Flushed again; that entry is then written on the next flush.
					if (!val.Flushed)
					{
						ActivityWriter oActivity = new ActivityWriter();
						// Passes bLive false, so the newest row for the key is loaded whatever its
						// age, and only its timestamp moves forward.
						oActivity.LockLoadAndUpdate(key, false, val.Timestamp, ActivityOptions.None);

						val.Flushed = true;
					}
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
			}
		}


		/// <summary>
		/// Add or override a new cache value.
		/// </summary>
		/// <param name="key">key to use for value inserting.</param>
		/// <param name="utcNow">activity updating time to register in cache (use this instead if DateTime.UtcNow to speed up performance).</param>
		/// <param name="iActivityID">the cached instance database ID.</param>
		private static void SetValue(Key key, DateTime utcNow, int iActivityID)
		{
			Value cachedActivity = new Value(iActivityID, utcNow);
			using (TimedReaderWriterLock.WriterLock(m_rwLock))
			{
				m_dicActivityCache[key] = cachedActivity;
			}
		}

		/// <summary>
		/// Returns true if cache for key has been updated less than the ignore tick (in seconds) ago.
		/// </summary>
		public static bool CheckForRecentUpdate(Key key)
		{
			Value val;
			using (TimedReaderWriterLock.ReaderLock(m_rwLock))
			{
				if (!m_dicActivityCache.TryGetValue(key, out val))
				{
					return false;
				}
			}
			// With IGNORE_TICK of 5, an entry stamped at 12:00:00 counts as recent until 12:00:05
			// UTC.
			return val.Timestamp.AddSeconds(ActivitySettings.IGNORE_TICK) > DateTime.UtcNow;
		}

		/// <summary>
		/// Registers activity through cache (possibly flushing cached to database).
		/// </summary>
		internal static void RegisterThroughCache(Key key, ActivityOptions options)
		{
			Value cachedActivity = null;

			// check cache for recent activity
			bool exists = false;
			// A login always goes to the database as a new registration, even when a cached entry
			// exists.
			bool isLogin = (options & ActivityOptions.Login) != 0;

			if(!isLogin)
			{
				using(TimedReaderWriterLock.ReaderLock(m_rwLock))
				{
					// An entry idle longer than MAX_IDLE_TICK (1800 s by default) is treated as
					// absent, so a new live row is looked up or created.
					exists = (m_dicActivityCache.TryGetValue(key, out cachedActivity)
						&& cachedActivity.Timestamp.AddSeconds(ActivitySettings.MAX_IDLE_TICK) > DateTime.UtcNow);
				}
			}
		
			// activity instance was found in cache
			if (exists)
			{
				// Only the in-memory timestamp changes here; the database sees it on the next
				// flush.
				cachedActivity.Refresh();
			}
			else // new activity
			{
				ActivityWriter oActivity = new ActivityWriter();
				DateTime currentDate = DateTime.UtcNow;

				oActivity.LockLoadAndUpdate(key, true, currentDate, options);
				SetValue(key, currentDate, oActivity.ID);
			}

		}

		/// <summary>
		/// Flush all activity for given session.
		/// </summary>
		public static void CloseSession(Session session)
		{
			// Flushes first so pending timestamps of this session reach the database before its
			// entries are dropped.
			FlushCache(session);

			List<Key> activityKeys;

			using (TimedReaderWriterLock.ReaderLock(m_rwLock))
			{
				// Keys are gathered under the reader lock and removed under a separate writer
				// lock, because the reader lock is not upgraded.
				activityKeys = new List<Key>(m_dicActivityCache.Keys).FindAll(delegate(Key k) { return k.SessionID == session.ID; });
			}

			if (activityKeys.Count > 0)
			{
				using (TimedReaderWriterLock.WriterLock(m_rwLock))
				{
					foreach (Key k in activityKeys)
					{
						m_dicActivityCache.Remove(k);
					}
				}

				activityKeys.ForEach(delegate(Key _key) { ActivityWriter.RemoveLock(_key); });
			}
		}

		/// <summary>
		/// Registers logout activity for user.
		/// </summary>
		internal static void RegisterLogout(Key key, ActivityOptions options)
		{
			bool exists = false;
			using (TimedReaderWriterLock.ReaderLock(m_rwLock))
			{
				exists = m_dicActivityCache.ContainsKey(key);
			}

			// Checked again under the writer lock, since the entry may have been removed between
			// the two locks.
			if (exists)
			{
				using (TimedReaderWriterLock.WriterLock(m_rwLock))
				{
					if (m_dicActivityCache.ContainsKey(key))
					{
						m_dicActivityCache.Remove(key);
					}
				}
				ActivityWriter.RemoveLock(key);
			}

			// The logout is always written, even with no cached entry; bLive true means a row idle
			// past MAX_IDLE_TICK is not reused and a new one is added.
			ActivityWriter oActivity = new ActivityWriter();
			oActivity.LockLoadAndUpdate(key, true, DateTime.UtcNow, options);
		}

		/// <summary>
		/// When garbage collecting the instance, flushes cached data to database.
		/// <para>Variable also serves as a timer handle so that static resources will be deallocated.</para>
		/// </summary>
		private static readonly Finalizer m_finalizer = new Finalizer();




		/// <summary>
		/// Use this class to flush cached data to database when instance is deallocated.
		/// </summary>
		private class Finalizer
		{
			/// <summary>
			/// Runs when the static field is collected, usually at unload; it stops the timer and
			/// writes what is still pending.
			/// </summary>
			~Finalizer()
			{
				m_timerFlush.Dispose();
				ActivityCache.FlushCache(this);
			}
		}

		
		#region Cache

		static Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		
		/// <summary>
		/// ::Key::ActivityID
		/// </summary>
		private static readonly ReaderWriterLock m_rwLock = new ReaderWriterLock();
		private static Dictionary<Key, Value> m_dicActivityCache = new Dictionary<Key, Value>();

		/// <summary>
		/// Both the first run and the period are FLUSH_TICK seconds, converted to milliseconds.
		/// </summary>
		private static Timer m_timerFlush = new Timer(m_TimerElapsed, m_timerFlush, (ActivitySettings.FLUSH_TICK * 1000), ActivitySettings.FLUSH_TICK * 1000);
		private static readonly object m_timerLock = new object();

		/// <summary>
		/// Use this structure to aid activitycache key comparison.
		/// </summary>
		public struct Key
		{
			private int m_iSessionID;
			private int m_iApplicationID;
			private string m_strIP;
			private InterfaceType m_interfaceType;

			private int m_iHashCode;

			public int SessionID {
				get { return m_iSessionID; }
			}

			public int ApplicationID {
				get { return m_iApplicationID; }
			}

			public string IP
			{
				get { return m_strIP; }
			}

			public InterfaceType Interface
			{
				get { return m_interfaceType; }
			}

			public Key(int iSessionID, string strIP, int iApplicationID, InterfaceType interfaceType)
			{
				m_iSessionID = iSessionID;
				m_iApplicationID = iApplicationID;
				m_strIP = strIP;
				m_interfaceType = interfaceType;

				// Equality and hashing use session, application and interface only; the IP does
				// not take part, so two keys differing only in IP are the same cache entry.
				m_iHashCode = (m_iSessionID.ToString() + "#" + m_iApplicationID.ToString() + "#" + m_interfaceType.ToString("d")).GetHashCode();
			}

			public override bool Equals(object obj)
			{
				if (!(obj is Key)) return false;

				Key that = (Key)obj;

				// Keys are equal when session, application and interface all match.
				return m_iSessionID == that.m_iSessionID
					&& m_iApplicationID == that.m_iApplicationID
					&& m_interfaceType == that.m_interfaceType;
			}

			public override int GetHashCode()
			{
				return m_iHashCode;
			}


		}


		/// <summary>
		/// Use this structure to cache activity values.
		/// </summary>
		private class Value
		{

			/// <summary>
			/// Static, so every Value returns the same lock object.
			/// </summary>
			private static object m_oLock = new object();

			int m_iActivityID;
			bool m_bFlushed;
			DateTime m_dtTimestamp;



			public object Lock
			{
				get { return m_oLock; }
			}

			public int ActivityID
			{
				get { return m_iActivityID; }
			}

			public bool Flushed
			{
				get { return m_bFlushed; }
				set { m_bFlushed = value; }
			}

			public DateTime Timestamp
			{
				get { return m_dtTimestamp; }
			}

			public Value Refresh()
			{
				m_dtTimestamp = DateTime.UtcNow;
				m_bFlushed = false;

				return this;
			}

			public Value(int iActivityID, DateTime utcNow)
			{
				m_iActivityID = iActivityID;
				m_bFlushed = false;
				m_dtTimestamp = utcNow;
			}

		}
		#endregion
	}
}
