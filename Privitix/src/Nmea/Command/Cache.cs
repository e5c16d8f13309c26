using System;

namespace Privitix.Nmea.Command
{
    /// <summary>
    /// Builds the "_ICache" command: the server creates the given ICache type (by the assembly
    /// and type name sent as FRVALs "AssemblyName" and "TypeName") and runs the action on it,
    /// with "KeyName" for ICacheAction.Remove. "Action" carries the action as a number.
    /// </summary>
    public class Cache : FRCMD
    {
        /// <summary>
        /// Clears the cache of the type of the given object.
        /// </summary>
        public Cache(ICache cache) : this(cache, ICacheAction.Clear, null)
        {
        }

        public Cache(ICache cache, ICacheAction action) : this(cache, action, null)
        {
        }

        /// <param name="cache">An instance of the cache type; only its type is sent.</param>
        /// <param name="action">What to do</param>
        /// <param name="strKey">The key to remove, or null</param>
        public Cache(ICache cache, ICacheAction action, string strKey) : base(null, "_ICache")
        {
            if (cache == null)
                throw new ArgumentNullException("cache");

            Type type = cache.GetType();
            AddSentence(new FRVAL("AssemblyName", type.Assembly.GetName().Name));
            AddSentence(new FRVAL("TypeName", type.FullName));
            AddSentence(new FRVAL("Action", (int)action));
            if (strKey != null)
            {
                AddSentence(new FRVAL("KeyName", strKey));
            }
        }
    }
}
