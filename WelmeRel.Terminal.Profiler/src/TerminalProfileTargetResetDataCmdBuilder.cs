using Privitix.Nmea;

namespace WelmeRel.Terminal.Profiler
{
    /// <summary>
    /// Class representing the command builder for the command:
    /// "$PGGT,TerminalProfileReset,V"
    /// </summary>
    public class TerminalProfileTargetResetDataCmdBuilder : FRCMD
    {
        /// <summary>
        /// Creates the reset request; it has no parameters.
        /// </summary>
        public TerminalProfileTargetResetDataCmdBuilder()
            : base(null, "_TerminalProfileReset", 0)
        {
        }
    }
}
