/*
 * Runs the Robustel protocol over one TCP socket and passes every outgoing payload through the
 * protocol's WrapResponse before the base class sends it.
 */
using System.Net.Sockets;
using NLog;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;


namespace WelmeRel.Robustel
{
    public class RobustelTcpConnection : TcpConnection
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();


        public RobustelTcpConnection(Socket socket) : base(socket) { }

        protected override Protocol CreateProtocol()
        {
            return new RobustelProtocol(this);
        }

        protected override void DoProtocolToDevice(byte[] arrData)
        {
            RobustelProtocol robPro = (RobustelProtocol)Protocol;
            byte[] arrDataToDevice = robPro.WrapResponse(arrData);
            // A length change means WrapResponse returned different bytes, so the wrapped form is
            // reported as raw outbound data; same-length output is not reported here.
            if (arrDataToDevice.Length != arrData.Length)
            {
                // Before sending to device, log the full response to device.
                TriggerRawDataToDevice(arrDataToDevice);
            }

            base.DoProtocolToDevice(arrDataToDevice);
        }
    }
}
