using WelmeRel.Online.Net.Udp;
using Privitix.Reflection;
using WelmeRel.Online.Net;
using Privitix.Nmea;
using NLog;

namespace WelmeRel.Megastek
{
    [LoadableAttribute(Installable = true, Description = "Megastek Protocol over UDP")]
    public class MegastekUdpListener : UdpPoolListener
    {
        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The protocol is registered before the pool starts receiving datagrams.
        /// </summary>
        protected override void OnStart()
        {
            MegastekProtocol pro = new MegastekProtocol(null);
            pro.InstallProtocol();

            base.OnStart();
        }

        protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
        {
            return new MegastekUdpConnection(wrapper);
        }

        public override void Install(LoadableType typeInfo)
        {
            // TCP and UDP both default to port 8000.
            this.ServerPort = 8000;
            this.Enabled = true;
            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get { return "Megastek"; }
        }

        protected override IPoolParser CreateParser()
        {
            return new MegastekParser();
        }
        /// <summary>
        /// Parses a datagram only to obtain its IMEI so it can be routed to a connection. Returns
        /// null when the datagram holds no complete sentence.
        /// </summary>
        protected override object GetDeviceID(byte[] arrData)
        {
            object DeviceID = null;
            MegastekParser p = CreateParser() as MegastekParser;
            // The datagram is fed into a parser of its own, so no bytes left over from earlier
            // datagrams are combined with it.
            p.Write(arrData);
            MegastekSentence sen = p.NextSentence() as MegastekSentence;
            if (sen != null)
            {
                MegastekReport report = new MegastekReport(sen);
                DeviceID = report.IMEI;
            }
            return DeviceID;
        }
    }
}
