using Privitix.Reflection;
using Privitix.Nmea;
using Privitix.Threading;
using Privitix.Message;
using NLog;
using Privitix.Geo;
using WelmeRel.Commands;
using Privitix.Message.Formula;
using WelmeRel.Online.PostProcessing;
using WelmeRel.Online.PostProcessing.v5;
using Privitix.Configuration;
using WelmeRel.Geographic;
using Privitix.Timers;
using WelmeRel.Online.Server;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using Privitix.Protocols.NaviLink;
using WelmeRel.Online.UserState;
using Privitix.Serialization;
using Privitix.Protocols.Smodcom;
using Privitix.Protocols;
using WelmeRel.Devices;
using WelmeRel.Messaging;
using WelmeRel.Devices.Commands;
using WelmeRel.Online.Protocols;
using WelmeRel.Online.Message;
using WelmeRel.Devices.Protocol;
using WelmeRel.Online.AppMessage.Broadcast;
using WelmeRel.Online.Protocols.DeviceReportedParsers;
using WelmeRel.Online.Protocols.Nmea;
using WelmeRel.Online.Tracks;
#if !MONO
#endif
using Privitix.Communication;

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
