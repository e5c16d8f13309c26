using Privitix.Reflection;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.Xexun
{
	[Loadable(Installable = true, Description = "Xexun Protocol over SMS")]
	public class XexunSmsListener : SmsListener
	{
		public override SmsConnection CreateSmsConnection(Privitix.Message.MSISDN msisdn)
		{
			return new XexunSmsConnection(msisdn);
		}

		protected override void OnStart()
		{
			// The protocol is installed before base.OnStart, so it is in place before the base
			// starts.
			XexunProtocol prot = new XexunProtocol(null);
			prot.InstallProtocol();
			base.OnStart();
		}

		public override void Install(LoadableType typeInfo)
		{
			// Set before base.Install runs.
			base.Enabled = true;

			base.Install(typeInfo);
		}

		public override string ProtocolID
		{
			get { return "Xexun"; }
		}
	}
}
