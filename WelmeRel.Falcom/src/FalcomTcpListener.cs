using System;
using System.Net.Sockets;
using Privitix.Reflection;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Falcom
{
	/// <summary>
	/// Falcom Tcp Listener Class
	/// </summary>
	[Loadable(Installable = true, Description = "Falcom Protocol over TCP/IP")]
	public class FalcomTcpListener: TcpNmeaListener
	{
		/// <summary>
		/// On Start
		/// </summary>
		protected override void OnStart()
		{
			// Install Protocol
			FalcomProtocol prot = new FalcomProtocol(null);
			// Installed before the base listener starts, so the protocol is registered before any
			// connection is accepted.
			prot.InstallProtocol();

			base.OnStart();
		}

		/// <summary>
		/// Create Tcp Connection
		/// </summary>
		/// <param name="socket"></param>
		/// <returns></returns>
		protected override WelmeRel.Online.Net.Tcp.TcpConnection CreateTcpConnection(Socket socket)
		{
			return new FalcomTcpConnection(socket);
		}

		/// <summary>
		/// Install Type
		/// </summary>
		/// <param name="typeInfo"></param>
		public override void Install(LoadableType typeInfo)
		{
			// Default port on installation; the UDP listener uses the same number.
			ServerPort = 2222;
			Enabled = true;
			base.Install(typeInfo);
		}

		/// <summary>
		/// Protocol identifier
		/// </summary>
		public override string ProtocolID
		{
			// Shared with the SMS and UDP listeners.
			get { return "Falcom"; }
		}
	}
}
