using Privitix.Nmea;
namespace WelmeRel.Online.Command
{
    /// <summary>
    /// Builder class, does not execute anything
    /// $PGGA,_GateApplicationStatus
    /// With return
    /// $PGGA,_GateApplicationStatus,IsStarted=True<CR/><LF>
    /// </summary>
    public class GateApplicationStatusCmdBuilder : FRCMD
    {
        /// <summary>
        /// Only states the command name; the IsStarted reply comes from
        /// GateApplicationStatusCmdExe.
        /// </summary>
        public GateApplicationStatusCmdBuilder() : base(null, "_GateApplicationStatus", 0) { }
    }
}
