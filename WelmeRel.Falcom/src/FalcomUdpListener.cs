using WelmeRel.Online.Net.Udp;
using System;
using System.Net.Sockets;
using Privitix.Reflection;

namespace WelmeRel.Falcom
{
	/// <summary>
	/// Falcom Udp Listener Class
	/// </summary>
	[Loadable(Installable = true, Description = "Falcom Protocol over UDP")]
	public class FalcomUdpListener: UdpNmeaListener
	{
		
		/// <summary>
		/// On Start
		/// </summary>
		protected override void OnStart()
		{
			// Install Protocol
			FalcomProtocol prot = new FalcomProtocol(null);
			// Installed before the base listener starts, so datagrams received right after start
			// can be parsed.
			prot.InstallProtocol();

			base.OnStart();
		}

		/// <summary>
		/// Create Udp Connection
		/// </summary>
		/// <param name="wrapper"></param>
		/// <returns></returns>
		protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
		{
			return new FalcomUdpConnection(wrapper);
		}

		/// <summary>
		/// Install Type
		/// </summary>
		/// <param name="typeInfo"></param>
		public override void Install(LoadableType typeInfo)
		{
			// Same default port as the TCP listener; one is TCP and the other UDP, so the two
			// sockets are separate.
			ServerPort = 2222;
			Enabled = true;
			base.Install(typeInfo);
		}

		/// <summary>
		/// Protocol identifier
		/// </summary>
		public override string ProtocolID
		{
			// Shared with the SMS and TCP listeners.
			get { return "Falcom"; }
		}

		/// <summary>
		/// Unlike the connection classes, this logger is created per listener instance.
		/// </summary>
		private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
	}
}
