using System.Net.Sockets;
using Privitix.Reflection;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.BelroVel
{
    [Loadable(Installable = true, Description = "BelroVel Protocol over TCP/IP")]
    public class BelroVelTcpListener : TcpNmeaListener
    {
        protected override void OnStart()
        {
            // The protocol is installed before the base listener start runs.
            BelroVelProtocol prot = new BelroVelProtocol(null);
            prot.InstallProtocol();
            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            return new BelroVelTcpConnection(socket);
        }

        /// <summary>
        /// The defaults are set before base.Install, so the install sees port 7700 and enabled.
        /// </summary>
        public override void Install(LoadableType typeInfo)
        {
            // Change default values
            base.ServerPort = 7700;
            base.Enabled = true;

            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get { return "BelroVel"; }
        }
    }
}
