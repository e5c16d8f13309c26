/*
 * Installable TCP listener that installs the protocol on start and wraps each accepted socket in a
 * HoluxTcpConnection.
 */
using Privitix.Reflection;
using WelmeRel.Online.Net.Tcp;
using System.Net.Sockets;
using WelmeRel.Online;

namespace WelmeRel.Holux
{
	[LoadableAttribute(Description = "Holux Protocol over TCP/IP", Installable = true)]
	public class HoluxTcpListener : TcpNmeaListener
	{
		protected override void OnStart()
		{
			// The connectionless protocol exists only so that InstallProtocol runs before
			// base.OnStart.
			HoluxProtocol protocol = new HoluxProtocol(null); 
			protocol.InstallProtocol();	
			
			base.OnStart();
		}

		protected override TcpConnection CreateTcpConnection(Socket socket)
		{
			return new HoluxTcpConnection(socket);	
		}
		
		public override void Install(Privitix.Reflection.LoadableType typeInfo)
		{
			// Default port 50005, the same one HoluxUdpListener presets, with Enabled set before
			// base.Install.
			ServerPort = 50005;
			Enabled = true;
			base.Install(typeInfo);			
		}

		
		public override string ProtocolID
		{
			get
			{
				return "Holux";
			}
		}		
	}
}
