using System.Net.Sockets;
using Privitix.Reflection;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Xexun
{
	[Loadable(Installable = true, Description = "Xexun Protocol over TCP/IP")]
	public class XexunTcpListener : TcpNmeaListener
	{
		protected override void OnStart()
		{
			// The protocol is installed before base.OnStart, so it is in place before the base
			// starts.
			XexunProtocol prot = new XexunProtocol(null);
			prot.InstallProtocol();
			base.OnStart();
		}

		protected override TcpConnection CreateTcpConnection(Socket socket)
		{
			return new XexunTcpConnection(socket);
		}

		public override void Install(LoadableType typeInfo)
		{
			// Change default values
			base.ServerPort = 5110;
			base.Enabled = true;

			base.Install(typeInfo);
		}

		public override string ProtocolID
		{
			get { return "Xexun"; }
		}
	}
}
