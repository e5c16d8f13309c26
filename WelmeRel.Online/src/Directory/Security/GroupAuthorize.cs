/*
 * Grants reading a group to sessions holding '_ReadGroupAll', or holding '_ReadGroupMember' when
 * the session's user is a member of the named group in the session's application.
 */
using Privitix.Directory.Security;
using Privitix.Directory;

namespace WelmeRel.Online.Directory.Security
{
	public class GroupAuthorize : AuthorizeOperation
	{
		private string m_strGroupName;

		public GroupAuthorize(string strGroupName)
			:this(strGroupName, false)
		{
		}

		public GroupAuthorize(string strGroupName, bool bSelfOnly)
		{
            m_strGroupName = strGroupName;
		}

		public override bool Authorize(Session session)
		{
			bool result = false;

			if (session.CheckApplicationPrivilege("_ReadGroupAll"))
			{
				result = true;
			}
			else if (session.Application != null && session.CheckApplicationPrivilege("_ReadGroupMember"))
			{
				// Loads the group by name and the session's application ID on every call.
				Group group = new Group();
				group.LoadByNameAndApplication(m_strGroupName, session.Application.ID);
				result = group.IsInGroup(session.UserID);
			}

			return result;
		}
	}
}
