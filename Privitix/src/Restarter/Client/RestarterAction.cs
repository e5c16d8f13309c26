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
        Ping,
        /// <summary>
        /// Other spellings the callers use (the restarter service 026 writes them in capitals);
        /// names match without regard to case on the wire. Status asks whether the target runs,
        /// which is what Ping answers.
        /// </summary>
        RESTART = Restart,
        START = Start,
        STOP = Stop,
        PING = Ping,
        Status = Ping
    };
}
