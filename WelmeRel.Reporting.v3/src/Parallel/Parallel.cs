using System;
using System.Collections.Generic;
using System.Threading;

namespace WelmeRel.Reporting.v3.Parallel
{
    public class ParallelOptions
    {
        /// <summary>
        /// How many threads to create at max.
        /// Set to 0 (default) to create as many threads as there are CPUs.
        /// </summary>
        public int MaxThreads { get; set; }

        /// <summary>
        /// Action to execute when a thread is started.
        /// </summary>
        public Privitix.Functional.Action OnThreadStart { get; set; }

        /// <summary>
        /// Action to execute when a thread is finished.
        /// </summary>
        public Privitix.Functional.Action OnThreadEnd { get; set; }
    }

    /// <summary>
    /// Collection of parallel algorithms that allows operation on collections of items using all CPUs/cores
    /// instead of using only one CPU.
    /// 
    /// Supersets the TPL Parallel class: allow options giving more control over how the operations executed
    /// e.g. control number of threads instead of always using the same number as CPUs.
    /// 
    /// Contains the same names as the TPL Parallel class, but are not a complete superset.
    /// </summary>
    public static class Collections
    {
        /// <summary>
        /// Executes an action on each item in a collection using all CPUs/cores. Returns when all
        /// items have been processed.
        /// </summary>
        /// <typeparam name="T">Type of items in collection.</typeparam>
        /// <typeparam name="TResult">Return type of the action.</typeparam>
        /// <param name="items">Items to execute action on.</param>
        /// <param name="action">Action to perform for each item in the collection.</param>
        public static void ForEach<T, TResult>(List<T> items, Action<T> action)
        {
            // MaxThreads 0 means one thread per processor.
            ForEach<T, TResult>(items, action, new ParallelOptions() { MaxThreads = 0 });
        }
        public static void ForEach<T, TResult>(List<T> items, Action<T> action, ParallelOptions options)
        {
            // An Executor holds per-call counters and events, so a new one is made for each call.
            Executor e = new Executor(options);
            e.forEach(items, action);
        }

        /// <summary>
        /// Convert items to another format (by executing a function for each item) using all
        /// CPUs/cores. Returns the new list of items with results.
        /// 
        /// Order of result will be the same as order of items.
        /// </summary>
        /// <typeparam name="T">Type of items in collection.</typeparam>
        /// <typeparam name="TResult">Return type of the action.</typeparam>
        /// <param name="items">Items to execute action on.</param>
        /// <param name="func">Function to perform for each item in the list.</param>
        /// <returns>The result as a new list, in the same order as items.</returns>
        public static List<TResult> ConvertAll<T, TResult>(List<T> items, Privitix.Functional.Func<T, TResult> func)
        {
            return ConvertAll<T, TResult>(items, func, new ParallelOptions() { MaxThreads = 0 });
        }
        public static List<TResult> ConvertAll<T, TResult>(List<T> items, Privitix.Functional.Func<T, TResult> func, ParallelOptions options)
        {
            Executor e = new Executor(options);
            return e.convertAll<T, TResult>(items, func);
        }

        private class Executor
        {
            private ParallelOptions _options;
            private int _maxThreads = 0;
            private int _batchSize = 1;  // how many items in a batch (minimum 1)

            private int _threadsStarted = 0;
            private volatile bool _completed = false;
            private Exception _error = null;
            private AutoResetEvent _evtCompleted = new AutoResetEvent(false);
            private object _locker = new object();

            internal Executor(ParallelOptions options)
            {
                _options = options;
            }

            /// <summary>
            /// Example: 1000 items on 4 CPUs gives 1000 / 16 = 62 per batch, which is about 16
            /// batches plus a tail of 8. Fewer items than 4 batches per thread keeps the batch size
            /// at 1.
            /// </summary>
            private void initParameters(int maxThreads, int itemCount)
            {
                _maxThreads = maxThreads;

                // if selected maximum 0, set as many threads as there are CPUs
                if (_maxThreads <= 0)
                    _maxThreads = Math.Max(System.Environment.ProcessorCount, 1);

                // try to balance the thread loads
                if ((itemCount / _batchSize) > _maxThreads * 4)
                    _batchSize = itemCount / (_maxThreads * 4);

                // dont let batch be larger than number of items available
                _batchSize = Math.Min(_batchSize, itemCount);
            }

