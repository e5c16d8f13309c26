/*
 * Holds an event argument's id, event id, description, value and localization key, storing
 * whatever it is given and writing nothing anywhere. StringCompareExpression reads Value and
 * LocalizationKey from it to fill template variables.
 */
using System;

namespace WelmeRel.Online.Event
{
	[Obsolete("Removed. This is just a NOP implementation to not break third party code")]
	public class EventArgumentWriter
	{
		private int m_iArgumentID;
		private long m_lngEventID;
		private string m_strDescription;
		private object m_oValue;
		private string m_strLocalizationKey;
		
		/// <summary>
		/// Both ids default to 0, and the value and localization key default to null.
		/// </summary>
		public EventArgumentWriter(string strDescription) 
			: this(0, 0, strDescription, null, null)
		{
		}

		/// <summary>
		/// Both ids default to 0.
		/// </summary>
		public EventArgumentWriter(string strDescription, object oValue, string strLocalizationKey) 
			: this(0, 0, strDescription, oValue, strLocalizationKey)
		{
		}

		/// <summary>
		/// Every value is assigned as given, with no checks.
		/// </summary>
		public EventArgumentWriter(int iArgumentID, long lngEventID, string strDescription, object oValue, string strLocalizationKey)
		{
			m_iArgumentID = iArgumentID;
			m_lngEventID = lngEventID;
			m_strDescription = strDescription;
			m_oValue = oValue;
			m_strLocalizationKey = strLocalizationKey;
		}
		
		public int ID
		{
			get{return m_iArgumentID;}
			set{m_iArgumentID = value;}
		}
		
		public long EventID
		{
			get{return m_lngEventID;}
			set{m_lngEventID = value;}
		}
		
		public string Description
		{
			get{return m_strDescription;}
			set{m_strDescription = value;}
		}
		
		public object Value
		{
			get{return m_oValue;}
			set{m_oValue = value;}
		}
		
		public string LocalizationKey
		{
			get{return m_strLocalizationKey;}
			set{m_strLocalizationKey = value;}
		}
	}
	
}
