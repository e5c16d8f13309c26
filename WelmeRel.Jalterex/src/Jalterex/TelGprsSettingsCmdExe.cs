using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;

using Privitix.Reflection;

namespace WelmeRel.Jalterex
{
	[Loadable(Installable=true, Description="Jalterex implementation of _GprsSettings. Sends GPRS settings to Jalterex devices.")]
	public class TelGprsSettingsCmdExe : WelmeRel.Online.Command.Outgoing.GprsSettingsCmdExe
	{
		/// <summary>
		/// Direct execution always throws; the settings are sent through template commands.
		/// </summary>
		protected override void Execute()
		{
			throw new GateCmdException("Use Template Commands.");
		}

		// Jalterex should not be able to report success for a _GprsSettings against SMS
		public override bool RequiresAck
		{
			get{ return false; }
		}

		public override string Namespace
		{
			get
			{
				return "Jalterex";
			}
		}
	}
}
