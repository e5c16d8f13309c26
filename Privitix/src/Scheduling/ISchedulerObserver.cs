namespace Privitix.Scheduling
{
    /// <summary>
    /// Observer interface for reporitng changes to the scheduler
    /// </summary>
    public interface ISchedulerObserver
    {
        /// <summary>
        /// Update a trigger with a new ScheduleTrigger
        /// </summary>
        /// <param name="trigger">The trigger that needs updating</param>
        void Update(ITaskDescription task, IScheduleTrigger trigger);

        /// <summary>
        /// Add a new trigger
        /// </summary>
        /// <param name="trigger">The new trigger to add</param>
        void Add(ITaskDescription task, IScheduleTrigger trigger);
        /// <summary>
        /// Remove a task
        /// </summary>
        /// <param name="task">The task to remove</param>
        void Remove(ITaskDescription task);

        /// <summary>
        /// Returns the observer used to write one task.
        /// </summary>
        ISchedulerObserver GetTaskWriter(string strTaskID);

        /// <summary>
        /// Start and end of a round of changes. The label names the round.
        /// </summary>
        void StartRoundTrip();

        void EndRoundTrip(string strLabel);

    }
}
