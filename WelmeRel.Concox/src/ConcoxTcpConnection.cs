/*
 * Pooled TCP connection for Concox devices. It creates a ConcoxProtocol per connection and clears
 * that protocol's first-report flag when the pooled connection restarts. It also passes each
 * outgoing payload through WrapResponse.
 */
using System;
using WelmeRel.Online.Net.Tcp;
using System.Net.Sockets;
using WelmeRel.Online.Net;
using Privitix.Geo;
using Privitix.Message;

namespace WelmeRel.Concox
{
    public class ConcoxTcpConnection : TcpPoolConnection
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public override bool RestartPooledConnection(TcpConnection connNew, byte[] arrData)
        {
            ((ConcoxProtocol)Protocol).RestartPooledConnection();
            return base.RestartPooledConnection(connNew, arrData);
        }

        public ConcoxTcpConnection(Socket socket)
            : base(socket)
        {
        }

        protected override Protocol CreateProtocol()
        {
            return new ConcoxProtocol(this);
        }

        protected override void DoProtocolToDevice(byte[] arrData)
        {
            byte[] arrNew = ((ConcoxProtocol)Protocol).WrapResponse(arrData);
            // A changed length means the payload was wrapped, so the wrapped bytes are also raised
            // as raw data before sending.
            if (!arrNew.Length.Equals(arrData.Length))
            {
                TriggerRawDataToDevice(arrNew);
            }
            base.DoProtocolToDevice(arrNew);
        }
    }
}
