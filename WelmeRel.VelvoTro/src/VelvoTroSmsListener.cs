using WelmeRel.Online.Net.Sms;
using WelmeRel.Online.Net;
using Privitix.Reflection;

namespace WelmeRel.VelvoTro
{
	[Loadable(Installable=true, Description="VelvoTro Protocol over SMS")]
	public class VelvoTroSmsListener : SmsListener
	{
		public override SmsConnection CreateSmsConnection(Privitix.Message.MSISDN msisdn)
		{
			return new VelvoTroSmsConnection(msisdn);
		}

		protected override void OnStart()
		{
			// Temp solution to install protocol. Update installer before
			// use a more elegant solution to install protocols
			// VelvoTroSmsListener is not the only one that needs to install protocol...
			VelvoTroProtocol prot = new VelvoTroProtocol(null);
			// The protocol is installed on every start, before the base listener starts. It is
			// built without a connection only for this.
			prot.InstallProtocol();
			base.OnStart();
		}

		/// <summary>
		/// New installations start enabled.
		/// </summary>
		public override void Install(Privitix.Reflection.LoadableType typeInfo)
		{
			// Set default values...
			base.Enabled = true;

			base.Install(typeInfo);
		}

		public override string ProtocolID
		{
			get { return "VelvoTro"; }
		}
	}
}
