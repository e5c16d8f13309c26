using System;

namespace WelmeRel.Online.Event
{
	/// <summary>
	/// Exception raised by event processing.
	/// </summary>
	public class EventException : System.Exception
	{
		private string m_strLangKey;

		/// <summary>
		/// Constructor
		/// </summary>
		public EventException(string strMessage) : base (strMessage)
		{
			// The default language key comes from the runtime type. For example, a subclass named
			// FooException gets "EX_FOOEXCEPTION".
			m_strLangKey = "EX_" + this.GetType().Name.ToUpper();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public EventException(string strMessage, System.Exception exInner) : base(strMessage, exInner)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public EventException(string strMessage, string strLanguageKey) : base (strMessage)
		{
			// The constructor that takes an inner exception leaves LanguageKey null.
			m_strLangKey = strLanguageKey;
		}

		/// <summary>
		/// Key for languages
		/// </summary>
		public string LanguageKey{get{return m_strLangKey;}}

	}
}
