namespace WelmeRel.Jalterex
{
using WelmeRel.Online.Net.Udp;
    using WelmeRel.Online.Net;

    /// <summary>
    /// UDP Jalterex Connection
    /// </summary>
    public class TelUdpConnection: UdpPoolConnection 
    {
        /// <summary>
        /// Creates an instance of a TelUdpConnection
        /// </summary>
        /// <param name="wrapper"></param>
        public TelUdpConnection(UdpClientWrapper wrapper) : base(wrapper) { }

        #region UdpPoolConnection Abstract Members

        /// <summary>
        /// Creates an instance of the actual protocol used by this pool
        /// <seealso cref="PoolConnection"/>
        /// </summary>
        protected override Protocol  CreateProtocol()
        {
            // UDP connections reuse TelTcpProtocol, which sends UDP datagrams down its UDP path.
            return new TelTcpProtocol(this);
        }
        #endregion
    }
}
