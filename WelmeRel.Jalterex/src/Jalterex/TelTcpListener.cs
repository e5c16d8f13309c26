namespace WelmeRel.Jalterex
{
    using System.Net.Sockets;

    using WelmeRel.Online.Net.Tcp;

    /// <summary>
    /// TCP listener for Jalterex devices (plain and AES encrypted streams); the device logs in
    /// with its IMEI.
    /// </summary>
    [Privitix.Reflection.LoadableAttribute(Installable = true, Description = "Jalterex Protocol over TCP/IP")]
    public class TelTcpListener : TcpNmeaListener
    {
        protected override void OnStart()
        {
            TelTcpProtocol protocol = new TelTcpProtocol(null);
            protocol.InstallProtocol();
            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            return new TelTcpConnection(socket);
        }

        /// <summary>
        /// Installed off: the service turns it on at its first start with the port of its App.config
        /// setting JalterexTcpPort.
        /// </summary>
        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
            ServerPort = 12050;
            // Call the base Installer to actually install it.
            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get
            {
                return "Jalterex";
            }
        }
    }
}
