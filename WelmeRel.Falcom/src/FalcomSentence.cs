using System;
using Privitix.Nmea;
using NLog;

namespace WelmeRel.Falcom
{
	/// <summary>
	/// Falcom Sentence Class
	/// </summary>
	public class FalcomSentence: Sentence
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="arrData"></param>
		public FalcomSentence(byte[] arrData): base(arrData, false)
		{
		}

		/// <summary>
		/// Make Fields
		/// </summary>
		/// <param name="strData"></param>
		/// <returns></returns>
		protected override string[] MakeFields(string strData)
		{
			// Fields are split on both CR and LF, so a CRLF line break yields an empty field
			// between lines, which the report parser skips.
			return strData.Split(new char[] { '\r', '\n' });
		}
	}
}
