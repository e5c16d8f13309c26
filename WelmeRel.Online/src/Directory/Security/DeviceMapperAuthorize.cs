/*
 * Grants device mapper access purely by application privilege: '_EditDeviceMapper' for writing and
 * '_ReadDeviceMapper' for reading, with no owner or user-level check.
 */
using Privitix.Directory.Security;
using Privitix.Directory;

namespace WelmeRel.Online.Directory.Security
{
	public class DeviceMapperAuthorize : AuthorizeOperation
	{
		private bool m_bRequireWrite = false;

		public DeviceMapperAuthorize(bool bRequireWrite)
		{
			m_bRequireWrite = bRequireWrite;
		}

		public override bool Authorize(Session session)
		{
			bool result = false;

			// Neither admin or user need to be in user level

			if (m_bRequireWrite)
			{
				// Write access does not fall back to the read privilege.
				if (session.CheckApplicationPrivilege("_EditDeviceMapper"))
				{
					result = true;
				}
			}
			else
			{
				if (session.CheckApplicationPrivilege("_ReadDeviceMapper"))
				{
					result = true;
				}
			}

			return result;
		}
	}
}
