/*
 * Installable SMS listener that creates a HoluxSmsConnection per phone number and installs the
 * protocol on start. On install it writes default site settings.
 */
using Privitix.Reflection;
using WelmeRel.Online;
using Privitix.Directory;
using Privitix.Message;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.Holux
{
	/// <summary>
	/// Holux protocol over SMS
	/// </summary>
	[LoadableAttribute(Description="Holux Protocol over SMS", Installable = true)]
	public class HoluxSmsListener : SmsListener
	{
		public override SmsConnection CreateSmsConnection(MSISDN msisdn)
		{
			return new HoluxSmsConnection(msisdn);
		}

		protected override void OnStart()
		{
			// A protocol with no connection is created only to call InstallProtocol before the
			// base listener starts.
			HoluxProtocol protocol = new HoluxProtocol(null); 
			protocol.InstallProtocol();	
			
			base.OnStart();
		}
		
		public override void Install(LoadableType typeInfo)
		{
			// Stores "tcp" as HoluxTransport and "binary" as HoluxDataFormat in the "Holux"
			// settings namespace. It saves them before enabling the listener and calling
			// base.Install.
			SiteSettings settings = new SiteSettings();
			settings.LoadByNamespace("Holux");
			settings.SetValue("HoluxTransport", "tcp");
			settings.SetValue("HoluxDataFormat", "binary");
			settings.Update();
			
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
