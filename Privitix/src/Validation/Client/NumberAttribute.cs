using System;
using System.Collections.Generic;

namespace Privitix.Validation.Client {
	/// <summary>
	/// NumberAttribute client attribute class.
	/// </summary>
	[System.Obsolete("Client side validation now found under Privitix.Validation.Framework")]
	public class NumberAttribute : ClientValidationAttribute {
		#region Member variables
		/// <summary>
		/// When false, a null value skips the parse, so an absent optional field is not reported.
		/// </summary>
		private bool	m_bRequired;
		#endregion
		#region Constructors
		/// <summary>
		/// NumberAttribute constructor. Attribute is required.
		/// </summary>
		public NumberAttribute() : this(true) {
		}

		/// <summary>
		/// NumberAttribute constructor.
		/// </summary>
		public NumberAttribute(bool bRequired) : base("Please enter a valid number.") {
			// The parameterless constructor passes true, so by default even a null value must
			// parse as a number.
			m_bRequired	= bRequired;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Rule identifer in client validation.
		/// </summary>
		public override string ClientKey { get { return "number"; } }

		/// <summary>
		/// Value to submit to client validation.
		/// </summary>
		public override object ClientValue { get { return true; } }
		#endregion
		#region Public methods
		/// <summary>
		/// Checks whether the value is a valid number.
		/// </summary>
		/// <param name="strKey">Key.</param>
		/// <param name="oValue">Value.</param>
		public override IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable) {
			//If the value isn't required and is null, return; else if it fails to be parsed to a number, return a ValidationError
			bool bParseSkip = !m_bRequired && oValue == null;
			double dValue;
			// Only a null value is skipped when the rule is optional; a non-null value that fails
			// to parse is still reported whatever the flag says. The parsed number itself is not
			// used.
			if (!bParseSkip && !GetNumberValue(oValue, out dValue)) {
				yield return new ValidationError(Key, strKey); 
			}
		}
		#endregion
	}
}
