/*
 * Base for publishers that deliver messages to the subscribers of OnMessagesAvailable.
 * TriggerMessageAvailable picks a shard from the absolute sharding key modulo the shard count. The
 * shard queues the publisher with its messages under a lock, and at most one thread-pool work item
 * per shard drains that queue, calling the subscribers in queue order. Start and Stop flip the
 * running flag under _RunStateLock; messages are delivered only while it is set, and Stop also
 * detaches every subscriber. The shard count is read from DAOFactory.Shards on first use and never
 * changes afterwards.
 */
using System;
using System.Collections.Generic;
using Privitix.Profiling;
using NLog;
using System.Threading;
using Privitix.Threading;

namespace WelmeRel.Online.Net.Http.Push
{
	/// <summary>
	/// Base class for an object that publishes available messages
	/// </summary>
	[Privitix.Reflection.BaseType]
	public abstract class MessagePublisher : Privitix.Reflection.ILoadable, IPushPublisher
	{
		private class PublisherSharder
		{
			private static object _singletonLock = new object();
			private static PublisherSharder _instance;

			private Shard[] _shards;
			private int _size;

			/// <summary>
			/// Hashing method to create subscriptions that are spread out equally
			/// </summary>
			/// <returns></returns>
			internal static PublisherSharder GetInstance()
			{	// Lazy load the shards
				if (_instance == null)
				{
					// The instance is built only once under the double-checked lock, so all
					// publishers share the same shards.
					int iSize = Privitix.DAO.DAOFactory.Shards;
					using (TimedLock.Lock(_singletonLock))
						if (_instance == null)
							_instance = new PublisherSharder(iSize);
				} // if

				return _instance;
			}

			internal Shard GetShard(long partitionKey)
			{
				// For example, key -7 with 4 shards gives 7 % 4 = 3. Math.Abs throws
				// OverflowException for long.MinValue.
				partitionKey = Math.Abs(partitionKey);
				return _shards[partitionKey % _size];
			}

			private PublisherSharder(int size)
			{
				_size = size;
				_shards = new Shard[size];

				for (int i = 0; i < size; ++i)
					_shards[i] = new Shard(i);
			} // ()

			internal class Shard
			{
				private int _iShardID;
				private List<KeyValuePair<MessagePublisher, IPushMessage[]>> _shardQueue = new List<KeyValuePair<MessagePublisher, IPushMessage[]>>(100); // this list is swapped out for each processing and the thread latch will stop concurrent access
				/// <summary>
				/// The value is 0 when no drain is scheduled and 1 while one is queued or running.
				/// </summary>
				private int _threadLatch = 0;
				private object _shardLock = new object();
				private volatile bool _hasItems = false;

				internal Shard(int iShardID)
				{
					_iShardID = iShardID;
				}

				public void TriggerMessageAvailableAsync(IPushMessage[] messages, MessagePublisher publisher)
				{
					KeyValuePair<MessagePublisher, IPushMessage[]> kvp = new KeyValuePair<MessagePublisher, IPushMessage[]>(publisher, messages);

					using (TimedLock.Lock(_shardLock))
					{
						// The flag and the queue change together under the lock, so processQueue
						// sees them consistently.
						_hasItems = true;
						_shardQueue.Add(kvp);
					}

					doProcessQueue();
				}

				private void doProcessQueue()
				{
					// Only the caller that flips the latch from 0 to 1 queues a work item; the
					// others rely on that worker.
					if (Interlocked.CompareExchange(ref _threadLatch, 1, 0) == 0)
					{
						ThreadPool.UnsafeQueueUserWorkItem(processQueue, null);
					}
				}

				private void processQueue(object state)
				{
					try
					{
						try
						{
							// The current list is taken, and a fresh one is swapped in under the
							// lock. Messages added afterwards go to the new list while this batch
							// is delivered.
							List<KeyValuePair<MessagePublisher, IPushMessage[]>> queue = _shardQueue;

							using (TimedLock.Lock(_shardLock))
							{
								_shardQueue = new List<KeyValuePair<MessagePublisher, IPushMessage[]>>(100);
								_hasItems = false;
							}

							foreach (KeyValuePair<MessagePublisher, IPushMessage[]> pair in queue)
							{
								// Delivery is dropped if the publisher is not started at the time
								// of delivery.
								pair.Key._TriggerMessageAvailable(pair.Value);
							}
						}
						finally
						{
							// The latch is released before _hasItems is checked again. Items added
							// during the drain, whose callers saw the latch still set, therefore
							// get a new work item.
							Interlocked.Exchange(ref _threadLatch, 0);

							if (_hasItems)
								doProcessQueue();
						}
					}
					catch (Exception ex)
					{
						// Errors while logging are swallowed so the thread-pool thread is not
						// brought down.
						try { _nlog.ErrorException("Failure in prebuffer", ex); }
						catch { }
					}
				}

			} // class
		} // class

