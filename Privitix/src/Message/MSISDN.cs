/*
 * Holds a phone number as country code, national destination code and subscriber number, and
 * converts it to and from text. Parsing removes spaces, parentheses and dashes, requires a leading
 * "+" or "00" followed by 6 to 20 digits, and then splits the digits into 2, 2 and the rest.
 * ToString joins the parts back behind a "+". Equality and hashing both go through ToString, so
 * two values are equal whenever their joined text matches, however the parts were split.
 */
using System;

using Privitix.Serialization;
using System.Text.RegularExpressions;

namespace Privitix.Message {

	/// <summary>
	/// Mobile Subscriber Integrated Services Digital Network - Number
	/// http://en.wikipedia.org/wiki/MSISDN
	/// MSISDN is a number uniquely identifying a subscriber across several wireline or wireless telecommunication networks.
	/// </summary>
	[Serializable]
	[Serialize(Name = "msisdn")]
	public struct MSISDN {

		/// <summary>
		/// Null in a default-constructed value; IsEmpty treats null and empty alike.
		/// </summary>
		private string m_strCC;
		private string m_strNDC;
		private string m_strSN;

		public MSISDN(
			string strCC, string strNDC, string strSN) {

			m_strCC = strCC;
			m_strNDC = strNDC;
			m_strSN = strSN;
		}


		[Serialize]
		public string Raw {
			get {
				return ToString();
			}
		}


		/// <summary>
		/// An empty value renders as an empty string, so Raw serializes it as "" rather than as a
		/// lone "+".
		/// </summary>
		public override string ToString() {
			if (IsEmpty()) {
				return string.Empty;
			}
			return "+" + m_strCC + m_strNDC + m_strSN;
		}

		public override bool Equals(object obj) {
			return obj is MSISDN && ((MSISDN)obj).ToString() == ToString();
		}

		public override int GetHashCode() {

			if ( string.IsNullOrEmpty(ToString()) ) {
				return base.GetHashCode();
			}
			return ToString().GetHashCode();
		}

		public bool IsEmpty() {
			return
				string.IsNullOrEmpty(m_strCC) &&
				string.IsNullOrEmpty(m_strNDC) &&
				string.IsNullOrEmpty(m_strSN);
		}

		/// <summary>
		/// Null or empty input yields Empty instead of throwing; text that fails validation throws
		/// the FormatException raised inside m_parse.
		/// </summary>
		public static MSISDN Parse(string strNumber) {

			MSISDN? result = m_parse(strNumber);
			if (!result.HasValue) {
				throw new FormatException(
					"string = " + strNumber + " was not in recognized format");
			}

			return result.Value;
		}

		/// <summary>
		/// Returns false with result set to null when parsing throws; empty input returns true with
		/// Empty.
		/// </summary>
		public static bool TryParse(string strNumber, out MSISDN? result) {
			bool hasSucceeded = false;
			try {
				result = m_parse(strNumber);
				hasSucceeded = result.HasValue;
			} catch (Exception) {
				result = null;
			}
			return hasSucceeded;
		}

		private static MSISDN? m_parse(string strNumber) {
			MSISDN? parsedMSISDN = null;

			if (string.IsNullOrEmpty(strNumber)) {
				parsedMSISDN = MSISDN.Empty;
			} else {

				string strCC = string.Empty;
				string strNDC = string.Empty;
				string strSN = string.Empty;

				strNumber = strNumber.Replace(" ", string.Empty);
				strNumber = strNumber.Replace("(", string.Empty);
				strNumber = strNumber.Replace(")", string.Empty);
				strNumber = strNumber.Replace("-", string.Empty);

				if (!m_validate(strNumber)) {
					throw new FormatException(
						string.IsNullOrEmpty(strNumber) ? "Phone number is empty" : string.Format("Phone number '{0}' was not recognized as a valid MSISDN", strNumber)
						);
				}

				if (strNumber.StartsWith("+")) {
					strNumber = strNumber.Substring(1, strNumber.Length - 1);
				}

				// Runs after the "+" has been removed, so "+0046..." loses both prefixes and
				// becomes "46...".
				if (strNumber.StartsWith("00")) {
					strNumber = strNumber.Substring(2, strNumber.Length - 2);
				}

				// CC is always 2 digits
				strCC = strNumber.Substring(0, 2);
				// Example: "+46 (70) 123-4567" becomes "+46701234567", then "46701234567", giving
				// CC "46", NDC "70" and SN "1234567". The regex minimum of 6 digits leaves at
				// least 4 after both prefixes are removed, so these Substring calls never run past
				// the end.
				strNumber = strNumber.Substring(2, strNumber.Length - 2);

				// NDC is always two chars
				strNDC = strNumber.Substring(0, 2);
				strSN = strNumber.Substring(2, strNumber.Length - 2);

				parsedMSISDN = new MSISDN(strCC, strNDC, strSN);
			}
			return parsedMSISDN;

		}

		private static bool m_validate(string strMSISDN) {
			return Regex.IsMatch(strMSISDN, "^(00|\\+)([0-9]{6,20})$");
		}

		public static MSISDN Empty {
			get {
				return new MSISDN();
			}
		}
	}
}
