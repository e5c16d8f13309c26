/*
 * Grants access to views purely by application privilege: '_EditViews' for write access and
 * '_ReadViews' otherwise; write does not fall back to read.
 */
using Privitix.Directory.Security;
using Privitix.Directory;

namespace WelmeRel.Online.Directory.Security
{
	public class ViewAuthorize : AuthorizeOperation
	{
		private bool m_bWriteAccess = false;

		public ViewAuthorize(bool bWriteAccess)
		{
			m_bWriteAccess = bWriteAccess;
		}

		public override bool Authorize(Session session)
		{
			bool result = false;

			// Neither admin or user need to be in user level

			if (m_bWriteAccess)
			{
				if (session.CheckApplicationPrivilege("_EditViews"))
				{
					result = true;
				}
			}
			else
			{
				if (session.CheckApplicationPrivilege("_ReadViews"))
				{
					result = true;
				}
			}

			return result;
		}
	}
}
