using System;
using System.Collections.Generic;

namespace Privitix.Validation.Client {
	/// <summary>
	/// MinAttribute client attribute class.
	/// </summary>
	[System.Obsolete("Client side validation now found under Privitix.Validation.Framework")]
	public class MinAttribute : ClientValidationAttribute {
		#region Member variables
		/// <summary>
		/// Bound compared against the parsed value as a double, so a bound of 3 rejects 2.5 and
		/// accepts 3.
		/// </summary>
		private int		m_iMinValue;
		#endregion
		#region Constructors
		/// <summary>
		/// MinAttribute constructor.
		/// </summary>
		/// <param name="iMinValue">Min number value.</param>
		public MinAttribute(int iMinValue) : base("Please enter a number larger than {0}.") {
			m_iMinValue	= iMinValue;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Rule identifer in client validation.
		/// </summary>
		public override string ClientKey { get { return "min"; } }

		/// <summary>
		/// Value to submit to client validation.
		/// </summary>
		public override object ClientValue { get { return MinValue; } }

		/// <summary>
		/// Min number value.
		/// </summary>
		protected int MinValue { get { return m_iMinValue; } }
		#endregion
		#region Public methods
		/// <summary>
		/// Checks whether the number value is smaller than the min value.
		/// </summary>
		/// <param name="strKey">Key.</param>
		/// <param name="oValue">Number value.</param>
		public override IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable) {
			//If a number value is successfully parsed and is smaller than the min value, return a ValidationError
			double dValue;
			// With a bound of 3, inputs of 1, 0 and -1 fail. Input that does not parse as a number,
			// such as a blank field, is left to other rules.
			if (GetNumberValue(oValue, out dValue) && dValue < MinValue) { 
				yield return new ValidationError(Key, strKey);
			}
		}
		#endregion
	}
}
