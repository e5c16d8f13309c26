using System;
using Privitix.DAO;

namespace Privitix.Localization.DAO {
	/// <summary>
	/// Data Access Object reading translations for the <see cref="Privitix.Localization"/> library in MySQL compatible form.
	/// </summary>
	public class TranslationReaderMySQLDAO : TranslationReaderDAO {}
	
	/// <summary>
	/// Data Access Object reading translations for the <see cref="Privitix.Localization"/> library in MS SQL compatible form.
	/// </summary>
	public class TranslationReaderMSSQLDAO : TranslationReaderDAO {}
}
