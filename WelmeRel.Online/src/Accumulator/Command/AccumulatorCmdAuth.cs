using Privitix.Directory;
using Privitix.Directory.Security;

namespace WelmeRel.Online.Accumulator.Command
{
	public class AccumulatorCmdAuth
	{
		/// <summary>
		/// Makes sure the user has the privileges needed to suitably update the user.
		/// </summary>
		/// <param name="iUserID">The user to assert privileges towards.</param>
		public static void AssertMayEditUser(int iUserID)
		{
			PrivilegeManager pm = new PrivilegeManager();
			// Every role the user holds in the current application is checked, so the caller needs
			// _EditUsers for each of them.
			foreach (RoleTag role in pm.GetRoles(Privitix.Directory.Session.CurrentSession.ApplicationID, iUserID)) 
			{
				// Throws when the privilege is missing, which stops the caller before any change
				// is made; a user with no roles passes.
				Privitix.Directory.Session.CurrentSession.AssertApplicationPrivilege("_EditUsers", role.ID);
			}
		}
	}
}
