namespace Privitix.Scheduling
{
    /// <summary>
    /// A task that can be executed by the scheduler.
    /// </summary>
    public interface IScheduledTask
    {
        /// <summary>
        /// The context gives access to the scheduler, task description and trigger.
        /// </summary>
        void Execute(ITaskExecutionContext context);
    }
}
