/*
 * Runs the Robustel protocol over a UDP client wrapper and handles outgoing data the same way as
 * the TCP connection: each payload goes through WrapResponse before the base send.
 */
using WelmeRel.Online.Net.Udp;
using System.Net.Sockets;
using NLog;
using WelmeRel.Online.Net;


namespace WelmeRel.Robustel
{
    public class RobustelUdpConnection : UdpConnection
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        

        public RobustelUdpConnection(UdpClientWrapper wrapper) : base(wrapper) { }

        protected override Protocol CreateProtocol()
        {
            return new RobustelProtocol(this);
        }

        protected override void DoProtocolToDevice(byte[] arrData)
        {
            RobustelProtocol robPro = (RobustelProtocol)Protocol;
            byte[] arrDataToDevice = robPro.WrapResponse(arrData);
            // Wrapped output is logged as raw device data only when its length differs from the
            // input.
            if (arrDataToDevice.Length != arrData.Length)
            {
                // Before sending to device, log the full response to device.
                TriggerRawDataToDevice(arrDataToDevice);
            }
            
            base.DoProtocolToDevice(arrDataToDevice);
        }
    }
}
