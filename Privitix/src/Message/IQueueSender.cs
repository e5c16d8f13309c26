using System.Collections.Generic;
using Privitix.DAO;

namespace Privitix.Message
{
    /// <summary>
    /// Sends queue items and processes pending ones.
    /// </summary>
    public interface IQueueSender
    {
        /// <summary>
        /// Each method returns success as a bool.
        /// </summary>
        bool Send(Queue queue, QueueItem item);

        bool ProcessPending(Queue queue, QueueItem item, object oArgument);

        /// <summary>
        /// Whether the queue's target can currently be reached.
        /// </summary>
        bool IsOnline(Queue queue);
    }

    /// <summary>
    /// DoNotCare = Means fall back to Queue.ExecuteMode or, if null/empty, fall back to IOC
    /// ForceSync = Send in sync mode, never queue it. if sync send fails, return false.
    /// ForceAsync = Send in async mode, always queue it
    /// </summary>
    public enum QueueExecuteMode
    {
        /// <summary>
        /// Falls back to Queue.ExecuteMode, and to the IoC container if that is null or empty.
        /// </summary>
        DoNotCare,
        ForceSync,
        ForceAsync
    }

    /// <summary>
    /// GpsMovement = position-related rule we're creating new trips
    /// Variable = fixed length
    /// Script = custom trip definition, passed in a script to find Start and End of trip
    /// </summary>
    public enum TripDefinitionType
    {
        /// <summary>
        /// Method used to find the start and end of a trip.
        /// </summary>
        GpsMovement,
        Variable,
        Script
    }
}
