/*
 * Listens for Megastek messages that arrive by SMS and gives each sender's number its own
 * MegastekSmsConnection. OnStart installs the Megastek protocol before the base listener starts,
 * and Install marks the listener enabled before base installation runs.
 */
using WelmeRel.Online.Net.Sms;
using Privitix.Reflection;
using WelmeRel.Online.Net;
using Privitix.Message;

namespace WelmeRel.Megastek
{
    [LoadableAttribute(Installable = true, Description = "Megastek Protocol over SMS")]
    public class MegastekSmsListener : SmsListener 
    {
        public override SmsConnection CreateSmsConnection(Privitix.Message.MSISDN msisdn)
		{
            return new MegastekSmsConnection(msisdn);
		}
        protected override void OnStart()
        {
            // This protocol has no connection; it is created only to call InstallProtocol.
            MegastekProtocol pro = new MegastekProtocol(null);
            pro.InstallProtocol();

            base.OnStart();
        }

        public override void Install(LoadableType typeInfo)
        {
            this.Enabled = true;
            base.Install(typeInfo);
        }
        public override string ProtocolID 
		{
            get { return "Megastek"; } 
		}
	}
}
