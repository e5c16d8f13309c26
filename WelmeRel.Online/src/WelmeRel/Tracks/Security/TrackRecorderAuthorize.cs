/*
 * Applies the owner-based access rule to track recorders. The recorder's owner must be in the
 * session's application; after that, the "RecorderAll" privilege for the requested mode allows any
 * recorder, and the "RecorderOwner" privilege allows only the session user's own. Write and read
 * privileges are checked separately, so read rights never grant writing.
 */
using Privitix.Directory;
using Privitix.Directory.Security;

namespace WelmeRel.Tracks.Security
{
	public class TrackRecorderAuthorize: AuthorizeOperation
	{
	    private int m_iRecorderOwnerID;
	    private bool m_bRequireWrite = false;

        public TrackRecorderAuthorize(int iRecorderOwnerID, bool bRequireWrite)
		{
            m_iRecorderOwnerID = iRecorderOwnerID;
            m_bRequireWrite = bRequireWrite;
		}

		public override bool Authorize(Session session)
		{
			bool bAuthorized = false;

            Application application = session.Application;

			if (application != null)
			{
                // Membership is checked before any privilege, so a recorder owned outside the
                // application is refused even with an "All" privilege.
                if (application.IsInApplication(m_iRecorderOwnerID))
                {
                    if (m_bRequireWrite)
                    {
                        //writing requires that allow all or owner
                        if (session.CheckApplicationPrivilege("_EditTrackRecorderAll"))
                        {
                            bAuthorized = true;
                        }
                        else if (session.CheckApplicationPrivilege("_EditTrackRecorderOwner"))
                        {
                            bAuthorized = (m_iRecorderOwnerID == session.UserID);
                        }
                    }
                    else
                    {
                        //reading requires that allow all or owner
                        if (session.CheckApplicationPrivilege("_ReadTrackRecorderAll"))
                        {
                            bAuthorized = true;
                        }
                        else if (session.CheckApplicationPrivilege("_ReadTrackRecorderOwner"))
                        {
                            // With only the owner privilege, recorder owner 30 and session user 30
                            // give true, and any other user gives false.
                            bAuthorized = (m_iRecorderOwnerID == session.UserID);
                        }
                    }
                }
			}

			return bAuthorized;
		}
	}
}
