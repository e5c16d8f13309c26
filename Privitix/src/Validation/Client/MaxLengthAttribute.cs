using System;
using System.Collections.Generic;

namespace Privitix.Validation.Client {
	/// <summary>
	/// MaxLengthAttribute client attribute class.
	/// </summary>
	[System.Obsolete("Client side validation now found under Privitix.Validation.Framework")]
	public class MaxLengthAttribute : ClientValidationAttribute {
		#region Member variables
		/// <summary>
		/// Length limit in characters; a string of exactly this length passes.
		/// </summary>
		private int		m_iMaxLength;
		#endregion
		#region Constructors
		/// <summary>
		/// MaxLengthAttribute constructor.
		/// </summary>
		/// <param name="iMaxLength">Max length.</param>
		public MaxLengthAttribute(int iMaxLength) : base("Please enter a value shorter than {0} characters.") {
			m_iMaxLength	= iMaxLength;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Rule identifer in client validation.
		/// </summary>
		public override string ClientKey { get { return "maxlength"; } }

		/// <summary>
		/// Value to submit to client validation.
		/// </summary>
		public override object ClientValue { get { return MaxLength; } }

		/// <summary>
		/// Max length.
		/// </summary>
		protected int MaxLength { get { return m_iMaxLength; } }
		#endregion
		#region Public methods
		/// <summary>
		/// Checks whether the length of the string value is longer than the max length.
		/// </summary>
		/// <param name="strKey">Key.</param>
		/// <param name="oValue">String value.</param>
		public override IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable) {
			//If a string value is successfully parsed and its length is longer than 0 and larger than the max length, return a ValidationError
			string strValue;
			// An empty string is never reported here, so emptiness is left to the required rule.
			// With a limit of 10, an 11-character value fails and a 10-character value passes.
			// Input that is not a string yields no error.
			if (GetStringValue(oValue, out strValue) && strValue.Length > 0 && strValue.Length > MaxLength) {
				yield return new ValidationError(Key, strKey);
			}
		}
		#endregion
	}
}
