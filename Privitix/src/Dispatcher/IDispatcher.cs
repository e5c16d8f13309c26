using System;

namespace Privitix.Dispatcher
{
    /// <summary>
    /// Queues actions for execution, optionally on a shard picked by a key.
    /// </summary>
    public interface IDispatcher : IDisposable
    {
        /// <summary>
        /// The shard key picks which queue runs the action, so actions that share a key go to the
        /// same shard. The returned bool tells whether the action was queued.
        /// </summary>
        bool Enqueue(int shardKey, Functional.Action action);

        bool Enqueue(Functional.Action action);

        DispatcherStats GetStats();

        string Name
        {
            get;
        }

        /// <summary>
        /// Measures queue time for each shard.
        /// </summary>
        DispatcherQueueTimeStats[] TestQueueTime();
    }
}
