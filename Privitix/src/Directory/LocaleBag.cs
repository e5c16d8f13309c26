/*
 * Immutable serializable value holding a language, culture and time zone, all set once in the
 * constructor and afterwards only read. The time zone is written under the name _tzData rather
 * than its property name.
 */
using Privitix.Serialization;

namespace Privitix.Directory
{
	using System.Xml.Serialization;
    using Privitix.Localization;

    [Serialize]
	public struct LocaleBag
	{
		string m_language;
		string m_culture;
	    TimeZone m_timeZone;

		public LocaleBag(string language, string culture, TimeZone timeZone)
		{
			m_language = language;
			m_culture = culture;
		    m_timeZone = timeZone;
		}

		[Serialize("Language")]
		public string Language
		{
			get { return m_language; }
		}
		[Serialize("Culture")]
		public string Culture
		{
			get { return m_culture; }
		}
        [Serialize("_tzData")]
	    public TimeZone TimeZone
	    {
	        get { return m_timeZone; }
	    }
    }
}
