/*
 * Decides whether a session may read or edit gate events, optionally limited to a single
 * application.
 */
using Privitix.Directory.Security;
using Privitix.Directory;

namespace WelmeRel.Online.Event.Security
{
	public class GateEventAuthorize : AuthorizeOperation
	{
		/// <summary>
		/// An application id of -1 means no application restriction.
		/// </summary>
		public GateEventAuthorize(bool bRequireWrite) : this(-1, bRequireWrite)
		{ }
		
		private bool m_bRequireWrite = false;
		private int m_iApplicationID = -1;

		public GateEventAuthorize(int iApplicationID, bool bRequireWrite)
		{
			m_iApplicationID = iApplicationID;
			m_bRequireWrite = bRequireWrite;
		}

		public override bool Authorize(Session session)
		{
			bool bReturn = false;
			// Only a positive id restricts access: with id 5, a session of application 7, or one
			// with no Application, is denied without any privilege check.
			if (m_iApplicationID > 0)
			{
				if (session.Application != null && session.ApplicationID == m_iApplicationID)
				{
					bReturn = m_Authorize(session);
				}
			}
			else
			{
				bReturn = m_Authorize(session);
			}
			return bReturn;
		}

		private bool m_Authorize(Session session)
		{
			bool bReturn = false;
			// Write access needs only _EditGateEvent and read access only _ReadGateEvent, so a
			// session with the edit privilege alone is refused read access.
			if (m_bRequireWrite) 
			{
				if (session.CheckApplicationPrivilege("_EditGateEvent"))
				{
					bReturn = true;
				}
			}
			else
			{
				if (session.CheckApplicationPrivilege("_ReadGateEvent"))
				{
					bReturn = true;
				}
			}
			return bReturn;
		}
	}
}
