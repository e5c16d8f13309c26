/*
 * Installable SMS listener for the plain protocol: each start registers the protocol through an
 * instance with no connection, each requested number gets a PlainSmsConnection, and installing
 * enables the listener before the base install runs.
 */
using Privitix.Directory;
using Privitix.Message;
using Privitix.Reflection;

using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Net.Sms
{
	[Loadable( Installable = true, Description = "Plain text sms listener" )]
	public class PlainSmsListener : SmsListener
	{
		protected override void OnStart()
		{
            PlainSmsProtocol prot = new PlainSmsProtocol(null);
            prot.InstallProtocol();
            base.OnStart();
		}
		public override SmsConnection CreateSmsConnection( MSISDN msisdn )
		{
			return new PlainSmsConnection(msisdn);
		}

		public override string ProtocolID
		{
			get
			{
				return "Plain";
			}
		}

		public override void Install(LoadableType typeInfo)
		{
			Enabled = true;

			base.Install(typeInfo);
		}

	}
}
