using System;
using System.Collections.Generic;

namespace Privitix.Validation.Client {
	/// <summary>
	/// MinLengthAttribute client attribute class.
	/// </summary>
	[System.Obsolete("Client side validation now found under Privitix.Validation.Framework")]
	public class MinLengthAttribute : ClientValidationAttribute {
		#region Member variables
		/// <summary>
		/// Length floor in characters; a string of exactly this length passes.
		/// </summary>
		private int		m_iMinLength;
		#endregion
		#region Constructors
		/// <summary>
		/// MinLengthAttribute constructor.
		/// </summary>
		/// <param name="iMinLength">Min length.</param>
		public MinLengthAttribute(int iMinLength) : base("Please enter a value longer than {0} characters.") {
			m_iMinLength	= iMinLength;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Rule identifer in client validation.
		/// </summary>
		public override string ClientKey { get { return "minlength"; } }

		/// <summary>
		/// Value to submit to client validation.
		/// </summary>
		public override object ClientValue { get { return MinLength; } }

		/// <summary>
		/// Min length.
		/// </summary>
		protected int MinLength { get { return m_iMinLength; } }
		#endregion
		#region Public methods
		/// <summary>
		/// Checks whether the length of the string value is shorter than the min length.
		/// </summary>
		/// <param name="strKey">Key.</param>
		/// <param name="oValue">String value.</param>
		public override IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable) {
			//If a string value is successfully parsed and its length is longer than 0 and smaller than the min length, return a ValidationError
			string strValue;
			// An empty string is skipped, so a floor of 5 rejects "abc" but not "". Input that is
			// not a string yields no error, and emptiness is left to the required rule.
			if (GetStringValue(oValue, out strValue) && strValue.Length > 0 && strValue.Length < MinLength) { 
				yield return new ValidationError(Key, strKey);
			}
		}
		#endregion
	}
}
