/*
 * UDP connection for Concox devices that creates a ConcoxProtocol per connection. It sends each
 * outgoing payload through WrapResponse and also raises wrapped bytes as raw data when the length
 * changed.
 */
using WelmeRel.Online.Net.Udp;
using System;
using Privitix.Message;
using WelmeRel.Online.Net;

namespace WelmeRel.Concox
{
    public class ConcoxUdpConnection : UdpConnection
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public ConcoxUdpConnection(UdpClientWrapper wrapper)
            : base(wrapper)
        {
        }

        protected override Protocol CreateProtocol()
        {
            return new ConcoxProtocol(this);
        }

        protected override void DoProtocolToDevice(byte[] arrData)
        {
            byte[] arrNew = ((ConcoxProtocol)Protocol).WrapResponse(arrData);
            if (!arrNew.Length.Equals(arrData.Length))
            {
                TriggerRawDataToDevice(arrNew);
            }
            base.DoProtocolToDevice(arrNew);
        }
    }
}
