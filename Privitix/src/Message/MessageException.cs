using System;

namespace Privitix.Message
{
    /// <summary>
    /// 1. Base class for all queue specific exceptions.	
    /// </summary>
    public class QueueException : Exception
    {
        // simple constructor
        public QueueException(string strMessage, Exception ex) : base(strMessage, ex) { }
        /// <summary>
        /// Root of the queue exception types. Callers can catch this type to handle every queue
        /// error.
        /// </summary>
        public QueueException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// Temporary error that may dissapear if the caller retries later.
    /// </summary>
    public class TemporaryQueueException : QueueException
    {
        /// <summary>
        /// The caller can retry a failed operation when it gets this type.
        /// </summary>
        public TemporaryQueueException(string strMessage, Exception exInner) : base(strMessage, exInner) { }
        public TemporaryQueueException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// Permanent error that could not be recovered from.
    /// </summary>
    public class QueueFatalError : QueueException
    {
        /// <summary>
        /// Retrying will not help once this type has been thrown.
        /// </summary>
        public QueueFatalError(string strMessage, Exception exInner) : base(strMessage, exInner) { }
        public QueueFatalError(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// Error thrown if the the queue being read from is busy
    /// </summary>
    public class QueueBusyException : QueueException
    {
        public QueueBusyException(string strMessage, Exception ex) : base(strMessage, ex) { }
        public QueueBusyException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// Error thrown if the the queue being written to is too long, usually this
    /// comes from a full memory queue.
    /// </summary>
    public class QueueOverloaded : QueueException
    {
        public QueueOverloaded(string strMessage) : base(strMessage) { }
        public QueueOverloaded(string strMessage, Exception ex) : base(strMessage, ex) { }
    }

    /// <summary>
    /// This derives from Exception and not from QueueException, so a catch for QueueException does
    /// not catch it.
    /// </summary>
    public class ProviderNotFoundException : Exception
    {
        public ProviderNotFoundException(string strMessage) : base(strMessage) { }
        public ProviderNotFoundException(string strMessage, Exception exInner) : base(strMessage, exInner) { }
    }
}
