using System;
using System.Collections.Generic;

namespace Privitix.Validation.Client {
	/// <summary>
	/// RegExpAttribute client attribute class.
	/// </summary>
	[System.Obsolete("Client side validation now found under Privitix.Validation.Framework")]
	public class RegExpAttribute : ClientValidationAttribute {
		#region Member variables
		/// <summary>
		/// The pattern is only handed to the browser as the rule value; the server never evaluates
		/// it.
		/// </summary>
		private string	m_strRegExp;
		#endregion
		#region Constructors
		/// <summary>
		/// RegExpAttribute constructor.
		/// </summary>
		/// <param name="strKey">Key.</param>
		/// <param name="strRegExp">Regular expression.</param>
		public RegExpAttribute(string strKey, string strRegExp) : base(strKey) {
			// The key argument goes to the base class in place of a default message, so each
			// instance names its own error.
			m_strRegExp = strRegExp;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Rule identifer in client validation.
		/// </summary>
		public override string ClientKey { get { return "regexp"; } }

		/// <summary>
		/// Value to submit to client validation.
		/// </summary>
		public override object ClientValue { get { return m_strRegExp; } }
		#endregion
		#region Public methods
		/// <summary>
		/// Pseudo check.
		/// </summary>
		/// <param name="strKey">Key.</param>
		/// <param name="oValue">Value.</param>
		public override IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable) {
			//This is the client check, so no check is done here.
			return new List<ValidationError>();
		}
		#endregion
	}
}
