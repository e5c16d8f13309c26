/*
 * Installable UDP listener that installs the protocol on start and creates a HoluxUdpConnection
 * per client wrapper. On install it presets port 50005 and enables the listener.
 */
using WelmeRel.Online.Net.Udp;
using WelmeRel.Online;
using NLog;
using Privitix.Reflection;
using Privitix.Directory;

namespace WelmeRel.Holux
{
	[LoadableAttribute(Description = "Holux Protocol over UDP", Installable = true)]
	public class HoluxUdpListener : UdpNmeaListener
	{	
		protected override void OnStart()
		{
			// A protocol with a null connection is built only to run InstallProtocol ahead of
			// base.OnStart.
			HoluxProtocol protocol = new HoluxProtocol(null); 
			protocol.InstallProtocol();	
			
			base.OnStart();
		}	
		
		protected override UdpConnection CreateUdpConnection( UdpClientWrapper wrapper)
		{
			return new HoluxUdpConnection(wrapper);
		}
		
		public override void Install(Privitix.Reflection.LoadableType typeInfo)
		{		
			this.ServerPort = 50005;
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
