/*
 * Splits a Taip sentence into fields. Field 0 is the three characters after the leading '>', and
 * the later fields are the text from index 4 up to the '*', split on ';'. Fields from index 2
 * onward can hold name=value tags, which GetTag reads lazily.
 */
using System;
using System.Collections.Generic;
using Privitix.Nmea;

namespace Privitix.Taip
{
	public class TaipSentence : Sentence
	{
		private Dictionary<string, string> m_dicTags = null;

		internal TaipSentence(byte[] arrSentence)
			: base(arrSentence, true)
		{ }

		protected TaipSentence(byte[] arrSentence, bool bDummy)
			: this(arrSentence)
		{ }

		public string GetTag(string strName)
		{
			string strRet = null;
			// The tag table is built once, on first use, from fields 2 onward. Text that does not
			// split into exactly two parts on '=' is skipped, NUL characters in values become '0',
			// values are trimmed, and a later duplicate name overwrites an earlier one.
			if (m_dicTags == null)
			{
				m_dicTags = new Dictionary<string, string>();
				for (int i = 2; i < this.FieldCount; i++)
				{
					string strField = this.GetField(i);
					string[] arrName = strField.Split('=');
					if (arrName.Length == 2)
					{
						string strValue = arrName[1];
						strValue = strValue.Replace('\0', '0');
						strValue = strValue.Trim();
						m_dicTags[arrName[0]] = strValue;
					}
				}
			}
			// An unknown name gives null.
			if (m_dicTags.ContainsKey(strName))
			{
				strRet = m_dicTags[strName];
			}

			return strRet;
		}

		public string VehicleID
		{
			get { return GetTag("ID"); }
		}

		/// <summary>
		/// Reads a slice of data field 1.
		/// </summary>
		public string GetString(int iStartIndex, int iLength)
		{
			return GetField(1).Substring(iStartIndex, iLength);
		}

		public int GetInteger(int iStartIndex, int iLength)
		{
			return Int32.Parse(GetField(1).Substring(iStartIndex, iLength));
		}

		#region overrides
		protected override string[] MakeFields(string strData)
		{
			char[] delimiters = { ';' };
			string strAll = strData;

			int iAsterix = strAll.IndexOf('*');
			//Continue even if asterix missing

			string strFields = null;

			if (iAsterix != -1)
			{
				strFields = strAll.Substring(4, iAsterix - 4);
			}
			else
			{
				// Without a '*', the final character is dropped, so ">RPVxxxx;ID=0012<" keeps
				// "xxxx;ID=0012".
				strFields = strAll.Substring(4, strAll.Length - 1 - 4);
			}

			string[] splitted = strFields.Split(delimiters);
			string[] strResult = new string[splitted.Length + 1];

			strResult[0] = strAll.Substring(1, 3);
			for (int i = 0; i < splitted.Length; i++)
			{
				strResult[i + 1] = splitted[i];
			}

			return strResult;
		}
		#endregion
	}
}
