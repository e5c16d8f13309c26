using System;
using System.Collections.Generic;

namespace Privitix.Validation.Client {
	/// <summary>
	/// RemoteAttribute client attribute class.
	/// </summary>
	[System.Obsolete("Client side validation now found under Privitix.Validation.Framework")]
	public class RemoteAttribute : ClientValidationAttribute {
		#region Member variables
		/// <summary>
		/// Filled from the strUrl constructor argument and sent to the browser under "url".
		/// </summary>
		private string	m_strNamespace;
		private string	m_strMethod;
		#endregion
		#region Constructors
		/// <summary>
		/// RemoteAttribute constructor.
		/// </summary>
		/// <param name="strKey">Key.</param>
		/// <param name="strUrl">Namespace.</param>
		/// <param name="strMethod">Method.</param>
		public RemoteAttribute(string strKey, string strUrl, string strMethod) : base(strKey) {
			// The key argument goes to the base class in place of a default message.
			m_strNamespace			= strUrl;
			m_strMethod				= strMethod;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Rule identifer in client validation.
		/// </summary>
		public override string ClientKey { get { return "remoteGGS"; } }

		/// <summary>
		/// Value to submit to client validation.
		/// </summary>
		public override object ClientValue {
		    get {
                // A new dictionary is built on each read, so callers never share one instance. Add
                // throws on a duplicate key, and the two keys here are distinct.
                Dictionary<string, string> oClientValue = new Dictionary<string, string>();
                oClientValue.Add("url", Namespace);
                oClientValue.Add("method", Method);
                return oClientValue;
            }
        }

		/// <summary>
		/// Namespace.
		/// </summary>
		protected string Namespace { get { return m_strNamespace; } }

		/// <summary>
		/// Method.
		/// </summary>
		protected string Method { get { return m_strMethod; } }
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
