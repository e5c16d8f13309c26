/*
 * Grants terminal access only when the session has a nonzero application ID and that application
 * holds the _Terminal privilege.
 */
using Privitix.Directory.Security;
using Privitix.Reflection;

using NLog;


namespace WelmeRel.Terminal.Security
{
	public class TerminalAuthorize : AuthorizeOperation
	{
		public TerminalAuthorize()
			: base()
		{ }

		public override bool Authorize(Privitix.Directory.Session session)
		{
            bool ok = false;
            if (0 != session.ApplicationID)
            {
                ok = session.CheckApplicationPrivilege("_Terminal");
            }
            return ok;
		}
	}
}
