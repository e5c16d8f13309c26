/*
 * Installable UDP listener for Concox devices that creates a ConcoxUdpConnection per client
 * wrapper and installs the protocol definition on start, before the base listener starts. Unlike
 * the TCP listener, its Install sets only the port and enabled state and adds no Concox site
 * settings.
 */
using WelmeRel.Online.Net.Udp;
using Privitix.Reflection;

namespace WelmeRel.Concox
{
    [LoadableAttribute(Installable = true, Description = "Concox Protocol over UDP")]
    public class ConcoxUdpListener : UdpNmeaListener
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected override void OnStart()
        {
            ConcoxProtocol protocol = new ConcoxProtocol(null);
            protocol.InstallProtocol();	    //Protocol may not initialized yet, namely when it is newly deployed

            base.OnStart();
        }

        protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
        {
            return new ConcoxUdpConnection(wrapper);
        }

        public override void Install(LoadableType typeInfo)
        {
            ServerPort = 8821;
            Enabled = true;
            base.Install(typeInfo);
        }

        #region Setup & Settings
        public override string ProtocolID
        {
            get
            {
                return "Concox";
            }
        }
        #endregion
    }
}
