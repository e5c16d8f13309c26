using System;

namespace Privitix.Nmea.Command
{
    public interface ICache
    {
        /// <summary>
        /// Clear the cache, will be called on some implementations after an Insert or Update command is executed, since the result is not known.
        /// </summary>
        void Clear();

        /// <summary>
        /// Remove a command from the cache.
        /// </summary>
        /// <param name="strKey"></param>
        void Remove(string strKey);

    }

    [Flags]
    public enum ICacheAction
    {
        /// <summary>
        /// Cache operations.
        /// </summary>
        Clear,
        Remove
    }
}
