/*
 * Accepts Fendavo traffic over UDP: each peer gets a FendavoUdpConnection, and the pool gets a
 * FendavoParser. Starting installs the protocol through a FendavoProtocol built with no
 * connection, before the base listener starts.
 */
using WelmeRel.Online.Net.Udp;
using System.Net.Sockets;

using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Nmea;

using WelmeRel.Online.Net;

namespace WelmeRel.Fendavo
{
    [Loadable(Installable = true, Description = "Fendavo Protocol over UDP")]
    public class FendavoUdpListener : UdpPoolListener
    {
        protected override void OnStart()
        {
            FendavoProtocol protocol = new FendavoProtocol(null);
            protocol.InstallProtocol();

            base.OnStart();
        }

        protected override UdpConnection CreateUdpConnection(UdpClientWrapper udpWrapper)
        {
            return new FendavoUdpConnection(udpWrapper);
        }

        public override void Install(LoadableType typeInfo)
        {
            // These defaults are set before base.Install runs, so the base sees port 4025 and an
            // enabled listener.
            this.ServerPort = 4025;
            Enabled = true;

            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get { return "Fendavo"; }
        }

        protected override IPoolParser CreateParser()
        {
            return new FendavoParser();
        }

        protected override object GetDeviceID(byte[] arrData)
        {
            FendavoParser parser = new FendavoParser();
            // A parser of its own is used here, so the listener's shared parser buffer
            // is left untouched.
            parser.Write(arrData);
            // Only the first complete packet is read; a datagram holding just part of one returns
            // null, and a malformed one throws FormatException.
            FendavoReport report = parser.NextReport();
            return report != null ? report.DeviceSerialNumber : null;
        }
    }
}
