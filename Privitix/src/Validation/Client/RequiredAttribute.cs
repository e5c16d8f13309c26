using System;
using System.Collections.Generic;

namespace Privitix.Validation.Client {
	/// <summary>
	/// RequiredAttribute client attribute class.
	/// </summary>
	[System.Obsolete("Client side validation now found under Privitix.Validation.Framework")]
	public class RequiredAttribute : ClientValidationAttribute {
		#region Member variables
		/// <summary>
		/// When true, the server check is skipped entirely and only the browser enforces the rule.
		/// </summary>
		private bool	m_bClientOnly;
		#endregion
		#region Constructors
		/// <summary>
		/// RequiredAttribute constructor.
		/// </summary>
		public RequiredAttribute() : this(false) {
		}

		/// <summary>
		/// RequiredAttribute constructor.
		/// </summary>
		/// <param name="bClientOnly">Whether the attribute is for client validation only.</param>
		public RequiredAttribute(bool bClientOnly) : base("Please enter a value.") {
			m_bClientOnly	= bClientOnly;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Rule identifer in client validation.
		/// </summary>
		public override string ClientKey { get { return "required"; } }

		/// <summary>
		/// Value to submit to client validation.
		/// </summary>
		public override object ClientValue { get { return true; } }

		/// <summary>
		/// Whether the attribute is for client validation only.
		/// </summary>
		protected bool ClientOnly { get { return m_bClientOnly; } }
		#endregion
		#region Public methods
		/// <summary>
		/// Checks whether the value is empty.
		/// </summary>
		/// <param name="strKey">Key.</param>
		/// <param name="oValue">Value to check.
		/// </param>
		public override IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable) {
			//If not client only, check whether the value is empty (null, "", NULL DateTime or 0).
			if (!m_bClientOnly) {
				//Get the value as string, number, bool or datetime.
				string strValue			= null;
				// The value is tried as string, then number, then boolean, then date. The first
				// type that parses decides the result, so a string is never retested as a number.
				string strStringValue	= null;
				double dValue			= 0;
				bool bBoolValue			= false;
				DateTime dtValue		= DateTime.MinValue;

				if (GetStringValue(oValue, out strStringValue)) {
					strValue = strStringValue;
				} else if (GetNumberValue(oValue, out dValue) && dValue != 0) {
					strValue = dValue.ToString();
				} else if (GetBooleanValue(oValue, out bBoolValue)) {
					// A false boolean maps to null, so an unticked mandatory checkbox is reported.
					strValue = bBoolValue ? bBoolValue.ToString() : null; //If the mandatory checkbox wasn't selected, the value is treated as empty and a ValidationError is returned
				} else if (GetDateTimeValue(oValue, out dtValue)) {
					// DateTime.MinValue stands for an unset date and counts as empty.
					strValue = dtValue != DateTime.MinValue ? dtValue.ToString() : null;
				}

				// This catches null, an empty string, and any value that matched none of the
				// branches above.
				if (string.IsNullOrEmpty(strValue)) {
					yield return new ValidationError(Key, strKey);
				}
			}
		}
		#endregion
	}
}
