using System;
using System.Collections.Generic;

namespace Privitix.Validation.Client {
	/// <summary>
	/// RangeLengthAttribute client attribute class.
	/// </summary>
	[System.Obsolete("Client side validation now found under Privitix.Validation.Framework")]
	public class RangeLengthAttribute : ClientValidationAttribute {
		#region Member variables
		/// <summary>
		/// Both lengths are inclusive: with 2 and 5, strings of 2 to 5 characters pass. The
		/// constructor does not check that the minimum is at most the maximum.
		/// </summary>
		private int		m_iMinLength;
		private int		m_iMaxLength;
		#endregion
		#region Constructors
		/// <summary>
		/// RangeLengthAttribute constructor.
		/// </summary>
		/// <param name="iMinLength">Min length.</param>
		/// <param name="iMaxLength">Max length.</param>
		public RangeLengthAttribute(int iMinLength, int iMaxLength) : base("Please enter a value longer than {0} characters, and shorter than {1} characters.") {
			m_iMinLength	= iMinLength;
			m_iMaxLength	= iMaxLength;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Rule identifer in client validation.
		/// </summary>
		public override string ClientKey { get { return "rangelength"; } }

		/// <summary>
		/// Value to submit to client validation.
		/// </summary>
		public override object ClientValue { get { return new int[] { MinLength, MaxLength }; } }

		/// <summary>
		/// Min length.
		/// </summary>
		protected int MinLength { get { return m_iMinLength; } }

		/// <summary>
		/// Max length.
		/// </summary>
		protected int MaxLength { get { return m_iMaxLength; } }
		#endregion
		#region Public methods
		/// <summary>
		/// Checks whether the length of the string value is within min and max lengths.
		/// </summary>
		/// <param name="strKey">Key.</param>
		/// <param name="oValue">String value to check.</param>
		public override IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable) {
			//If a string value is successfully parsed and the length of the string is longer than 0 and smaller than min length or larger than max length, return a ValidationError
			string strValue;
			// An empty string is never reported, whatever the minimum length. With 2 and 5, "a"
			// and "abcdef" fail while "" passes. Values that are not strings yield no error.
			if (GetStringValue(oValue, out strValue) && strValue.Length > 0 && (strValue.Length < MinLength || strValue.Length > MaxLength)) {
				yield return new ValidationError(Key, strKey);
			}
		}
		#endregion
	}
}
