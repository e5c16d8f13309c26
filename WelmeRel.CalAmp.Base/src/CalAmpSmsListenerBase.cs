/*
 * Forces the listener enabled before base installation runs, whatever the earlier setting was.
 */
using WelmeRel.Online.Net.Sms;
using Privitix.Reflection;

namespace WelmeRel.CalAmp.Base
{
    public abstract class CalAmpSmsListenerBase : SmsListener
    {
        public override void Install(LoadableType typeInfo)
        {
            Enabled = true;
            base.Install(typeInfo); 
        }
    }
}
