/*
 * Lifecycle states of a scheduled task, with fixed values 0 to 6.
 */
namespace Privitix.Scheduling
{
    public enum TaskState
    {
        Virgin = 0,
        Scheduled = 1,
        Executing = 2,
        Failure = 3,
        Canceled = 4,
        Queued = 5,
        Removed = 6
    }
}
