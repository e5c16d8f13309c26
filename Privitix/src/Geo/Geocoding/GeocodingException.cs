using System;

namespace Privitix.Geo.Geocoding {
   
	/// <summary>
	/// Represents a geocoding exception
	/// </summary>
	public class GeocodingException : Exception {
		string m_strLangKey;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="strMessage">The message explaining the exception</param>
		public GeocodingException(string strMessage) : base(strMessage) {
			// The default key is "EX_" plus the upper-cased type name. For a subclass, such as
			// GeocoderProviderTypeException, that gives "EX_GEOCODERPROVIDERTYPEEXCEPTION".
			m_strLangKey = "EX_" + this.GetType().Name.ToUpper();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="strMessage">The message explaining the exception</param>
		/// <param name="exInner">The inner exception</param>
		public GeocodingException(string strMessage, Exception exInner) : base(strMessage, exInner) {
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="strMessage">The message explaining the exception</param>
		/// <param name="strLanguageKey">The language key to use for this exception</param>
		public GeocodingException(string strMessage, string strLanguageKey) : base(strMessage) {
			m_strLangKey = strLanguageKey;
		}

		/// <summary>
		/// Language key
		/// </summary>
		public string LanguageKey {
			get { return m_strLangKey; }
		}
	}

	/// <summary>
	/// These subclasses only distinguish the kind of failure; each one gets its own default
	/// language key through the base constructor.
	/// </summary>
	public class GeocoderProviderPriorityException : GeocodingException {
		public GeocoderProviderPriorityException(string strMessage) : base(strMessage) { }
		public GeocoderProviderPriorityException(string strMessage, string strLangKey) : base(strMessage, strLangKey) { }
		public GeocoderProviderPriorityException(string strMessage, Exception innerException) : base(strMessage, innerException) { }
	}

	public class GeocoderProviderTypeException : GeocodingException {
		public GeocoderProviderTypeException(string strMessage) : base(strMessage) { }
		public GeocoderProviderTypeException(string strMessage, string strLangKey) : base(strMessage, strLangKey) { }
		public GeocoderProviderTypeException(string strMessage, Exception innerException) : base(strMessage, innerException) { }
	}

    public class GeocoderJsonSerializationException : GeocodingException
    {
        public GeocoderJsonSerializationException(string strMessage) : base(strMessage) { }
        public GeocoderJsonSerializationException(string strMessage, string strLangKey) : base(strMessage, strLangKey) { }
        public GeocoderJsonSerializationException(string strMessage, Exception innerException) : base(strMessage, innerException) { }
    }
}
