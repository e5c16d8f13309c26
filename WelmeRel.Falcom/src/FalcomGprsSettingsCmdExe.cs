/*
 * Falcom variant of the GPRS settings command, under the "Falcom" namespace. It always refuses
 * direct execution and asks for no acknowledgement.
 */
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using Privitix.Reflection;

namespace WelmeRel.Falcom
{
    [Loadable(Installable = true, Description = "Falcom implementation of _GprsSettings" +
                                                ". Sends GPRS settings to Falcom devices.")]
    public class FalcomGprsSettingsCmdExe : GprsSettingsCmdExe
    {
        protected override void Execute()
        {
            // Every call throws, so this command cannot send settings itself.
            throw new GateCmdException("Use Template Commands.");
        }

        public override bool RequiresAck
        {
            get
            {
                return false;
            }
        }

        public override string Namespace
        {
            get { return "Falcom"; }
        }
    }
}
