using Privitix.Reflection;
using Privitix.Nmea;
using Privitix.Threading;
using Privitix.Message;
using NLog;
using Privitix.Geo;
using WelmeRel.Online.PostProcessing;
using WelmeRel.Online.PostProcessing.v5;
using Privitix.Configuration;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using Privitix.Serialization;
using WelmeRel.Online.Message;
#if !MONO
#endif

namespace WelmeRel.Online.Command
{
    /// <summary>
    /// Ends a track. Next reported position will create a new track.
    /// </summary>
    [Loadable(Installable = true, Description = "Ends a track. Next reported position will create a new track.")]
    public class EndTrackCmdExe : IncomingCmd
    {
        public override void  Begin()
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
        }

        public override void Rollback()
        {
            
        }

        /// <summary>
        /// Commit avslutar transaktionen och slutför alla åtgärder som gjorda i transaktionen.
        /// </summary>
        public override void Commit()
        {
            NmeaConnection.GateUser.LifeTrackRecorder.TrackInfo = null;
            NmeaConnection.GateUser.LifeTrackRecorder.Update();
                    
            base.Commit();
        }

        #region Loadable

        public override string Name
        {
            get
            {
                return "_EndTrack";
            }
        }

        public override string Namespace
        {
            get
            {
                return "WelmeRel";
            }
        }

        #endregion
    }
}
