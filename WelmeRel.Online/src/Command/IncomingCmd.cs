using Privitix.Nmea;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;

namespace WelmeRel.Online.Command
{
	/// <summary>
	/// Abstract class for commands that executes on the server and are of type in "WelmeRel" namespace.
	/// For commands in the "WelmeRelRet" namespace, inherit IncomingRet and for one-way commands inherit OutgoingCmd.
	/// </summary>
	public abstract class IncomingCmd : GateCmd
	{
		/// <summary>
		/// Returns false - an incoming command is always incoming.
		/// </summary>
		public override bool Outgoing
		{
			// Marks the command as one the server runs, so it is never treated as something sent
			// out to a device.
			get { return false; }
		}

		/// <summary>
		/// Incoming commands need an authenticated connection unless a subclass overrides this.
		/// </summary>
		public override bool PermitAnonymousAccess
		{
			get { return false; }
		}
	}
}
