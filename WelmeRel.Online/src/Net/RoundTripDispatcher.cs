/*
 * Keeps one lazily created dispatcher for long tasks, sized by the DAO connection limit; Dispose
 * drops it so the next GetInstance builds a new one, and the stats calls never create it.
 */
using System;

using Privitix.Dispatcher;
using Privitix.Threading;

namespace WelmeRel.Online.Net
{
	public static class RoundTripDispatcher
	{
		private static readonly object _singletonLock = new object();

		private static IDispatcher _instance;

		internal static IDispatcher GetInstance()
		{
			var instance = _instance;
			if (instance == null)
			{
				int maxConnections = Privitix.DAO.DAOFactory.MaxConnections;
				using (TimedLock.Lock(_singletonLock))
				{
					// Rechecked under the lock because another thread may have created the
					// dispatcher after the unlocked read.
					if (_instance == null)
					{
						instance = new Dispatcher(TaskType.LongTask, maxConnections, "RoundTripDispatcher");
						_instance = instance;
					}
					else
					{
						instance = _instance;
					}
				}
			}
			return instance;
		}

		internal static void Dispose()
		{
			if (_instance != null)
			{
				using (TimedLock.Lock(_singletonLock))
				{
					if (_instance != null)
					{
						((IDisposable)_instance).Dispose();
						_instance = null;
					}
				}
			}
		}

		public static DispatcherStats GetStats()
		{
			// Read once into a local so a concurrent Dispose can't null the field between the
			// check and the call.
			var instance = _instance;
			if (instance != null)
				return instance.GetStats();
			return new DispatcherStats();
		}

		public static DispatcherQueueTimeStats[] TestQueueTime()
		{
			var instance = _instance;
			if (instance != null)
				return instance.TestQueueTime();
			return new DispatcherQueueTimeStats[0];
		}

	}
}
