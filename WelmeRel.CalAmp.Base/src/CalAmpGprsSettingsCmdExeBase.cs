/*
 * Keeps GPRS settings from running as a direct command: Execute always throws and points to
 * template commands, and no acknowledgement is expected.
 */
using Privitix;

using WelmeRel.Online;
using WelmeRel.Online.Net;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.CalAmp.Base
{
    public abstract class CalAmpGprsSettingsCmdExeBase : GprsSettingsCmdExe
    {
        protected override void Execute()
        {
            throw new GateCmdException("Use Template Commands.");
        }

        public override bool RequiresAck
        {
            get { return false; }
        }
    }
}
