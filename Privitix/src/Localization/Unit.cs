using Privitix.Serialization;

namespace Privitix.Localization {
	/// <summary>
	/// Data carrier class for units (kg, l, m) and so on.
	/// </summary>
	[SerializeAttribute()]
	public class Unit {
		/// <summary>
		/// The parameterless constructor sets all three fields to empty strings, so a Unit built
		/// that way never returns null.
		/// </summary>
		string m_strSymbol;
		string m_strName;
		string m_strPlural;

		/// <summary>
		/// Create an empty Unit object (for serialization reasons).
		/// </summary>
		public Unit() : this(string.Empty,string.Empty,string.Empty) {
		}
		/// <summary>
		/// Create a new instance of the Unit class.
		/// </summary>
		/// <param name="strName">The name of the unit.</param>
		/// <param name="strSymbol">The symbol of the unit.</param>
		/// <param name="strPlural">The plural of the unit.</param>
		public Unit(string strName, string strSymbol, string strPlural) {
			// Arguments come as name, symbol, plural, not in field order. Each is stored as given,
			// so null passes through.
			m_strName = strName;
			m_strSymbol = strSymbol;
			m_strPlural = strPlural;
		}
		/// <summary>
		/// The name of the unit.
		/// </summary>
		[SerializeAttribute(SerializationHandlerName="UNIT_NAME")]
		public string Name { get { return m_strName; } }
		/// <summary>
		/// The symbol of the unit.
		/// </summary>
		[SerializeAttribute(SerializationHandlerName="UNIT_SYMBOL")]
		public string Symbol { get { return m_strSymbol; } }
		/// <summary>
		/// The plural of the unit.
		/// </summary>
		[SerializeAttribute(SerializationHandlerName="UNIT_PLURAL")]
		public string Plural { get { return m_strPlural; } }
	}
}
