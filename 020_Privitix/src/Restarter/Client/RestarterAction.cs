namespace Privitix.Restarter.Client
{
    /// <summary>
    /// Determine the reason why we have called the dispatcher.
    /// </summary>
    public enum RestarterAction
    {
        /// <summary>
        /// Reason for calling the restarter.
        /// </summary>
        Undefined,
        Restart,
        Start,
        Stop,
        Ping
    };
}
