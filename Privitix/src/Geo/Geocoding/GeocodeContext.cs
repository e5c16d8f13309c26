namespace Privitix.Geo.Geocoding {
	/// <summary>
	/// Holds per-application settings handed to a geocoder and its providers. Values are stored as
	/// given, so the template or language key may be null.
	/// </summary>
	public class GeocodeContext {

		/// <summary>
		/// Stored once by the constructor; none of the fields has a setter.
		/// </summary>
		private int m_iAppID = 0;
		private string m_strAddressFormatTemplate = null;
		private string m_strLanguageKey = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public GeocodeContext(int iAppID, string strAddressFormatTemplate, string strLanguageKey) {
			m_iAppID = iAppID;
			m_strAddressFormatTemplate = strAddressFormatTemplate;
			m_strLanguageKey = strLanguageKey;
		}

		/// <summary>
		/// Get the value of the the Application ID.
		/// </summary>
		public int ApplicationID {
			get { return m_iAppID; }
		}

		/// <summary>
		/// Get the value the Address Format Template
		/// </summary>
		public string AddressFormatTemplate {
			get { return m_strAddressFormatTemplate; }
		}

		/// <summary>
		/// Get the value of the language key
		/// </summary>
		public string LanguageKey {
			get { return m_strLanguageKey; }
		}
	}

}
