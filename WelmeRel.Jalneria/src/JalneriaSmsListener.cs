/*
 * Listener that creates a Jalneria SMS connection for each number it is given, installs the
 * Jalneria SMS protocol before starting, and enables itself when installed.
 */
using WelmeRel.Online.Net.Sms;
using Privitix.Reflection;

namespace WelmeRel.Jalneria
{
	[Loadable(Installable = true, Description = "Jalneria Protocol over SMS")]
	public class JalneriaSmsListener : SmsListener
	{
		public override SmsConnection CreateSmsConnection(Privitix.Message.MSISDN msisdn)
		{
			return new JalneriaSmsConnection(msisdn);
		}
		protected override void OnStart()
		{
			{
				// A protocol with no connection is made only so that InstallProtocol can be
				// called.
				JalneriaProtocol p = new JalneriaSmsProtocol(null);
				p.InstallProtocol();
			}
			base.OnStart();
		}

		public override void Install(Privitix.Reflection.LoadableType typeInfo)
		{
			Enabled = true;
			base.Install(typeInfo);
		}
		
		public override string ProtocolID
		{
			get { return "Jalneria"; }
		}
	}
}
