using System;

namespace Privitix.ObjectEvent
{
    /// <summary>
    /// Receives errors together with the operation that caused them.
    /// </summary>
    public interface ISignalError
    {
        /// <summary>
        /// Part of delegate pattern. Signals that an error has occurd with strOperation indicate
        /// context of the error and ex the exception that has occured.
        /// <seealso cref="ISubscriber"/>
        /// </summary>
        /// <param name="ex">Exception that occured.</param>
        /// <param name="strOperation">What operation did cause the error (context).</param>
        void OnError(Exception ex, String strOperation);
    }
}
