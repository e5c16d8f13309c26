namespace WelmeRel.Online.Services.Directory 
{
	using System.Collections.Generic;
	using Privitix.Functional;
	using Privitix.Functional.Linq;
	using Privitix.DAO;
	using Privitix.Serialization;
	using Privitix.Directory;
	using Privitix.Directory.Security;
	using WelmeRel.Online.Directory.ViewBags;




	/// <summary>
	/// Provides methods for remotely get information of sessions. Requires permission "_EditSessions" in current
	/// application to perform operations.
	/// </summary>
	public class SessionFacade : Privitix.Web.Services.ServiceFacadeBase
	{
		private readonly int _iSessionID;

		public SessionFacade(int iSessionID) { _iSessionID = iSessionID; }


		protected override int GetSessionID
		{
			get { return _iSessionID; }
		}




		/// <summary>
		/// Get all sessions that are created by applications the user has permission to access. 
		/// Does not include expired sessions.
		/// 
		/// Requires permission "_EditSessions" to perform the operation.
		/// </summary>
		public List<SessionInfo> GetSessions(int iApplicationID)
		{
			// The session is resolved for the requested application, so the privilege check below
			// applies to that application only.
			Session refSession = this.GetSession(iApplicationID);
			refSession.AssertApplicationPrivileges("_EditSessions");
			
			List<SessionInfo> lstSessions = new List<SessionInfo>();
			// Sessions are filtered before being copied, so callers never see sessions outside
			// their applications, outside their user-level data access, or already expired.
			foreach (Session sess in m_FilterSessions(AuthenticationManager.GetSessions(), refSession))
			{
				// Skips a session whose ID is already in the result, so each ID appears once. The
				// linear scan makes this quadratic in the number of sessions.
				if (lstSessions.All(s => s.ID != sess.ID))
				{
					lstSessions.Add(new SessionInfo(sess));
				}
			}
			return lstSessions;
		}




		/// <summary>
		/// Closes sessions with ID contained in collection.
		/// 
		/// Requires permission "_EditSessions" to perform the operation.
		/// </summary>
		public void CloseSessions(int iApplicationID, int[] IDsToClose)
		{
			// The privilege is checked before any session is looked up, so an unauthorised caller
			// learns nothing about which IDs exist.
			Session refSession = this.GetSession(iApplicationID);
			refSession.AssertApplicationPrivileges("_EditSessions");

			List<Session> lstInputSessions = AuthenticationManager.GetSessions();

			List<Session> lstToClose = new List<Session>();
			// Find all sessions we need to close
			foreach (int iIDToClose in IDsToClose)
			{
				foreach (Session sess in lstInputSessions)
				{
					if (iIDToClose == sess.ID) { lstToClose.Add(sess); }
				}
			}
			// Filtering comes after matching, so IDs the caller may not see, or whose sessions
			// have expired, are never closed. Materialising the lazy filter lets the ID list and
			// the push loop below work on the same sessions.
			lstToClose = new List<Session>(m_FilterSessions(lstToClose, refSession));

			List<long> lstIDSessionsToClose = lstToClose.ConvertAll<long>(sess => sess.ID);

			// Publish changes
			AuthenticationManager.CloseSessions(lstIDSessionsToClose);

			// Publish a mirror action telling other WelmeRels about the closed sessions
			new SessionCloseMirrorer().TriggerCloseSessions(lstIDSessionsToClose);

			// One closed-session push goes to each session's owner. It uses the session ID and
			// user ID captured before closing.
			foreach (Session closedSess in lstToClose)
			{
				WelmeRel.Online.Net.Http.Push.MessagePublisherRepository
							.GetPublisher<WelmeRel.Online.Directory.Net.SessionClosedPushPublisher>()
							.PushCloseSession(closedSess.ID, closedSess.UserID);
			}
		}




		#region private

		/// <summary>
		/// Filter sessions by current frames the current user has permission to access.
		/// 
		/// This means that expired sessions are also taken out.
		/// </summary>
		private IEnumerable<Session> m_FilterSessions(IEnumerable<Session> listSessions, Session sessionCurrentUser)
		{
			return m_FilterSessionsByExpiration(
					sessionCurrentUser
							.FilterUserLevelDataAccess(
								sessionCurrentUser
										.FilterByApplication(listSessions, sess => sess.ApplicationID), 
								sess => sess.UserID));
		}




		/// <summary>
		/// Takes out expired sessions.
		/// </summary>
		private IEnumerable<Session> m_FilterSessionsByExpiration(IEnumerable<Session> listSessions)
		{
			// Deferred iterator: expiration is checked when each item is reached, not when this
			// method is called.
			foreach (Session sess in listSessions)
			{
				if (m_IsNotExpired(sess)) { yield return sess; }
			}
		}




		/// <summary>
		/// Expiry is detected only through SessionExpiredException from CheckExpire. Any other
		/// exception propagates to the caller.
		/// </summary>
		private bool m_IsNotExpired(Session session)
		{
			try
			{
				session.CheckExpire(false);
				return true;
			}
			catch (SessionExpiredException)	{ return false; }
		}




		#endregion



		private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
	}
}
