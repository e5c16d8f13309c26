/*
 * Grants read or write access to one track based on its owner id. The owner must belong to the
 * session's application; then an "All" privilege allows any such track, while the matching "Owner"
 * privilege allows only tracks the session user owns. Every other path leaves the result false.
 */
using Privitix.Directory;
using Privitix.Directory.Security;

namespace WelmeRel.Tracks.Security
{
	public class TrackAuthorize: AuthorizeOperation
	{
		private int m_iOwnerID = -1;
        private bool m_bRequireWrite = false;

        public TrackAuthorize(int iTrackOwnerID, bool bRequireWrite)
		{
			m_iOwnerID = iTrackOwnerID;
            m_bRequireWrite = bRequireWrite;          
		}

		public override bool Authorize(Session session)
		{
			bool bAuthorized = false;

            Application application = session.Application;

			if (application != null)
			{
                // An owner outside the application denies access before any privilege is looked
                // at, even for holders of an "All" privilege.
                if (application.IsInApplication(m_iOwnerID))
                {
                    if (m_bRequireWrite)
                    {
                        //writing requires that allow all or owner
                        if (session.CheckApplicationPrivilege("_EditTrackAll"))
                        {
                            bAuthorized = true;
                        }
                        else if (session.CheckApplicationPrivilege("_EditTrackOwner"))
                        {
                            // Reached only without "_EditTrackAll": owner 12 with session user 12
                            // passes, and owner 12 with user 5 fails.
                            bAuthorized = (m_iOwnerID == session.UserID);
                        }
                    }
                    else
                    {
                        //reading requires that allow all or owner
                        if (session.CheckApplicationPrivilege("_ReadTrackAll"))
                        {
                            bAuthorized = true;
                        }
                        else if (session.CheckApplicationPrivilege("_ReadTrackOwner"))
                        {
                            bAuthorized = (m_iOwnerID == session.UserID);
                        }
                    }
                }
			}

			return bAuthorized;
		}
	}
}