		#region Private members

		private bool _IsStarted = false;
		private object _RunStateLock = new object();

		private string _ProfilingLabel = String.Empty;

		private string _fullName;
		private static NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();

		#endregion

		#region Properties
		public abstract string Name
		{
			get;
		}

		public abstract string Namespace
		{
			get;
		}
		#endregion

		protected MessagePublisher()
			: base()
		{
			// Name and Namespace are virtual calls made during base construction, so their
			// overrides must not rely on state set by a derived constructor. For example, "Chat"
			// and "Room" give the label "Chat.Room" and the full name "Chat_Room".
			_ProfilingLabel = this.Namespace + "." + this.Name;
			_fullName = this.Namespace + "_" + this.Name;
		}

		public void Start()
		{
			// The flag is checked again inside the lock so that concurrent Start calls run DoStart
			// once.
			if (!_IsStarted)
			{
				using (TimedLock.Lock(_RunStateLock))
				{
					if (!_IsStarted)
					{
						_IsStarted = true;

						try
						{
							Privitix.Profiling.ProfilerManager.Profile("Push", _ProfilingLabel);
							Privitix.Profiling.ProfilerManager.Profile("Push", "Start");

							DoStart();
						}
						finally
						{
							ProfilerManager.EndProfile("Push");
						}
					} // if
				} // using
			} // if
		}

		public void Stop()
		{
			if (_IsStarted)
			{
				using (TimedLock.Lock(_RunStateLock))
				{
					if (_IsStarted)
					{
						_IsStarted = false;

						try
						{
							Privitix.Profiling.ProfilerManager.Profile("Push", _ProfilingLabel);
							Privitix.Profiling.ProfilerManager.Profile("Push", "Stop");
							// Subscribers are detached before DoStop, so no handler receives
							// messages during or after shutdown.
							UnhookHandlers();

							DoStop();
						}
						finally
						{
							ProfilerManager.EndProfile("Push");
						}
					} // if
				} // using
			} // if
		}

		protected virtual void DoStart()
		{ }

		protected virtual void DoStop()
		{ }

		public bool IsStarted
		{
			get
			{
				return _IsStarted;
			}
		}

		public string FullName
		{
			get
			{
				return _fullName;
			}
		}

		#region events
		public event MessagesAvailableHandler OnMessagesAvailable;
		#endregion

		public System.Version Version
		{
			get;
			private set;
		}

		public void TriggerMessageAvailable(IPushMessage item)
		{
			// A single message is sharded by its own ID, so messages with the same ID land on the
			// same shard and keep their order.
			TriggerMessageAvailable(item.ID, item);
		}

		public void TriggerMessageAvailable(params IPushMessage[] items)
		{
			// Each message is queued separately, keyed by its own ID.
			foreach (IPushMessage msg in items)
				TriggerMessageAvailable(msg.ID, msg);
		}

		public void TriggerMessageAvailable(long shardingKey, params IPushMessage[] item)
		{
			shardingKey = Math.Abs(shardingKey);
			PublisherSharder.GetInstance().GetShard(shardingKey).TriggerMessageAvailableAsync(item, this);
		}

		private void _TriggerMessageAvailable(params IPushMessage[] items)
		{
			if (_IsStarted)
			{
				MessagesAvailableHandler handlers = OnMessagesAvailable;
				if (handlers != null)
				{
					// Each subscriber is called separately, so one that throws is logged and the
					// rest still run.
					foreach (MessagesAvailableHandler handler in handlers.GetInvocationList())
					{
						try
						{
							handler(this, items);
						}
						catch (Exception exc)
						{
							_nlog.ErrorException(string.Format("Delegate: {0}, target {1}", handler, handler.Target), exc);
						}
					}
				}
			}
		}

		private void UnhookHandlers()
		{
			if (OnMessagesAvailable != null)
			{
				Delegate[] diSubs = OnMessagesAvailable.GetInvocationList();

				// The invocation list is captured first, so removing handlers does not disturb the
				// loop.
				foreach (MessagesAvailableHandler del in diSubs)
					OnMessagesAvailable -= del;
			}
		}

		#region ILoadable Members

		public void Load(Privitix.Reflection.LoadableType loadableType)
		{
			// The publisher version is parsed from the version string of its loadable type.
			this.Version = new Version(loadableType.Version);
		}

		public void Install(Privitix.Reflection.LoadableType loadableType)
		{ }

		public void Upgrade(Privitix.Reflection.LoadableType loadableType)
		{ }
		#endregion

		#region IDependable Members

		public List<Type> Dependencies
		{
			get
			{
				return null;
			}
		}

		#endregion
	}
}
