namespace WelmeRel.Online.Directory
{
	/// <summary>
	/// A class to hold device usages.
	/// </summary>
	public class DeviceUsageBag
	{
		/// <summary>
		/// Immutable after construction; the values are only read back through the properties.
		/// </summary>
		private string m_strProtocol = null;
		private string m_strDeviceTypeName = null;
		private int m_iDeviceCount = 0;

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="strProtocol">The protocol.</param>
		/// <param name="strDeviceTypeName">The name of the device type.</param>
		/// <param name="iDeviceCount">The number of impacted devices.</param>
		public DeviceUsageBag(string strProtocol, string strDeviceTypeName, int iDeviceCount)
		{
			m_strProtocol = strProtocol;
			m_strDeviceTypeName = strDeviceTypeName;
			// The count is stored as given; zero or negative values are not rejected.
			m_iDeviceCount = iDeviceCount;
		}

		/// <summary>
		/// The protocol.
		/// </summary>
		public string Protocol
		{
			get
			{
				return m_strProtocol;
			}
		}

		/// <summary>
		/// Device type name.
		/// </summary>
		public string DeviceTypeName
		{
			get
			{
				return m_strDeviceTypeName;
			}
		}

		/// <summary>
		/// Number of devices.
		/// </summary>
		public int DeviceCount
		{
			get
			{
				return m_iDeviceCount;
			}
		}
	}
}
