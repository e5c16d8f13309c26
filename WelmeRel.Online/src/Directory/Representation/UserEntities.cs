/*
 * Serializable value holding a user's ID, locations, device email and phone number, all set
 * through the constructor; the setters are private.
 */
using System.Collections.Generic;

using Privitix.Directory;
using Privitix.Serialization;
using Privitix.Geo;

namespace WelmeRel.Online.Directory.Representation
{
	[Serialize()]
	public struct UserEntities
	{
		private int m_iUserID;
		private List<Location> m_Locations;
		private string m_strEmailDevice;
		private string m_strPhoneNumber;

		public UserEntities(int iUserID, List<Location> location, string strEmail, string strPhoneNumber)
		{
			m_iUserID = iUserID;
			// Stores the caller's list reference, so later changes to that list show through
			// Locations.
			m_Locations = location;
			m_strEmailDevice = strEmail;
			m_strPhoneNumber = strPhoneNumber;
		}

		[Serialize()]
		public List<Location> Locations
		{
			get { return m_Locations; }
			private set { m_Locations = value; }
		}

		[Serialize()]
		public string EmailDevice
		{
			get { return m_strEmailDevice; }
			private set { m_strEmailDevice = value; }
		}

		[Serialize()]
		public string PhoneDevice
		{
			get { return m_strPhoneNumber; }
			private set { m_strPhoneNumber = value; }
		}

		/// <summary>
		/// Serialized under the explicit name 'userId'.
		/// </summary>
		[Serialize("userId")]
		public int UserID
		{
			get { return m_iUserID; }
			private set { m_iUserID = value; }
		}
	}
}
