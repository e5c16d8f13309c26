/*
 * Lists live sessions as SessionInfo objects and closes selected ones, after the caller's session
 * passes the _EditSessions privilege check. Both operations run sessions from
 * AuthenticationManager through one filter chain. It keeps sessions of the caller's application,
 * then those allowed by user-level data access, then those not expired. The chain is lazy, so each
 * session is checked only when the result is enumerated.
 */
namespace WelmeRel.Admin.Service
{
	using Privitix;
    using Privitix.Localization;
    using Privitix.Web.Services;
    using Privitix.Serialization;
    using Privitix.Directory;
    using System.Collections.Generic;

    using WelmeRel.Admin.Service.ViewBags;

    public abstract class SessionFacade : ServiceFacadeBase
    {
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();        

        //////////////////////////////////////////////////////////////////////////////////////////////////////////
        ////                                                                                             /////////
        ////  Sessions Operations                                                                        /////////
        ////                                                                                             /////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////
        public SerializationWrapper GetSessions(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges(new string[] { "_EditSessions" });

            List<SessionInfo> listSessionsInfo = new List<SessionInfo>();

            // Only sessions that survive m_FilterSessions are reported, so sessions of other
            // applications and expired ones never appear in the result.
            foreach (Session item in m_FilterSessions(AuthenticationManager.GetSessions(), session))
            {
                listSessionsInfo.Add(new SessionInfo(item));
            }

            SerializationWrapper res = new SerializationWrapper(listSessionsInfo, "result");

            return res;
        }

        // Closes the specified sessions
        public void CloseSessions(int iApplicationID, int[] IDsToClose)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges(new string[] { "_EditSessions" });

            List<Session> allSessions = AuthenticationManager.GetSessions();
            List<Session> sessionsToClose = new List<Session>();

            

            // Each requested ID is matched against all current sessions. IDs with no live session
            // are skipped, and a duplicated ID adds the same session twice.
            foreach (int ID in IDsToClose)
            {
                foreach (Session sess in allSessions)
                {
                    if (ID == sess.ID)
                    {
                        sessionsToClose.Add(sess);
                    }
                    
                }
            }

            // Filtering after matching limits closing to sessions the caller could also list, so
            // an ID from another application or an expired session is left untouched.
            sessionsToClose = new List<Session>(m_FilterSessions(sessionsToClose, session));

            List<long> res = sessionsToClose.ConvertAll(sess => (long)sess.ID);
            
            AuthenticationManager.CloseSessions(res);
        }


        /// <summary>
        /// Application filtering runs first. Its output feeds the user-level access filter keyed on
        /// UserID, and expiration is checked last on what remains.
        /// </summary>
        private IEnumerable<Session> m_FilterSessions(IEnumerable<Session> listSessions, Session sessionCurrentUser)
        {
            Session sessInst = sessionCurrentUser;
            return m_FilterSessionsByExpiration(sessInst.FilterUserLevelDataAccess<Session>(
                                          sessionCurrentUser.FilterByApplication<Session>(listSessions, sess1 => sess1.ApplicationID),
                                                                                          sess2 => sess2.UserID));            
        }

        private IEnumerable<Session> m_FilterSessionsByExpiration(IEnumerable<Session> listSessions)
        {
            foreach (Session item in listSessions)
            {
                if (m_IsNotExpired(item)) yield return item;
            }
        }

        /// <summary>
        /// Turns the exception-based CheckExpire into a boolean: a SessionExpiredException means
        /// expired, and any other exception propagates to the caller.
        /// </summary>
        private bool m_IsNotExpired(Session session)
        {
            try
            {
                session.CheckExpire(false);
                return true;
            }
            catch (SessionExpiredException)
            {
                return false;
            }
        }
    }
}
