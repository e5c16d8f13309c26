/*
 * Keeps an in-memory cache of open events, keyed first by user ID and then by event ID, in static
 * state guarded by one reader-writer lock. AsyncInitStore queues a thread-pool job that builds the
 * singleton once DAOFactory's block is off, waiting for OnBlockDisabled if it is on. Building the
 * store loads each application's open events and their arguments. UpdateStore then folds push
 * messages into the cache: open events are added, closed ones are evicted and known ones are
 * merged. GetCachedOpenEvents reads the cache, filtered by application.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Privitix.DAO;
using Privitix.Functional.Linq;
using Privitix.Profiling;
using Privitix.Threading;
using WelmeRel.Online.Event.Push;
using WelmeRel.Online.Net.Http.Push;
using NLog;
using System.Runtime.CompilerServices;

namespace WelmeRel.Online.Event
{
	/// <summary>
	/// The autorite on which open events that may is already shown on a client
	/// </summary>
	/// <remarks>This class is initiated from the background service</remarks>
	public sealed class OpenUIEventsStore : IPushStore<EventPushMessageBag>
	{
 		/// <summary>
 		/// Replaced with a new dictionary on every construction. Entries with no remaining events
 		/// are removed.
 		/// </summary>
 		private static Dictionary<int, Dictionary<long, EventPushMessageBag>> m_eventStore;
		private static readonly ReaderWriterLock m_eventStoreLock = new ReaderWriterLock();
		private static OpenUIEventsStore m_store;
		private static readonly Logger _nlog = LogManager.GetCurrentClassLogger();
		private static bool _bIsInitiated;
		
		public static event OnStoreReady OnStoreReady;

		public static bool IsInitiated
		{
			get
			{
				return _bIsInitiated;
			}
		}
		
		internal static void AsyncInitStore()
		{
			ThreadPool.QueueUserWorkItem(m_AsyncInit);
		}

		private static void m_AsyncInit(object state)
		{
			try
			{
				// Subscribing before re-checking means a block lifted between the two checks still
				// leads to initialisation, either directly or through the handler.
				if (DAOFactory.BlockEnabled)
				{
					DAOFactory.OnBlockDisabled += _OnBlockDisabled;
				}

				if (!DAOFactory.BlockEnabled)
				{
					// The block is already off, so the handler is no longer needed.
					DAOFactory.OnBlockDisabled -= _OnBlockDisabled;
					using(new AutoRoundTrip())
					{
						GetSingleton();
					}
				}

			}
			catch (Exception ex)
			{
				_nlog.ErrorException("Failed Async start of OpenUIEventsStore", ex);
			}
		}
		
		private static void _OnBlockDisabled()
		{
			// Unsubscribes so the handler runs once, and moves the work back to the thread pool
			// instead of the thread that raised the event.
			DAOFactory.OnBlockDisabled -= _OnBlockDisabled;
			ThreadPool.QueueUserWorkItem(m_AsyncInit);
		}
		
		/// <summary>
		/// Gets the singleton, a lazy cache store of open events
		/// </summary>
		/// <returns></returns>
		public static OpenUIEventsStore GetSingleton()
		{
			if (!GateApplication.IsService)
				throw new NotSupportedException("OpenUIEventsStore can only be used within the NMEA service");

			if (m_store == null)
			{

				bool bNewStore = false;
				/* Keep this here, since DAOFactory.DAO<XXX>() uses round trip and part of the databasecommand that is constructed in Init() disables round trip */
				DAOFactory.EnsureConnection();
				// Double-checked creation. The constructor, and so m_Init, runs inside the writer
				// lock, so readers never see a half-filled cache.
				using (TimedReaderWriterLock.WriterLock(m_eventStoreLock, "OpenUIEventsStore.m_doUpdateStore"))
				{
					if (m_store == null)
					{
						m_store = new OpenUIEventsStore();
						bNewStore = true;
					}
					_bIsInitiated = true;
				}
				// A local copy of the event keeps the null check and the invocation on the same
				// delegate list. Only the call that created the store raises it.
				OnStoreReady ready = OnStoreReady;
				if (bNewStore && ready != null)
					foreach (OnStoreReady readyDelegate in ready.GetInvocationList())
					{
						readyDelegate();
					}
			}
			return m_store;
		}

		internal static void ClearSingleton()
		{
			using (TimedReaderWriterLock.WriterLock(m_eventStoreLock, "OpenUIEventsStore.m_doUpdateStore"))
			{
				// Only the singleton reference is dropped. The cached dictionary stays until the
				// next construction replaces it.
				m_store = null;
			}
		}

		internal OpenUIEventsStore()
		{
			try
			{
				ProfilerManager.Profile("Push", "EventStore.Init");
				m_Init();
			}
			finally
			{
				ProfilerManager.EndProfile("Push");
			}
		}
		
		/// <summary>
		/// Example: with users [1, 2], where user 1 has events in applications 5 and 6, iAppID 5
		/// returns only user 1's application-5 bag. Users with no entry add nothing.
		/// </summary>
		public List<EventPushMessageBag> GetCachedOpenEvents(int iAppID, List<int> lstUserIDs)
		{
			List<EventPushMessageBag> lstEvents = new List<EventPushMessageBag>();
			using (TimedReaderWriterLock.ReaderLock(m_eventStoreLock, "OpenUIEventsStore.GetCachedOpenEvents"))
			{
				foreach (int iUser in lstUserIDs)
				{
					Dictionary<long, EventPushMessageBag> userEvents;
					if (m_eventStore.TryGetValue(iUser, out userEvents))
					{
						foreach (EventPushMessageBag bag in userEvents.Values)
						{
							if (bag.ApplicationID == iAppID)
								lstEvents.Add(bag);
						}
					}
				}
			}
			return lstEvents;
		}

		#region IPushStore<EventPushMessageBag> Members

		public EventPushMessageBag UpdateStore(EventPushMessageBag message)
		{
			return m_doUpdateStore(message);
		}

		#endregion

		/// <summary>
		/// A closed message for an event that isn't cached is returned unchanged and nothing is
		/// stored. For a cached event, the result is the merge of the cached and new messages.
		/// </summary>
		private static EventPushMessageBag m_doUpdateStore(EventPushMessageBag newMessage)
		{
			EventPushMessageBag result = newMessage;
			using (TimedReaderWriterLock.WriterLock(m_eventStoreLock, "OpenUIEventsStore.m_doUpdateStore"))
			{
				bool bOpen = !newMessage.Closed;
				Dictionary<long, EventPushMessageBag> userEvents;
				if (m_eventStore.TryGetValue(newMessage.UserID, out userEvents))
				{
					EventPushMessageBag oldMessage;
					if (userEvents.TryGetValue(newMessage.ID, out oldMessage))
					{
						 result = EventPushMessageBag.MergeAndSlimForPush(oldMessage, newMessage);
						if (!bOpen)
						{
							userEvents.Remove(newMessage.ID);
							// Drops the per-user dictionary once it is empty, so lookups for that
							// user take the unknown-user branch again.
							if (userEvents.Count == 0)
								m_eventStore.Remove(newMessage.UserID);
						}
					}
					else if (bOpen)
					{
						userEvents.Add(newMessage.ID, newMessage);
					}
				}
				else
				{
					if (bOpen)
					{
						m_eventStore[newMessage.UserID] = new Dictionary<long, EventPushMessageBag>();
						m_eventStore[newMessage.UserID][newMessage.ID] = newMessage;
					}
				}
				return result;
			}
		}

		private static void m_Init()
		{
			m_eventStore = new Dictionary<int, Dictionary<long, EventPushMessageBag>>();
			List<int> applications = new Privitix.Directory.ApplicationReader().GetAll(0, -1).ToList().ConvertAll(p => p.ID);
			
			foreach (int application in applications)
			{
				EventReader eventReader = new EventReader();
                var openEvents = eventReader.GetOpenEvents(application, null, DateTime.MinValue, 0, -1).ToList();
				List<EventArgument> eventArguments = new List<EventArgument>();
				/* dont send more than 200 eventID's to subclass eventreader(seems to get slow with many eventID's), so need to split in several requests*/
				for (int k = 0; k < openEvents.Count; k += 200)
				{
                    // Example: 450 open events give ranges (0, 200), (200, 200) and (400, 50).
                    var eventsInRange = openEvents.GetRange(k, Math.Min(200, openEvents.Count - k));
					eventArguments.AddRange(eventReader.GetArguments(eventsInRange.ConvertAll(p => p.LongID).ToArray()));
				}

				foreach (EventBag bag in openEvents)
				{
					// Picks this event's arguments out of all arguments loaded for the
					// application.
					List<EventArgument> eventsargs = eventArguments.FindAll(p => p.EventID == bag.LongID);
					EventPushMessageBag eventpm = new EventPushMessageBag(bag, eventsargs);

					Dictionary<long, EventPushMessageBag> userEvents;
					if (m_eventStore.TryGetValue(bag.UserID, out userEvents))
					{
						// The indexer overwrites a repeated event ID where Add would throw.
						userEvents[bag.LongID] = eventpm;
					}
					else
					{
						userEvents = new Dictionary<long, EventPushMessageBag>();
						userEvents[bag.LongID] = eventpm;
						m_eventStore[bag.UserID] = userEvents;
					}
				}
			}
		}
	}
}
