using System;
using System.Net.Sockets;
using Privitix.Reflection;
using WelmeRel.Online.Net.Sms;
using Privitix.Message;

namespace WelmeRel.Falcom
{
	/// <summary>
	/// Falcom Sms Listener Class
	/// </summary>
	[Loadable(Installable = true, Description = "Falcom Protocol over SMS")]
	public class FalcomSmsListener: SmsListener
	{
		/// <summary>
		/// Create Sms Connection
		/// </summary>
		/// <param name="msisdn"></param>
		/// <returns></returns>
		public override SmsConnection CreateSmsConnection(MSISDN msisdn)
		{
			// One connection is created per sending phone number.
			return new FalcomSmsConnection(msisdn);
		}

		/// <summary>
		/// On Start
		/// </summary>
		protected override void OnStart()
		{
			// Install Protocol
			FalcomProtocol prot = new FalcomProtocol(null);
			// The protocol is installed before the base listener starts, so it is registered when
			// the first message arrives; the instance has no connection.
			prot.InstallProtocol();

			base.OnStart();
		}

		/// <summary>
		/// Install Type
		/// </summary>
		/// <param name="typeInfo"></param>
		public override void Install(LoadableType typeInfo)
		{
			// A newly installed listener is enabled by default.
			Enabled = true;
			base.Install(typeInfo);
		}

		/// <summary>
		/// Protocol Identifier
		/// </summary>
		public override string ProtocolID
		{
			// Same identifier as the TCP and UDP listeners, so all three transports share one
			// protocol.
			get { return "Falcom"; }
		}
	}
}
