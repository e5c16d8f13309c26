using Privitix.Directory;
using Privitix.Message;

namespace WelmeRel.Online.Command.Outgoing
{
	/// <summary>
	/// Base of the server's own background commands (maintenance, cleanups, upgrades...). They are
	/// routed to a system device (e.g. _BACKGROUND of _CMDUSER) over the direct transport and queued
	/// like any outgoing command, but Commit does the work in the server itself instead of sending
	/// anything to a device.
	/// </summary>
	public abstract class OutgoingSystemCmd : OutgoingCmd
	{
		protected OutgoingSystemCmd()
			: base()
		{
		}

		/// <summary>
		/// Throws QueueFatalError (the item fails for good) unless the session user is the system
		/// user.
		/// </summary>
		protected void AssertSystemUser()
		{
			if (Session.CurrentSession.User.Username != User.SYSTEM_USERNAME)
			{
				throw new QueueFatalError(string.Format("User not authorized to run this command - {0}", this));
			}
		}
	}
}
