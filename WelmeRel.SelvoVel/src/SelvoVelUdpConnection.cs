using WelmeRel.Online.Net.Udp;

namespace WelmeRel.SelvoVel
{
    public class SelvoVelUdpConnection : UdpConnection
    {
        public SelvoVelUdpConnection(UdpClientWrapper wrapper) : base(wrapper) { }

        protected override WelmeRel.Online.Net.Protocol CreateProtocol()
        {
            return new SelvoVelProtocol(this);
        }

        /// <summary>
        /// The cast holds because CreateProtocol always returns a SelvoVelProtocol.
        /// </summary>
        protected override void DoProtocolToDevice(byte[] arrData)
        {
            // As over TCP, every command ends in CR.
            base.DoProtocolToDevice(((SelvoVelProtocol)Protocol).CheckCr(arrData));
        }
    }
}
