using WelmeRel.Online.Net.Udp;
using WelmeRel.Online.Net;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// UDP connection for one client wrapper, using LanmeRaProtocol.
    /// </summary>
    public class LanmeRaUdpConnection : UdpConnection
    {
        public LanmeRaUdpConnection(UdpClientWrapper wrapper) : base(wrapper)
        {
        }

        protected override Protocol CreateProtocol()
        {
            return new LanmeRaProtocol(this);
        }
    }
}
