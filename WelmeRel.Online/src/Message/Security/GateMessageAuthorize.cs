/*
 * Decides whether a session may read or edit gate messages, optionally for one target user. When a
 * user id above zero is given, Authorize first requires that the session has an application,
 * passes the user-level check for that user, and that the user belongs to that application. It
 * then grants access on the "All" privilege for the requested mode, or on the "Owner" privilege
 * only when the target user is the session's own user.
 */
using Privitix.Directory.Security;
using Privitix.Directory;

namespace WelmeRel.Online.Message.Security
{
    public class GateMessageAuthorize : AuthorizeOperation
    {
        int m_iUserID;
        public GateMessageAuthorize(bool bRequireWrite) : this(-1, bRequireWrite)
        {
        }
        bool m_bRequireWrite = false;
        public GateMessageAuthorize(int iUserID, bool bRequireWrite)
        {
            m_iUserID = iUserID;
            m_bRequireWrite = bRequireWrite;
        }
        public override bool Authorize(Session session)
        {
            bool bAuthorized = false;
            // This parses as !(m_iUserID > 0), so an id of zero or less skips the application and
            // membership checks entirely.
            if(m_iUserID > 0 == false ||(session.Application != null && session.CheckUserLevelAccess(m_iUserID) && session.Application.IsInApplication(m_iUserID)))
            {
                if (m_bRequireWrite)
                {
                    if(session.CheckApplicationPrivilege("_EditGateMessageAll"))
                    {
                        bAuthorized = true;
                    }
                    else if(session.CheckApplicationPrivilege("_EditGateMessageOwner"))
                    {
                        // The one-argument constructor stores -1, so owner-only access then
                        // succeeds only if session.UserID is also -1.
                        bAuthorized = (m_iUserID == session.UserID);
                    }
                }
                else
                {
                    if (session.CheckApplicationPrivilege("_ReadGateMessageAll"))
                    {
                        bAuthorized = true;
                    }
                    else if (session.CheckApplicationPrivilege("_ReadGateMessageOwner"))
                    {
                        bAuthorized = (m_iUserID == session.UserID);
                    }
                }
            }
            return bAuthorized;
        }
    }
}
