/*
 * Runs an action, or a conversion, over the items of a list on thread pool threads and returns
 * only after all of them finish. Each call builds one Executor, which splits the index range into
 * contiguous partitions, queues one work item per partition, and blocks the calling thread
 * whenever as many work items are running as the thread limit allows. A counter guarded by one
 * lock tracks the running work items, and the last one to finish signals the waiting caller. The
 * first exception from any item is kept and thrown on the caller once all work items have ended.
 */
using System;
using System.Collections.Generic;

/*
 * Modeled after the System.Parallel from System.Threading.Tasks
 */
namespace Privitix.Parallel
{
    public class ParallelOptions
    {
        /// <summary>
        /// Zero or less means one thread per processor, as initParameters shows; the shorter
        /// overloads pass 0.
        /// </summary>
        public int MaxThreads { get; set; }

        /// <summary>
        /// Called at the start and end of each work item on its pool thread; any exception they
        /// throw is swallowed.
        /// </summary>
        public Privitix.Functional.Action OnThreadStart { get; set; }
        public Privitix.Functional.Action OnThreadEnd { get; set; }
    }

    public static class Collections
    {
        #region Generic Collections (List)
        public static void ForEach<T>(List<T> items, Action<T> action)
        {
            ForEach(items, action, new ParallelOptions { MaxThreads = 0 });
        }
        public static void ForEach<T>(List<T> items, Action<T> action, ParallelOptions options)
        {
            Executor ex = new Executor(options);
            ex.forEach<T>(items, action);
        }
        /// <summary>
        /// The returned list keeps the order of the input list.
        /// </summary>
        public static List<TResult> ConvertAll<T, TResult>(List<T> items, Privitix.Functional.Func<T, TResult> func)
        {
            return ConvertAll(items, func, new ParallelOptions { MaxThreads = 0 });
        }
        public static List<TResult> ConvertAll<T, TResult>(List<T> items, Privitix.Functional.Func<T, TResult> func, ParallelOptions options)
        {
            Executor ex = new Executor(options);
            return ex.convertAll<T, TResult>(items, func);
        }
        #endregion

        #region Threaded Execution & Partitioning

        private class Executor
        {
            private ParallelOptions _options;

            private int _maxThreads = 0;
            private int _batchSize = 1;

            /// <summary>
            /// Counts work items queued but not yet finished; it is changed only while _locker is
            /// held.
            /// </summary>
            private int _threadsStarted = 0;
            /// <summary>
            /// Set once every partition is queued, so that the last work item to finish knows it
            /// must signal _evtCompleted.
            /// </summary>
            private volatile bool _completed = false;
            private Exception _error = null;

            private System.Threading.AutoResetEvent _evtCompleted = new System.Threading.AutoResetEvent(false);
            private object _locker = new object();

            internal Executor(ParallelOptions options) { _options = options; }

            private void initParameters(int maxThreads, int itemCount)
            {
                _maxThreads = maxThreads;
                if (!(_maxThreads > 0))
                    _maxThreads = Math.Max(Environment.ProcessorCount, 1);

                // Batches grow only when there would be more than four per thread. For example,
                // 100 items on 4 threads: 100 > 16, so the batch size is 100 / 16 = 6, giving 16
                // batches of 6 and one of 4.
                if (itemCount / _batchSize > _maxThreads * 4)
                    _batchSize = itemCount / (_maxThreads * 4);

                _batchSize = Math.Min(_batchSize, itemCount);
            }

