/*
 * Answers a status query with the service application's started flag. Commit builds a return for
 * FRCMD.Command carrying one IsStarted value read from the application singleton, then passes it
 * to NmeaConnection.WelmeRelToProtocol.
 */
using Privitix.Nmea;
using Privitix.Nmea.Command;
using NLog;
using Privitix.Reflection;
namespace WelmeRel.Online.Command
{
    /// <summary>
    /// $PGGA,_GateApplicationStatus
    /// With return
    /// $PGGA,_GateApplicationStatus,IsStarted=True<CR/><LF>
    /// </summary>
    [Loadable(Description="Returns gate application started status.", Installable = true)]
    public class GateApplicationStatusCmdExe : IncomingCmd
    {
        #region Overriden Methods

        public override void Begin()
        {
        }

        /// <summary>
        /// The query takes no parameters, so incoming sentences are ignored.
        /// </summary>
        protected override void DoProcessSentence(Sentence sentence)
        {
        }

        public override void Commit()
        {
            var ret = new RetBuilder(FRCMD.Command, ParameterType.Nmea);
            // IsStarted is read when Commit runs, not when the command began.
            ret.AddRetSentence(new FRVAL("IsStarted", NmeaServiceApplication.GetNmeaServiceApplicationSingleton().IsStarted));
            NmeaConnection.WelmeRelToProtocol(ret);
        }

        public override void Rollback()
        {
        }

        public override string Name
        {
            get { return "_GateApplicationStatus"; }
        }
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }


        #endregion
    }
}