            public void forEach<T>(List<T> items, Action<T> action)
            {
                if (items.Count == 0)
                    return;

                // init and setup
                initParameters(_options.MaxThreads, items.Count);

                // run action in parallel
                foreach (var p in repartition(items.Count, _batchSize))
                {
                    runActionAsync(items, p, action);
                }

                // wait for last thread to complete
                bool wait;
                lock (_locker)
                {
                    _completed = true;
                    // If every worker already finished before _completed was set, none will signal.
                    // The count is 0 then, so the caller skips the wait.
                    wait = _threadsStarted > 0;
                }
                if (wait)
                    _evtCompleted.WaitOne();
                if (_error != null)
                    throw _error;
            }

            public List<TResult> convertAll<T, TResult>(List<T> items, Privitix.Functional.Func<T, TResult> func)
            {
                if (items.Count == 0)
                    return new List<TResult>();  // return empty list

                // init and setup
                initParameters(_options.MaxThreads, items.Count);

                // create result array, will be filled in by threads
                TResult[] result = new TResult[items.Count];

                // run function in parallel
                foreach (var p in repartition(items.Count, _batchSize))
                {
                    // Each partition gets its own start index, so the lambda writes results into
                    // its own slice of the array. Each slot is written by one thread only, which
                    // keeps the result order equal to the item order.
                    int copy = p.index;
                    runActionAsync(items, p, item =>
                        result[copy++] = func(item)
                    );
                }

                // wait for last thread to complete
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

                // build the final list
                return new List<TResult>(result);
            }

            /// <summary>
            /// Splits [0, itemCount) into consecutive ranges of batchSize, plus one shorter tail
            /// range. Example: 10 items, batch 4 gives (0,4), (4,4), (8,2). batchSize must be at
            /// least 1, or the loop never advances.
            /// </summary>
            private IEnumerable<partition> repartition(int itemCount, int batchSize)
            {
                for (int i = 0; i <= itemCount - batchSize; i += batchSize)
                {
                    yield return new partition() { index = i, length = batchSize };
                }

                int rest = (itemCount % batchSize);
                if (rest != 0)
                {
                    yield return new partition() { index = itemCount - rest, length = rest };
                }
            }

            private void runActionAsync<T>(List<T> items, partition partition, Action<T> action)
            {
                // wait until we have a slot
                lock (_locker)
                {
                    // Blocks the queuing thread until fewer than _maxThreads work items are
                    // running. This caps concurrency even though the thread pool could run more.
                    while (_maxThreads > 0 && !(_threadsStarted < _maxThreads))
                    {
                        Monitor.Wait(_locker);
                    }
                    Interlocked.Increment(ref _threadsStarted);
                }

                // The partition is a struct captured by value, so each work item keeps its own
                // index and length.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    // The first exception from the action is kept and rethrown to the caller once all
                    // threads are done; the rest of that batch is skipped. The finally still
                    // releases the slot, so the caller never hangs.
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
                            }
                        }

                        for (int i = partition.index, e = partition.index + partition.length; i < e; i++)
                        {
                            action(items[i]);
                        }
                    }
                    catch (Exception ex)
                    {
                        lock (_locker)
                        {
                            if (_error == null)
                                _error = ex;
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
                            }
                        }

                        lock (_locker)
                        {
                            // Only the thread that brings the count to zero after the caller has
                            // set _completed wakes the caller. The decrement and the flag check
                            // share the lock, so the caller's check of _threadsStarted cannot slip
                            // between them.
                            if (Interlocked.Decrement(ref _threadsStarted) == 0 && _completed)
                            {
                                // last thread and caller waiting for us - signal caller we are done
                                _evtCompleted.Set();
                            }
                            // Wakes a caller blocked in runActionAsync that is waiting for a free
                            // slot.
                            Monitor.Pulse(_locker);
                        }
                    }
                });
            }

            // small struct-like containing items to be executed in a thread
            private struct partition
            {
                public int index;
                public int length;
            }
        }
    }
}