            public void forEach<T>(List<T> items, Action<T> action)
            {
                if (items.Count == 0)
                    return;

                this.initParameters(_options.MaxThreads, items.Count);

                // This loop runs on the caller and blocks in runActionAsync while the thread limit
                // is reached, so queueing and running overlap.
                foreach (partition part in repartition(items.Count, _batchSize))
                {
                    this.runActionAsync<T>(items, part, action);
                }

                bool wait;
                // The workers decrement the counter under this same lock. Either the caller sees
                // running work and the last worker then sees _completed and sets the event, or no
                // work is left and the caller does not wait, so the signal cannot be lost.
                lock (_locker)
                {
                    _completed = true;
                    wait = _threadsStarted > 0;
                }
                if (wait)
                    _evtCompleted.WaitOne();
                // The other partitions still run to their end after one fails; only the first
                // exception is kept.
                if (_error != null)
                    throw _error;
            }

            public List<TResult> convertAll<T, TResult>(List<T> items, Privitix.Functional.Func<T, TResult> func)
            {
                if (items.Count == 0)
                    return new List<TResult>();

                this.initParameters(_options.MaxThreads, items.Count);
                TResult[] result = new TResult[items.Count];
                foreach (partition part in repartition(items.Count, _batchSize))
                {
                    // copy is declared inside the loop, so each partition's delegate has its own
                    // write position. It starts at the partition's first index and advances once
                    // per item. Since one work item runs its partition in order, result[i]
                    // receives func(items[i]).
                    int copy = part.index;
                    this.runActionAsync(items, part, delegate(T item)
                    {
                        result[copy++] = func(item);
                    });
                }

                bool wait;
                lock (_locker)
                {
                    _completed = true;
                    wait = _threadsStarted > 0;
                }
                if (wait)
                    _evtCompleted.WaitOne();
                if (_error != null)
                    throw _error;

                return new List<TResult>(result);
            }

            private struct partition
            {
                public int index;
                public int length;
            }
            /// <summary>
            /// Yields full batches from index 0, then one shorter batch for the remainder; for
            /// example, 10 items with batch size 4 give (0,4), (4,4) and (8,2).
            /// </summary>
            private IEnumerable<partition> repartition(int itemCount, int batchSize)
            {
                for (int i = 0; i <= itemCount - batchSize; i += batchSize)
                {
                    yield return new partition { index = i, length = batchSize };
                }

                if (itemCount % batchSize != 0)
                {
                    yield return new partition { index = itemCount - itemCount % batchSize, length = itemCount % batchSize };
                }
            }

            private void runActionAsync<T>(List<T> items, partition partition, Action<T> action)
            {
                lock (_locker)
                {
                    // Waits until a finishing work item pulses the lock, so at most _maxThreads
                    // work items are queued or running at once.
                    while (_maxThreads > 0 && !(_threadsStarted < _maxThreads))
                        System.Threading.Monitor.Wait(_locker);
                    System.Threading.Interlocked.Increment(ref _threadsStarted);
                }

                System.Threading.ThreadPool.QueueUserWorkItem(delegate(object state)
                {
                    try
                    {
                        if (_options.OnThreadStart != null)
                        {
                            try
                            {
                                _options.OnThreadStart();
                            }
                            catch
                            {
                                // do nothing
                            }
                        }

                        int max = partition.index + partition.length;
                        for (int j = partition.index; j < max; j++)
                        {
                            // An exception here skips the remaining items of this partition.
                            action(items[j]);
                        }
                    }
                    catch (Exception e)
                    {
                        lock (_locker)
                        {
                            if (_error == null)
                                _error = e;
                        }
                    }
                    finally
                    {
                        if (_options.OnThreadEnd != null)
                        {
                            try
                            {
                                _options.OnThreadEnd();
                            }
                            catch
                            {
                                // do nothing
                            }
                        }
                        lock (_locker)
                        {
                            // Pulse wakes the caller if it is waiting for a free slot in
                            // runActionAsync. The event is set only after all work is queued and
                            // the last work item ends.
                            if (System.Threading.Interlocked.Decrement(ref _threadsStarted) == 0 && _completed)
                                _evtCompleted.Set();
                            System.Threading.Monitor.Pulse(_locker);
                        }
                    }
                });
            }
        }
        #endregion
    }
}
