/*
 * Registers a ZalmeNex variant of the outgoing GPRS settings command. Its Execute never sends
 * anything; it always throws GateCmdException pointing to template commands. It reports that no
 * acknowledgement is required and that its namespace is ZalmeNex.
 */
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using Privitix.Message;
using Privitix.Nmea;

namespace WelmeRel.ZalmeNex {
    [Loadable(Installable = true, Description = "ZalmeNex implementation of _GprsSettings. Sends GPRS settings to ZalmeNex devices.")]
    public class ZalmeNexGprsSettingsCmdExe : WelmeRel.Online.Command.Outgoing.GprsSettingsCmdExe {
        protected override void Execute() {
            throw new GateCmdException("Use Template Commands.");
        }

        public override bool RequiresAck {
            get { return false; }
        }

        public override string Namespace {
            get {
                return "ZalmeNex";
            }
        }

    }
}
