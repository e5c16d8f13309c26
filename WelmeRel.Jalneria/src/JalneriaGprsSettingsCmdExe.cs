/*
 * Jalneria version of the GPRS settings command: running it always throws a GateCmdException that
 * points to template commands, it expects no acknowledgement, and it reports the Jalneria
 * namespace.
 */
using WelmeRel.Online.Command.Outgoing;
using Privitix.Reflection;

namespace WelmeRel.Jalneria
{
	[LoadableAttribute(Installable = true, Description = "Jalneria implementation of _GprsSettings. Sends GPRS settings to Jalneria devices.")]
	public class JalneriaGprsSettingsCmdExe : GprsSettingsCmdExe
	{
		protected override void Execute()
		{
			throw new WelmeRel.Online.GateCmdException("Use Template Commands.");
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
			get
			{
				return "Jalneria";
			}
		}
	}
}
