/*
 * Holds a notification template's IDs and text and renders the text with a caller-supplied
 * variable resolver. It does this through one LocalizedTemplateParser that is created lazily and
 * reused across calls.
 */
using System.Collections.ObjectModel;
using System.Xml.XPath;
using Privitix.Localization;
using Privitix.Message;
using Privitix.Text;

namespace WelmeRel.Online.Message
{
	public class MessageTemplate
	{
		private LocalizedTemplateParser m_parser;
		private int m_iID;
		private int m_iNotifierID;
		private string m_strTemplateText;
		public MessageTemplate(int iID, int iNotifierID, string strTemplateText)
		{
			m_iID = iID;
			m_iNotifierID = iNotifierID;
			m_strTemplateText = strTemplateText;
		}
		public int ID
		{
			get
			{
				return m_iID;
			}
		}
		public int NotifierID
		{
			get
			{
				return m_iNotifierID;
			}
		}
		public string TemplateText
		{
			get
			{
				return m_strTemplateText;
			}
		}
		public virtual string Parse(TemplateParser.ResolveVariableHandle fncResolveVariable)
		{
			if (m_parser == null)
			{
				m_parser = new LocalizedTemplateParser();
			}
			// The resolver is attached only for this parse and detached afterwards, so handlers
			// from earlier calls do not pile up on the shared parser.
			m_parser.ResolveVariable += fncResolveVariable;
			string strParsedText = m_parser.Parse(TemplateText);
			m_parser.ResolveVariable -= fncResolveVariable;
			return  strParsedText;
		}
		public virtual string Parse(TemplateParser.ResolveVariableHandle fncResolveVariable, Locale locale)
		{
			if (m_parser == null)
			{
				m_parser = new LocalizedTemplateParser();
			}
			m_parser.ResolveVariable += fncResolveVariable;
			string strParsedText = m_parser.Parse(TemplateText, locale);
			m_parser.ResolveVariable -= fncResolveVariable;
			return  strParsedText;
		}

		/// <summary>
		/// Reflects the most recent Parse call; m_parser exists only after the first Parse, so read
		/// these variables afterwards.
		/// </summary>
		public ReadOnlyCollection<TemplateVariable> ResolvedVariables
		{
			get
			{
				return m_parser.ResolvedVariables;
			}
		}
		public ReadOnlyCollection<string> UnresolvedVariables
		{
			get
			{
				return m_parser.UnresolvedVariables;
			}
		}
	}
}
