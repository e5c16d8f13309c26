using System;
using System.Collections.Generic;

namespace Privitix.Validation.Client {
	/// <summary>
	/// RangeAttribute client attribute class.
	/// </summary>
	[System.Obsolete("Client side validation now found under Privitix.Validation.Framework")]
	public class RangeAttribute : ClientValidationAttribute {
		#region Member variables
		/// <summary>
		/// Both bounds are inclusive: with 1 and 10, both 1 and 10 pass. The constructor does not
		/// check that the minimum is at most the maximum.
		/// </summary>
		private int		m_iMinValue;
		private int		m_iMaxValue;
		#endregion
		#region Constructors
		/// <summary>
		/// RangeAttribute constructor.
		/// </summary>
		/// <param name="iMinValue">Min value.</param>
		/// <param name="iMaxValue">Max value.</param>
		public RangeAttribute(int iMinValue, int iMaxValue) : base("Please enter a number between {0} and {1}.") {
			m_iMinValue		= iMinValue;
			m_iMaxValue		= iMaxValue;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Rule identifer in client validation.
		/// </summary>
		public override string ClientKey { get { return "range"; } }

		/// <summary>
		/// Value to submit to client validation.
		/// </summary>
		public override object ClientValue { get { return new int[] { MinValue, MaxValue }; } }

		/// <summary>
		/// Min value.
		/// </summary>
		protected int MinValue { get { return m_iMinValue; } }

		/// <summary>
		/// Max value.
		/// </summary>
		protected int MaxValue { get { return m_iMaxValue; } }
		#endregion
		#region Public methods
		/// <summary>
		/// Checks whether the number value is within min and max values.
		/// </summary>
		/// <param name="strKey">Key.</param>
		/// <param name="oValue">Number value to check.</param>
		public override IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable) {
			//If a number value is successfully parsed and is smaller than the min value or larger than the max value, return a ValidationError
			double dValue;
			// With a range of 5 to 10, 0, -3, 3 and 11 fail. Input that does not parse as a number
			// yields no error.
			if (GetNumberValue(oValue, out dValue) && (dValue < MinValue || dValue > MaxValue)) {
				yield return new ValidationError(Key, strKey);
			}
		}
		#endregion
	}
}
