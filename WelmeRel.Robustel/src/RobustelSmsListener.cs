/*
 * Hooks the Robustel protocol into SMS listening: each phone number gets its own
 * RobustelSmsConnection, and starting the listener installs the protocol first.
 */
using System.Net.Sockets;
using NLog;
using Privitix.Reflection;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Sms;


namespace WelmeRel.Robustel
{
    [Loadable(Installable = true, Description = "Robustel Protocol over SMS")]
    public class RobustelSmsListener : SmsListener
    {
        public override SmsConnection CreateSmsConnection(Privitix.Message.MSISDN msisdn)
        {
            return new RobustelSmsConnection(msisdn);
        }

        protected override void OnStart()
        {
            // A protocol built with no connection is used only to run InstallProtocol before the
            // base start logic.
            RobustelProtocol p = new RobustelProtocol(null);
            p.InstallProtocol();
            base.OnStart();
        }

        public override void Install(LoadableType typeInfo)
        {
            // Installation enables the listener before the base install runs.
            base.Enabled = true;
            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get { return "Robustel"; }
        }
    }
}
