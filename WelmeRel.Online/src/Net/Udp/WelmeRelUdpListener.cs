using Privitix.Reflection;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Online.Net.Udp
{
	/// <summary>
	/// UDP listener for the WelmeRel protocol. It is installed disabled on port 30175;
	/// GateApplication enables it on first start when the app setting UdpNmeaPort (or
	/// WelmeRelUdpPort) gives a port.
	/// </summary>
	[Loadable(Installable = true, Description = "WelmeRel Protocol over UDP")]
	public class WelmeRelUdpListener : UdpNmeaListener
	{
		protected override void OnStart()
		{
			// As for TCP, the protocol is registered before the port opens.
			WelmeRelTcpProtocol prot = new WelmeRelTcpProtocol(null);
			prot.InstallProtocol();
			WelmeRelProtocol.ClearCache();

			base.OnStart();
		}

		protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
		{
			return new WelmeRelUdpConnection(wrapper);
		}

		public override void Install(LoadableType typeInfo)
		{
			ServerPort = 30175;
			base.Install(typeInfo);
		}

		public override string ProtocolID
		{
			get
			{
				return "WelmeRel";
			}
		}
	}
}
