/*
 * Allows resetting a device's command queue only to sessions in an application that hold
 * '_ResetCommandQueue' and have user-level access to the device's owner.
 */
using Privitix.Directory.Security;
using Privitix.Directory;

namespace WelmeRel.Online.Directory.Security
{
	public class ResetCommandQueueAuthorize : AuthorizeOperation
	{
		int m_DeviceID;

		public ResetCommandQueueAuthorize(int iDeviceID)
		{
			m_DeviceID = iDeviceID;
		}


		public override bool Authorize(Session session)
		{
			bool result = false;

			// User level is required
			if (session.Application != null)
			{
				result = session.CheckApplicationPrivilege("_ResetCommandQueue");

				if (result)
				{
					// The device is loaded only after the privilege check passes.
					Device device = new Device();
					device.LoadByID(m_DeviceID);
					result = result && session.CheckUserLevelAccess(device.DeviceOwnerID);
				}

			}

			return result;
		}

	}
}
