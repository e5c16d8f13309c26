using Privitix.Nmea;

namespace WelmeRel.Terminal.Profiler
{
    /// <summary>
    /// Class representing the command builder for the command:
    /// "$PGGT,TerminalProfileFlushItems,V,current,1"
    /// </summary>
    public class TerminalProfileFlushItemsCmdBuilder : FRCMD
    {
        /// <summary>
        /// Creates the request that asks the server to send back the buffered terminal profiling
        /// entries; the name must match the Name of the executing command.
        /// </summary>
        public TerminalProfileFlushItemsCmdBuilder(bool bCurrentValues)
            : base(null, "_TerminalProfileFlushItems", 0)
        {
            // The flag is sent as the "current" value, which the executing command reads back as 1
            // for true.
            AddSentence(new FRVAL("current", bCurrentValues));
        }
    }
}
