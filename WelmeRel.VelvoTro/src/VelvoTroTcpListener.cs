/*
 * Accepts VelvoTro devices over TCP and turns each socket into a VelvoTroTcpConnection; starting
 * the listener first registers the protocol through an instance that has no connection.
 */
using WelmeRel.Online.Net.Tcp;
using System.Net.Sockets;
using Privitix.Reflection;

namespace WelmeRel.VelvoTro
{
	[Loadable(Installable = true, Description = "VelvoTro Protocol over TCP/IP")]
	public class VelvoTroTcpListener : TcpNmeaListener
	{
		protected override void OnStart()
		{
			VelvoTroProtocol prot = new VelvoTroProtocol(null);
			prot.InstallProtocol();
			base.OnStart();
		}

		protected override TcpConnection CreateTcpConnection(Socket socket)
		{
			return new VelvoTroTcpConnection(socket);
		}

		/// <summary>
		/// Install enables the listener and sets port 3001 before the base install runs.
		/// </summary>
		public override void Install(Privitix.Reflection.LoadableType typeInfo)
		{
			// Change default values
			base.ServerPort = 3001;
			base.Enabled = true;

			base.Install(typeInfo);
		}

		public override string ProtocolID
		{
			get { return "VelvoTro"; }
		}
	}
}
