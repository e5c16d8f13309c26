/*
 * Registers the ATrack UDP listener as an installable component. Starting installs the ATrack
 * protocol with no connection before the base listener starts. Each UDP client wrapper becomes an
 * ATrackUdpConnection, and a fresh install defaults to port 6000 and enabled.
 */
using WelmeRel.Online.Net.Udp;
using Privitix.Message;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Nmea;

using WelmeRel.Online;
using WelmeRel.Online.Net;

using NLog;


namespace WelmeRel.ATrack
{
    [Loadable(Installable = true, Description = "ATrack Protocol over UDP")]
    public class ATrackUdpListener : UdpNmeaListener
    {
        #region Private variables

        private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        #endregion

        #region Overridden methods

        protected override void OnStart()
        {
            // Installing here, before base.OnStart, puts the protocol in place before any
            // connection is created.
            ATrackProtocol prot = new ATrackProtocol(null);
            prot.InstallProtocol();

            base.OnStart();
        }

        protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
        {
            return new ATrackUdpConnection(wrapper);
        }

        public override void Install(LoadableType typeInfo)
        {
            this.ServerPort = 6000;
            this.Enabled = true;
            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get
            {
                return "ATrack";
            }
        }
        #endregion
    }
}
