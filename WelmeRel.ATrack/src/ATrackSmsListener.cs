/*
 * Loadable SMS listener for the ATrack protocol. On start it installs an unbound ATrackProtocol
 * before the base start runs, it enables itself when installed, and each CreateSmsConnection call
 * returns a new ATrackSmsConnection for the given number.
 */
using System.ComponentModel;

using Privitix.Message;
using Privitix.Reflection;


using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.ATrack
{
	[LoadableAttribute(Installable = true, Description = "ATrack Protocol over SMS")]
	public class ATrackSmsListener : SmsListener
	{
		public override SmsConnection CreateSmsConnection(MSISDN msisdn)
		{
			return new ATrackSmsConnection(msisdn);
		}

		protected override void OnStart()
		{
			// Add the ATrack protocol before any connection is established
			new ATrackProtocol(null).InstallProtocol();

			base.OnStart();
		}

		public override void Install(LoadableType typeInfo)
		{
			this.Enabled = true;
			base.Install(typeInfo);
		}

		public override string ProtocolID
		{
			get
			{
				return "ATrack";
			}
		}

	}
}
