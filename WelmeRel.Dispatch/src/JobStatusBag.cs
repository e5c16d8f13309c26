/*
 * An immutable status record linking a job, one of its assignments, a user and a device, with
 * their names, a virtual job number and a confirmed flag. The constructor sets every value, and
 * getters are the only access; JobStatusReader returns these bags for a job.
 */
using Privitix.Geo;
using Privitix.Serialization;

namespace WelmeRel.Dispatch
{
	[Serialize]
	public struct JobStatusBag
	{
		int m_iID;
		int m_iJobID;
		int m_iJobAssignmentID;
		int m_iUserID;
		string m_strUserName;
		int m_iDeviceID;
		string m_strDeviceName;
		int m_iVirtualJobID;
		bool m_bConfirmed;

		/// <summary>
		/// A default struct made without this constructor has zero ids, null names and Confirmed
		/// false.
		/// </summary>
		public JobStatusBag(int iID, int iJobID, int iJobAssignmentID, int iUserID, string strUserName, 
			int iDeviceID, string strDeviceName, int iVirtualJobID, bool bConfirmed)
		{
			m_iID = iID;
			m_iJobID = iJobID;
			m_iJobAssignmentID = iJobAssignmentID;
			m_iUserID = iUserID;
			m_strUserName = strUserName;
			m_iDeviceID = iDeviceID;
			m_strDeviceName = strDeviceName;
			m_iVirtualJobID = iVirtualJobID;
			m_bConfirmed = bConfirmed;
		}

		[Serialize]
		public int ID
		{
			get { return m_iID; }
		}

		[Serialize]
		public int JobID
		{
			get { return m_iJobID; }
		}

		[Serialize]
		public int JobAssignmentID
		{
			get { return m_iJobAssignmentID; }
		}

		[Serialize]
		public int UserID
		{
			get { return m_iUserID; }
		}

		[Serialize]
		public string UserName
		{
			get { return m_strUserName; }
		}

		[Serialize]
		public int DeviceID
		{
			get { return m_iDeviceID; }
		}

		[Serialize]
		public string DeviceName
		{
			get { return m_strDeviceName; }
		}

		[Serialize]
		public int VirtualJobID
		{
			get { return m_iVirtualJobID; }
		}

		[Serialize]
		public bool Confirmed
		{
			get { return m_bConfirmed; }
		}
	}
}
