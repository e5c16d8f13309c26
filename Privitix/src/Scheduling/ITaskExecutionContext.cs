using System;

namespace Privitix.Scheduling
{
    /// <summary>
    /// Context in which a task is executed.
    /// </summary>
    public interface ITaskExecutionContext : IComparable<ITaskExecutionContext>, IWork
    {
        /// <summary>
        /// Because this is IWork, the context can be queued on a dispatcher and executed there.
        /// </summary>
        IScheduler Scheduler
        {
            get;
        }

        ITaskDescription TaskDescription
        {
            get;
        }

        IScheduleTrigger Trigger
        {
            get;
        }
    }
}
