using System;
using Privitix.DAO;

namespace Privitix.Localization.DAO {
	/// <summary>
	/// Data Access Object taking care of writing to the datebase.
	/// </summary>
	public class LanguageWriterMySQLDAO : LanguageWriterDAO {
	}
	/// <summary>
	/// Data Access Object taking care of writing to the datebase.
	/// </summary>
	public class LanguageWriterMSSQLDAO : LanguageWriterDAO {
	}

	/// <summary>
	/// Data Access Object taking care of writing language entries to the datebase.
	/// </summary>
	public abstract class LanguageWriterDAO : DAOItem {
		private const string languageTable = "localization_language";		
		private const string translationTable = "localization_translation";

		/// <summary>
		/// Construct this DAO.
		/// </summary>
		public LanguageWriterDAO() : base(null) {
			AddTable (languageTable);		
		}

		/// <summary>
		/// Set the entry that should be used for this query.
		/// </summary>
		public LanguageEntry Entry {							
			// Sets every column except language_id. Both Guids are stored as strings in their
			// default hyphenated form. The property has no getter.
			set	{
				SetString("language_name", value.Name);
				SetString("language_guid", value.GUID.ToString());
				SetString("language_based_on", value.BasedOn.ToString());
				SetBool("local", value.Local);		
				SetInteger("application_id", value.ApplicationID);
				SetString("author", value.Author);
				SetString("note", value.Note);
			}
		}
		/// <summary>
		/// Set or get the identifier of this language.
		/// </summary>
		public int LanguageID {
			// Entry never sets this column. It must be set here or come from a loaded row.
			get { return GetInteger("language_id"); }
			set { SetInteger("language_id", value); }
		}

		/// <summary>
		/// Set or get the name of the language.
		/// </summary> 
		public string Name {
			get { return GetString("language_name"); }
			set { SetString("language_name", value); }
		}

		/// <summary>
		/// Set or get the identifier of the <see cref="LanguageEntry"/>.
		/// </summary>
		public string GUID {
			get { return GetString("language_guid"); }
			set { SetString("language_guid", value); }
		}

		/// <summary>
		/// Set or get the identifier of the language this language is based on.
		/// </summary> 
		public string BasedOn {
			get { return GetString("language_based_on"); }
			set { SetString("language_based_on", value); }
		}

		/// <summary>
		/// Set or get whether this is a local language or not.
		/// </summary>
		public bool Local {
			get { return GetBool("local"); }
			set { SetBool("local", value); }
		}

		/// <summary>
		/// Set or get the application identifier.
		/// </summary>
		public int ApplicationID {
			get { return GetInteger("application_id"); }
			set { SetInteger("application_id", value); }
		}

		/// <summary>
		/// Set or get the author of this language.
		/// </summary>
		public string Author {
			get { return GetString("author"); }
			set { SetString("author", value); }
		}

		/// <summary>
		/// Set or get the note of this language.
		/// </summary>
		public string Note {
			get { return GetString("note"); }
			set { SetString("note", value); }
		}
		/// <summary>
		/// Loads an language from the database into this DAO.
		/// </summary>
		/// <param name="guid">Guid that uniquely identifies the language that should be retrieved.</param>
		public void LoadLanguage(Guid guid) {
			//language load
			string strSqlCommand = "SELECT * FROM localization_language WHERE language_guid = '" + guid.ToString() + "' ";
			// Unlike LoadByID, no exception follows when no row has this Guid.
			Fill (strSqlCommand);
		}
		/// <summary>
		/// Clear all translations of this language from the database.
		/// </summary>
		public void ClearTranslationsFromLanguage() {
			// Deletes only rows in localization_translation. The language row itself stays.
			string strSqlCommand = "DELETE FROM localization_translation WHERE language_id = " + ID ;
			ExecuteNonQuery(strSqlCommand);
		}

		#region DAOBase members

		/// <summary>
		/// Access for the DAO item type (not used in this DAO)
		/// </summary>
		public override string BOType { get { return ""; } set {} } 
		/// <summary>
		/// Load the information from the database using a unique identifier.
		/// </summary>
		/// <param name="iLanguageID">Unique identifier.</param>
		public override void LoadByID(int iLanguageID) {
			string sqlCommand = "SELECT * FROM localization_language WHERE language_id = " + iLanguageID;
			Fill (sqlCommand);
			// An empty base after Fill means no row has this id. That is reported as a plain
			// Exception.
			if(IsBaseEmpty) throw new Exception("The language entry was not found.");
		}


		#endregion
	}
}
