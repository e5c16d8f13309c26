/*
 * Decides whether a session may read or write devices, optionally those of a given owner. When an
 * owner and an application are set, Authorize first checks that the owner belongs to the session's
 * application, then applies the privilege rules in m_Authorize, and may also require user-level
 * access to the owner.
 */
using Privitix.Directory.Security;
using Privitix.Directory;

namespace WelmeRel.Online.Directory.Security
{
	public class DeviceManagementAuthorize : AuthorizeOperation
	{
		private bool m_bRequireWrite = false;
		/// <summary>
		/// -1 when built from the bool-only constructor, which sends Authorize straight to the
		/// privilege check.
		/// </summary>
		private int m_iDeviceOwnerID;
		private bool m_bRequireReadData = false;

		public DeviceManagementAuthorize(bool bRequireWrite)
			: this(-1, bRequireWrite, false)
		{
		}

		public DeviceManagementAuthorize(int iDeviceOwnerID, bool bRequireWrite)
			: this(iDeviceOwnerID, bRequireWrite, false)
		{
		}

		public DeviceManagementAuthorize(int iDeviceOwnerID, bool bRequireWrite, bool bRequireReadData)
		{
			m_iDeviceOwnerID = iDeviceOwnerID;
			m_bRequireWrite = bRequireWrite;
			m_bRequireReadData = bRequireReadData;
		}

		public override bool Authorize(Session session)
		{
			bool result = false;

			if (m_iDeviceOwnerID > 0 && session.ApplicationID != 0)
			{
				if (session.Application.IsInApplication(m_iDeviceOwnerID))
				{
					result = m_Authorize(session);
				}

				// Can only keep or clear the result: an owner outside the application stays false
				// regardless.
				if (m_bRequireReadData)
				{
					result = result && session.CheckUserLevelAccess(m_iDeviceOwnerID);
				}
			}
			else
			{
				result = m_Authorize(session);
			}

			return result;
		}

		private bool m_Authorize(Session session)
		{
			bool result = false;

			if (m_bRequireWrite)
			{
				if (session.CheckApplicationPrivilege("_EditDeviceAll"))
				{
					result = true;
				}
				else if (session.CheckApplicationPrivilege("_EditDeviceOwner"))
				{
					// An owner-only privilege passes only when the owner ID equals the session's
					// user ID.
					result = m_iDeviceOwnerID == session.UserID;
				}
			}
			else
			{
				if (session.CheckApplicationPrivilege("_ReadDeviceAll"))
				{
					result = true;
				}
				else if (session.CheckApplicationPrivilege("_ReadDeviceOwner"))
				{
					result = m_iDeviceOwnerID == session.UserID;
				}
			}

			return result;
		}
	}
}
