using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace Privitix.Localization.DAO {
	
	/// <summary>
	/// Data Access Object taking care of reading language entries from the datebase.
	/// </summary>
	public class LanguageReaderMySQLDAO : LanguageReaderDAO {}

	/// <summary>
	/// Data Access Object taking care of reading language entries from the datebase.
	/// </summary>
	public class LanguageReaderMSSQLDAO : LanguageReaderDAO {}

	/// <summary>
	/// Data Access Object taking care of reading language entries from the datebase.
	/// </summary>
	public abstract class LanguageReaderDAO : DAOReaderBase {
		private const string languageTable = "localization_language";
		/// <summary>
		/// Holds the query that GetSqlCommand returns. Each read method overwrites it, so one
		/// instance serves one query at a time.
		/// </summary>
		private string m_strSqlCommand = null;

		/// <summary>
		/// Construct this DAO.
		/// </summary>
		protected LanguageReaderDAO() {
		}

		/// <summary>
		/// Read all language entries that are local languages.
		/// </summary>
		/// <returns><see cref="LanguageEntry"/> array list containing all loaded languages.</returns>
		public IEnumerable<LanguageEntry> GetLocalLanguages () {
			// SQL string
			m_strSqlCommand =	"SELECT ll2.*, ll.language_name based_on_name, app.name" +
@" FROM localization_language ll join localization_language ll2 
	ON ll.language_guid = ll2.language_based_on 
LEFT JOIN applications app 
	ON ll2.application_id = app.application_id
WHERE ll2.local = 1 order by lower(ll2.language_name)";
			// This is an iterator, so the query string is assigned only when enumeration begins.
			// Another enumeration started on the same instance meanwhile replaces it.
			foreach (IDataReader dr in Execute()) {
				yield return m_parseTableLine(dr);
			}
		}
		/// <summary>
		/// Read all language entries.
		/// </summary>
		/// <returns><see cref="LanguageEntry"/> array list containing all loaded languages.</returns>
		public IEnumerable<LanguageEntry> GetLanguages() {
			// SQL string
			m_strSqlCommand =	"SELECT ll2.*, ll.language_name based_on_name, app.name" +
@" FROM localization_language ll join localization_language ll2 
	ON ll.language_guid =ll2.language_based_on 
LEFT JOIN applications app 
	ON ll2.application_id = app.application_id
order by lower(ll2.language_name)";
			// The inner join on language_based_on returns only languages whose based-on language
			// has a row. The left join keeps languages without an application, with app.name null.
			foreach (IDataReader dr in Execute()) {
				yield return m_parseTableLine(dr);
			}
		}

		/// <summary>
		/// Read all language entries that are server generated languages.
		/// </summary>
		/// <returns><see cref="LanguageEntry"/> array list containing all loaded languages.</returns>
		public IEnumerable<LanguageEntry> GetServerLanguages() {
			// SQL string
			m_strSqlCommand = "SELECT ll2.*, ll.language_name based_on_name, app.name" +
@" FROM localization_language ll join localization_language ll2 
	ON ll.language_guid =ll2.language_based_on 
LEFT JOIN applications app 
	ON ll2.application_id = app.application_id
WHERE ll2.local = 0 order by lower(ll2.language_name)";
			// Same joins as GetLanguages, limited to local = 0 rows. Ordering by lower() makes the
			// name order case-insensitive.
			foreach (IDataReader dr in Execute()) {
				yield return m_parseTableLine(dr);
			}
		}
		/// <summary>
		/// Read information about a specific language based on its unique Guid.
		/// </summary>
		/// <param name="guid"><see cref="Guid"/> that uniquely identifies the language that the information should be read for.</param>
		/// <returns><see cref="LanguageEntry"/> carrying the information read from the database.
		///		If null is returned no language could be found with the specified <paramref name="guid"/>.
		/// </returns>
		public LanguageEntry GetLanguageByGuid(Guid guid) {
			// Not an iterator, so the query is set and run on the call. The Guid is written in its
			// default hyphenated form.
			m_strSqlCommand = "SELECT ll2.*, ll.language_name based_on_name, app.name" +
@" FROM localization_language ll join localization_language ll2 
	ON ll.language_guid =ll2.language_based_on 
LEFT JOIN applications app ON ll2.application_id = app.application_id WHERE ll2.language_guid = '" + 
	guid.ToString() + "' ";
			
			foreach (IDataReader dr in Execute()) {
				// Only the first row is read. Null is returned when no row matches.
				return m_parseTableLine(dr);				
			}
			return null;
		}

		/// <summary>
		/// language_guid and language_based_on must hold Guid text, or the Guid constructor throws
		/// and the read stops. "name" is the application name from the left join.
		/// </summary>
		LanguageEntry m_parseTableLine(IDataReader dr) {
			return new LanguageEntry(						
			GetInteger(dr,"language_id"),
			GetString(dr,"language_name"),
			new Guid(GetString(dr,"language_guid")),
			GetString(dr,"based_on_name"),
			new Guid(GetString(dr,"language_based_on")),
			GetBool(dr,"local"),
			GetInteger(dr,"application_id"),
			GetString(dr, "name"),
			GetString(dr,"author"),
			GetString(dr, "note")
			);	
		}

		#region IDAOReader members

		/// <summary>
		/// Return the SQL command for this object.
		/// </summary>
		/// <returns>SQL command.</returns> 
		protected override string GetSqlCommand() {
			return m_strSqlCommand;
		}

		#endregion
	}
}
