namespace Privitix.Dispatcher
{
    /// <summary>
    /// Dispatcher type, LongTask or ShortTask/HighPriority
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// Selects the long-running queue or the short, high-priority one.
        /// </summary>
        LongTask,
        ShortTask
    }
}
