/*
 * Decides from application privileges whether a session may read or write dispatch jobs belonging
 * to the given user ids. A write needs edit-all, or edit-own with the session's user among the
 * ids, or edit-state when the operation only changes state. A read combines read-all,
 * read-unassigned (an id of 0 present) and read-own.
 */
using System;
using Privitix.Directory.Security;
using Privitix.Directory;
using Privitix.Reflection;

namespace WelmeRel.Dispatch.Security
{
	public class DispatchAuthorize : AuthorizeOperation
	{
		private bool m_bRequiresWrite;
		private int[] m_arrUserIDs;
		private bool m_bEditState;

		public DispatchAuthorize(bool bRequiresWrite, int[] arrUserIDs)
			: this(bRequiresWrite, arrUserIDs, false)
		{
		}

		/// <summary>
		/// Verify if an authoriztion is granted or denied.
		/// </summary>
		/// <param name="bRequiresWrite"></param>
		/// <param name="arrUserIDs">UserIDs of the user the operation should be done to.</param>
		/// <param name="bEditState">Is user is editing state of assignment or not.</param>
		public DispatchAuthorize( bool bRequiresWrite, int[] arrUserIDs, bool bEditState )
		{
			m_bRequiresWrite = bRequiresWrite;
			m_arrUserIDs = arrUserIDs;
			m_bEditState = bEditState;
		}

		public override bool Authorize(Session session)
		{
			bool bAuth = false;

			// Write checks stop at the first privilege held, so a holder of edit-own who edits
			// another user's job is refused even with edit-state.
			if ( m_bRequiresWrite )
			{
				if ( session.CheckApplicationPrivilege("_DispatchEditAllJobs") )
				{
					bAuth = true;
				}
				else if ( session.CheckApplicationPrivilege("_DispatchEditOwnJobs") )
				{
					bAuth = Array.Exists<int>(m_arrUserIDs, delegate(int iUserID) { return iUserID == session.UserID; });
				}
				else if (session.CheckApplicationPrivilege("_DispatchEditState"))
				{
					bAuth = m_bEditState;
				}
			}
			else
			{
				if ( session.CheckApplicationPrivilege("_DispatchReadAllJobs") )
				{
					bAuth = true;
				}

				if ( session.CheckApplicationPrivilege("_DispatchReadUnassignedJobs") )
				{
					bAuth = bAuth || Array.Exists<int>(m_arrUserIDs, delegate(int iUserID) { return iUserID == 0; } );
				}

				if ( session.CheckApplicationPrivilege("_DispatchReadOwnJobs") )
				{
					// Keeps an earlier grant, and otherwise grants when the session's user is
					// among the ids.
					bAuth = !bAuth ? 
						Array.Exists<int>(m_arrUserIDs, delegate(int iUserID) { return iUserID == session.UserID; }) : true;
				}
			}

			return bAuth;
		}
	}
}
