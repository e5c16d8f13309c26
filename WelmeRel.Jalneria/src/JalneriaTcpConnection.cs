using System.Net.Sockets;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Net;

namespace WelmeRel.Jalneria
{
    public class JalneriaTcpConnection : TcpPoolConnection
    {
        public JalneriaTcpConnection(Socket socket)
            : base(socket) { }

        protected override Protocol CreateProtocol()
        {
            return new JalneriaTcpProtocol(this);
        }

        protected override void DoProtocolToDevice(byte[] arrData)
        {
            //If there are responses, the password should not be Default Password, its the configured one
            byte[] arrRet = ((JalneriaTcpProtocol)Protocol).CheckResponse(arrData);
            // Raw data is reported again only when the frame grew, i.e. a password was added.
            if (arrRet.Length != arrData.Length)
            {
                //Trigger raw data, showing:Original sent from server, Processed data(using arrRet) sent to device
                TriggerRawDataToDevice(arrRet);
            }
            base.DoProtocolToDevice(arrRet);
        }
    }
}
