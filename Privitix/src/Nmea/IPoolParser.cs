using System;
using Privitix.Reflection;
using Privitix.Ioc;

namespace Privitix.Nmea
{
    /// <summary>
    /// IPoolParser
    /// </summary>
    public interface IPoolParser
    {
        
        /// <summary>
        /// Reset the parser.
        /// </summary>
        void Reset();

        /// <summary>
        /// Read the available/complete/whatever we have, if any.
        /// </summary>
        /// <returns>Buffer</returns>
        byte[] ReadBuffer();

        /// <summary>
        /// Write data to the parser
        /// </summary>
        /// <param name="arrData">Data</param>
        /// <returns>Number of msg read or -1 on error.</returns>
        int Write(byte[] arrData);
    }
}
