using System;
using System.Collections.Generic;

namespace Privitix.Validation.Client {
	/// <summary>
	/// MaxAttribute client attribute class.
	/// </summary>
	[System.Obsolete("Client side validation now found under Privitix.Validation.Framework")]
	public class MaxAttribute : ClientValidationAttribute {
		#region Member variables
		/// <summary>
		/// Bound compared against the parsed value as a double, so a bound of 10 rejects 10.5 but
		/// lets 10 itself through.
		/// </summary>
		private int		m_iMaxValue;
		#endregion
		#region Constructors
		/// <summary>
		/// MaxAttribute constructor.
		/// </summary>
		/// <param name="iMaxValue">Max number value.</param>
		public MaxAttribute(int iMaxValue) : base("Please enter a number smaller than {0}.") {
			m_iMaxValue	= iMaxValue;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Rule identifer in client validation.
		/// </summary>
		public override string ClientKey { get { return "max"; } }

		/// <summary>
		/// Value to submit to client validation.
		/// </summary>
		public override object ClientValue { get { return MaxValue; } }

		/// <summary>
		/// Max number value.
		/// </summary>
		protected int MaxValue { get { return m_iMaxValue; } }
		#endregion
		#region Public methods
		/// <summary>
		/// Checks whether the number value is larger than the max value.
		/// </summary>
		/// <param name="strKey">Key.</param>
		/// <param name="oValue">Number value.</param>
		public override IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable) {
			//If a number value is successfully parsed, and the value is larger than the max value, return a ValidationError
			double dValue;
			// With a bound of -5, inputs of -1 and 0 fail. Input that does not parse as a number is
			// left to other rules.
			if (GetNumberValue(oValue, out dValue) && dValue > MaxValue) {
				yield return new ValidationError(Key, strKey);
			}
		}
		#endregion
	}
}
