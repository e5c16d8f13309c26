using System;

namespace WelmeRel.Online.Net.Http.Rpc
{
    /// <summary>
    /// Raised for requests that cannot be dispatched. Inside RpcHandler.ProcessRequest it is logged
    /// and returned to the client as a JSON-RPC error.
    /// </summary>
    public class RpcRuntimeException : Exception
    {
        /// <summary>
        /// Creates a new RpcRuntimeException
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public RpcRuntimeException(String message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new RpcRuntimeException
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">Exception that caused the error, this is the inner exception.</param>
        public RpcRuntimeException(String message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
