/*
 * TCP connection for SelvoVel devices that uses SelvoVelProtocol and makes every outgoing packet
 * end in a carriage return.
 */
using System.Net.Sockets;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.SelvoVel
{
    public class SelvoVelTcpConnection : TcpConnection
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public SelvoVelTcpConnection(Socket socket) : base(socket) { }

        protected override WelmeRel.Online.Net.Protocol CreateProtocol()
        {
         
            return new SelvoVelProtocol(this);
            
             
        }

        /// <summary>
        /// Outgoing data passes through the protocol's CheckCr before the base send, so a missing
        /// trailing 13 is appended.
        /// </summary>
        protected override void DoProtocolToDevice(byte[] arrData)
        {
            var strProt = Protocol as SelvoVelProtocol;
            byte[] bytesToSend = arrData;
            bytesToSend = strProt.CheckCr(bytesToSend);
            base.DoProtocolToDevice(bytesToSend);             
        }

    }
}
