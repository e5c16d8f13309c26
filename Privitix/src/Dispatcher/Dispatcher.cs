/*
 * Runs queued actions on a fixed set of shards, each with its own blocking queue and a ring buffer
 * of the queue lengths seen at enqueue time. Long-task shards each own a dedicated thread that
 * waits for work, while short-task shards borrow a thread-pool thread only while their queue has
 * items. Callers either pick a shard by key, so actions with the same key run one after another on
 * the same shard, or let the dispatcher choose an idle or least-loaded shard. Dispose closes every
 * shard's queue.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Privitix.Collections;
using Privitix.Functional;
using Privitix.Functional.Linq;
using NLog;

namespace Privitix.Dispatcher
{
	using Functional;

	public sealed class Dispatcher : IDispatcher, IDisposable
	{
		private readonly ITaskShard[] _shards;
		private readonly int _size;

		public Dispatcher(TaskType type, int size, String strName)
		{
			if (size <= 0)
				throw new ArgumentOutOfRangeException("size", "Size should be positive");
			_size = size;
			Name = String.IsNullOrEmpty(strName) ? "unknown" : strName;

			// Every shard gets a ring buffer of size*50+1 slots; for example, size 4 gives 201.
			_shards = new ITaskShard[size];
			// Keep last n values in history for statistics
			Int32 iAverageCounter = (size * 50) + 1;
			for (int i = 0; i < size; i++)
			{
				if (type == TaskType.LongTask)
				{
					_shards[i] = new LongTaskShard(i, strName, iAverageCounter);
				}
				else
				{
					_shards[i] = new ShortTaskShard(i, strName, iAverageCounter);
				}
			}
		}

		public bool Enqueue(int shardKey, Action action)
		{
			return _getShard(shardKey).Enqueue(action);
		}

		/// <summary>
		/// Returns on the first shard that has an empty queue and no running action. Otherwise it
		/// picks the shortest queue, and the lowest index wins ties, so queue lengths 3, 1, 1
		/// choose shard 1.
		/// </summary>
		public bool Enqueue(Action action)
		{
			var iShardKey = 0;
			var iLower = Int32.MaxValue;

			for (int i = 0; i < _size; i++)
			{
				var shard = _getShard(i);
				var count = shard.QueueLength();
				if (count == 0 && !shard.IsWorking)
				{
					return shard.Enqueue(action);
				}
				if (iLower > count)
				{
					iLower = count;
					iShardKey = i;
				}
			}

			return _getShard(iShardKey).Enqueue(action);
		}

		public DispatcherStats GetStats()
		{
			var stats = new DispatcherStats();
			for (var i = 0; i < _shards.Length; i++)
			{
				var shard = _shards[i];
				stats.Workers.Add(new DispatcherWorker
				                  	{
				                  		QueueLength = shard.QueueLength(),
				                  		WorkerID = shard.ID,
				                  		Average = shard.Average(),
				                  		Median = shard.Median(),
				                  		IsWorking = shard.IsWorking
				                  	});
			}
			return stats;
		}

		/// <summary>
		/// Sends one timing action to each shard and waits up to 60 seconds for all of them to run.
		/// Each entry holds the milliseconds from enqueue to run and the queue length seen just
		/// before. Entries for shards whose action has not run by the timeout stay null.
		/// </summary>
		public DispatcherQueueTimeStats[] TestQueueTime()
		{
			DispatcherQueueTimeStats[] result = new DispatcherQueueTimeStats[_shards.Length];
			AutoResetEvent done = new AutoResetEvent(false);
			int queueDoneCounter = 0;

			for (int i = 0; i < _shards.Length; i++)
			{
				DateTime startTime = DateTime.UtcNow;
				int startLength = _shards[i].QueueLength();
				// The loop variable is copied so that each closure writes its own slot of the
				// result.
				int tempI = i;
				Enqueue(i, () =>
				{
					result[tempI] = new DispatcherQueueTimeStats { Time = (DateTime.UtcNow - startTime).TotalMilliseconds, Length = startLength };
					// Only the action that finishes last signals the waiting caller.
					if (Interlocked.Increment(ref queueDoneCounter) == _shards.Length)
					{
						done.Set();
					}
				});
			}

			done.WaitOne(60000);

			return result;
		}


		public string Name { get; private set; }
		public void Dispose()
		{
			foreach (var shard in _shards)
			{
				shard.Dispose();
			}
		}


		#region privates

		private ITaskShard _getShard(int shardKey)
		{
			// A negative key maps to the same shard as its absolute value; for example, -7 with
			// size 3 gives shard 1.
			shardKey = Math.Abs(shardKey);

			return _shards[shardKey % _size];
		}

		private class LongTaskShard : Shard
		{
			private static readonly Logger _nlog = LogManager.GetCurrentClassLogger();
			private readonly Thread _workerThread;

			internal LongTaskShard(int iShardID, String strName, int iAverageCounter)
				: base(iShardID, strName, iAverageCounter)
			{
				_workerThread = new Thread(_processQueue);
				_workerThread.Start();
			}

			protected override void _afterEnqueue(Action action)
			{
			}


			protected override void _doDispose()
			{
				// The base Dispose closes the queue before calling this, and the join waits at
				// most one second.
				_workerThread.Join(1000);
			}

			private void _processQueue()
			{
				Action action;
				// Blocks until an action arrives; the loop, and with it the thread, ends only when
				// TryDequeue returns false.
				while (Queue.TryDequeue(out action, -1))
				{
					try
					{
						try
						{
							IsWorking = true;
							action();
						}
						finally
						{
							IsWorking = false;
						}
					}
					catch (Exception e)
					{
						// An action's exception is logged and the loop goes on to the next action;
						// failures while logging are swallowed as well.
						try
						{
							_nlog.ErrorException(String.Format("Failure in Long Task Dispatcher {0}", Name), e);
						}
						catch
						{
						}
					}
				}
			}
		}


		/// <summary>
		/// Fixed-size ring buffer of integers in which each Add overwrites the oldest slot once the
		/// buffer is full. Slots start at zero, so early averages and medians include those zeros.
		/// </summary>
		private class QueueStats
		{
			private readonly int _iCount;
			private readonly int[] _array;
			private int _iCurrentIndex;

			public QueueStats(int iCount)
			{
				if (iCount <= 0)
					throw new ArgumentOutOfRangeException("iCount", "Count has to be above 0");
				_iCurrentIndex = 0;

				_iCount = iCount;
				_array = new int[_iCount];
				for (int i = 0; i < iCount; i++)
				{
					_array[i] = 0;
				}
			}

			public void Add(int iValue)
			{
				// Interlocked.Increment gives each caller its own slot, and Math.Abs keeps the
				// index non-negative after the counter wraps. For example, with 101 slots the
				// 206th call writes slot 205 % 101 = 3.
				var iCurrentIndex = Math.Abs(Interlocked.Increment(ref _iCurrentIndex) - 1);
				iCurrentIndex %= _iCount;
				_array[iCurrentIndex] = iValue;
			}

			public double GetAverage()
			{
				return Math.Round((double)_array.Sum() / _array.Length, 2);
			}

			public int GetMedian()
			{
				var list = _array.ToList();
				list.Sort();
				// With an odd slot count such as 101, this picks the exact middle, index 50.
				return list[(list.Count) / 2];
			}
		}

		private abstract class Shard : ITaskShard
		{
			private readonly QueueStats _queueAverage;

			protected Shard(int iShardID, String strName, int iAverageCounter)
			{
				ID = iShardID;
				Name = strName;
				Queue = new BlockingQueue<Action>();
				_queueAverage = new QueueStats(iAverageCounter);
			}

			public int ID { get; private set; }
			public string Name { get; private set; }

			public int QueueLength()
			{
				return Queue.Count;
			}

			public double Average()
			{
				return _queueAverage.GetAverage();
			}

			public int Median()
			{
				return _queueAverage.GetMedian();
			}

			public bool Enqueue(Action action)
			{
				// Records the queue length before this action is added, which feeds Average and
				// Median.
				_queueAverage.Add(Queue.Count);
				var b = Queue.TryEnqueue(action, 0);
				// Runs whether or not the enqueue succeeded; the short-task shard uses it to start
				// draining.
				_afterEnqueue(action);
				return b;
			}
			protected abstract void _afterEnqueue(Action action);

			protected BlockingQueue<Action> Queue { get; private set; }

			public void Dispose()
			{
				Queue.Close();
				_doDispose();
			}
			protected abstract void _doDispose();

			public bool IsWorking { get; protected set; }
		}

		private class ShortTaskShard : Shard
		{
			private static readonly Logger _nlog = LogManager.GetCurrentClassLogger();
			private int _threadLatch;

			internal ShortTaskShard(int iShardID, String strName, int iAverageCounter)
				: base(iShardID, strName, iAverageCounter)
			{
				_threadLatch = 0;
			}

			protected override void _afterEnqueue(Action action)
			{
				_doProcessQueue();
			}

			private void _doProcessQueue()
			{
				// The latch lets only one pool work item drain this queue at a time, so further
				// enqueues while it is set schedule nothing.
				if (Interlocked.CompareExchange(ref _threadLatch, 1, 0) == 0)
				{
					ThreadPool.QueueUserWorkItem(_processQueue);
				}
			}

			private void _processQueue(Object state)
			{
				try
				{
					try
					{
						IsWorking = true;
						Action action;
						// Drains without waiting, so an empty queue ends the run and frees the
						// pool thread.
						while (Queue.TryDequeue(out action, 0))
						{
							action();
						}
					}
					finally
					{
						IsWorking = false;
						// The queue is checked again after the latch is released, so an action
						// enqueued while the latch was still held is not left waiting for the next
						// Enqueue.
						Interlocked.Exchange(ref _threadLatch, 0);
						if (Queue.Count > 0)
							_doProcessQueue();
					}
				}
				catch (Exception err)
				{
					// An exception stops the drain, but the finally block has already reset the
					// latch and rescheduled any remaining actions.
					try
					{
						_nlog.ErrorException(String.Format("Failure in Short Task Dispatcher {0}", Name), err);
					}
					catch
					{
					}
				}
			}

			protected override void _doDispose()
			{
			}
		}

		#endregion

	}
}
