/*
 * Picks the connection for an incoming datagram by parsing it and looking up its mobile ID.
 * Datagrams without a mobile ID yield null, and ones that cannot be parsed throw FormatException.
 */
using WelmeRel.Online.Net.Udp;
using System.Net;


using NLog;

namespace WelmeRel.CalAmp.Base
{
    public abstract class CalAmpUdpListenerBase : UdpNmeaListener
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region Udp Overrides
        protected override UdpConnection FindConnection(IPEndPoint remoteEP, byte[] arrDatagram)
        {
            UdpConnection ret = null;

            CalAmpLMU oMsgInfo = CalAmpParser.ParseReport(arrDatagram);

            if ((oMsgInfo != null) && (oMsgInfo.MobileID != null))
            {
                ret = FindConnection(oMsgInfo.MobileID) as UdpConnection;
            }

            return ret;
        }
        #endregion
    }
}
