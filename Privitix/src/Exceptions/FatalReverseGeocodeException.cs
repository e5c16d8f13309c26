/*
 * Exception type that carries only a message string, passed unchanged to the base Exception.
 */
using Privitix.Configuration;
using System;

namespace Privitix.Exceptions
{
    public class FatalReverseGeocodeException : Exception
    {
        public FatalReverseGeocodeException(string message)
            : base(message)
        {
        }
    }
}
