/*
 * Builds a WelmeRelSmsConnection for each requested number and reports the "WelmeRel" protocol ID.
 * The instance used to register the protocol has no connection, and installing enables the
 * listener before the base install runs.
 */
using Privitix.Directory;

using Privitix.Message;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Sms
{
	/// <summary>
	/// WelmeRel protocol over SMS. The protocol is registered before the base start.
	/// </summary>
	[Loadable( Installable = true, Description = "WelmeRel Protocol over SMS" )]
	public class WelmeRelSmsListener : SmsListener
	{
		protected override void OnStart()
		{
            WelmeRelSmsProtocol prot = new WelmeRelSmsProtocol(null);
            prot.InstallProtocol();
            
            base.OnStart();
		}
		public override SmsConnection CreateSmsConnection( MSISDN msisdn )
		{
			return new WelmeRelSmsConnection(msisdn);
		}

		public override string ProtocolID
		{
			get
			{
				return "WelmeRel";
			}
		}

		public override void Install(LoadableType typeInfo)
		{
			Enabled = true;

			base.Install(typeInfo);
		}
	}
}
