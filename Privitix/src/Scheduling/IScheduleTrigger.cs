using System;

namespace Privitix.Scheduling
{
    /// <summary>
    /// Trigger telling when a task is to be executed.
    /// </summary>
    public interface IScheduleTrigger : IComparable<IScheduleTrigger>
    {
        /// <summary>
        /// Returns the following trigger for repeating tasks.
        /// </summary>
        IScheduleTrigger Next();

        DateTime TriggerTime
        {
            get;
        }

        /// <summary>
        /// When false, the task runs only once at TriggerTime.
        /// </summary>
        bool Repeat
        {
            get;
        }
    }

    /// <summary>
    /// Trigger that also knows its previous trigger.
    /// </summary>
    public interface IHistoryAwareSchedulerTrigger : IScheduleTrigger
    {
        /// <summary>
        /// Walks triggers backwards from this one.
        /// </summary>
        IHistoryAwareSchedulerTrigger Previous();
    }
}
