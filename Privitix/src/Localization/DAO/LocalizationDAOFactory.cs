using Privitix.DAO;
using Privitix.Threading;

namespace Privitix.Localization.DAO {

	/// <summary>
	/// Factory that returns all DAO objects for the <see cref="Localization"/> library in MySQL compatible form.
	/// </summary>
	public class LocalizationMySQLDAOFactory : LocalizationDAOFactory {

		/// <summary>
		/// Get the translation writer.
		/// </summary>
		/// <returns><see cref="TranslationWriterDAO"/>.</returns>
		public override TranslationWriterDAO GetTranslationWriteDAO () {
			// Each call returns a new DAO. The readers keep their SQL in a field, so a shared
			// instance would let callers replace each other's query.
			return new TranslationWriterMySQLDAO();
		}

		/// <summary>
		/// Get the <see cref="LanguageWriterDAO"/>.
		/// </summary>
		/// <returns><see cref="LanguageWriterDAO"/>.</returns>
		public override LanguageWriterDAO GetLanguageWriteDAO () {
			return new LanguageWriterMySQLDAO();
		}

		/// <summary>
		/// Get the <see cref="LanguageReaderDAO"/>.
		/// </summary>
		/// <returns><see cref="LanguageReaderDAO"/>.</returns>
		public override LanguageReaderDAO GetLanguageReaderDAO () {
			return new LanguageReaderMySQLDAO();
		}

		/// <summary>
		/// Get the <see cref="TranslationReaderDAO"/>.
		/// </summary>
		/// <returns><see cref="TranslationReaderDAO"/>.</returns>
		public override TranslationReaderDAO GetTranslationReaderDAO () {
			return new TranslationReaderMySQLDAO();
		}

		/// <summary>
		/// Get the <see cref="ReportModuleReaderDAO"/>.
		/// </summary>
		/// <returns><see cref="ReportModuleReaderDAO"/>.</returns>
		public override ReportModuleReaderDAO GetReportsReaderDAO() {
			return new ReportModuleReaderMySQLDAO();
		}
	}

	/// <summary>
	/// Factory that returns all DAO objects for the <see cref="Localization"/> library in MSSQL compatible form.
	/// </summary>
	public class LocalizationMSSQLDAOFactory : LocalizationDAOFactory {

		/// <summary>
		/// Get the translation writer.
		/// </summary>
		/// <returns><see cref="TranslationWriterDAO"/>.</returns>
		public override TranslationWriterDAO GetTranslationWriteDAO () {
			return new TranslationWriterMSSQLDAO();
		}

		/// <summary>
		/// Get the <see cref="LanguageWriterDAO"/>.
		/// </summary>
		/// <returns><see cref="LanguageWriterDAO"/>.</returns>
		public override LanguageWriterDAO GetLanguageWriteDAO () {
			return new LanguageWriterMSSQLDAO();
		}

		/// <summary>
		/// Get the <see cref="LanguageReaderDAO"/>.
		/// </summary>
		/// <returns><see cref="LanguageReaderDAO"/>.</returns>
		public override LanguageReaderDAO GetLanguageReaderDAO () {
			return new LanguageReaderMSSQLDAO();
		}

		/// <summary>
		/// Get the <see cref="TranslationReaderDAO"/>.
		/// </summary>
		/// <returns><see cref="TranslationReaderDAO"/>.</returns>
		public override TranslationReaderDAO GetTranslationReaderDAO () {
			return new TranslationReaderMSSQLDAO();
		}

		/// <summary>
		/// Get the <see cref="ReportModuleReaderDAO"/>.
		/// </summary>
		/// <returns><see cref="ReportModuleReaderDAO"/>.</returns>
		public override ReportModuleReaderDAO GetReportsReaderDAO() {
			return new ReportModuleReaderMSSQLDAO();
		}
	}

	/// <summary>
	/// Factory that returns all DAO objects for the <see cref="Localization"/> library.
	/// </summary>
	public abstract class LocalizationDAOFactory : DAOFactory {

		/// <summary>
		/// Shared by the whole process. Once set, the database type is fixed for the process
		/// lifetime.
		/// </summary>
		private static LocalizationDAOFactory m_DaoFactory = null;

		/// <summary>
		/// Return the language writer used for writing.
		/// </summary>
		/// <returns><see cref="LanguageWriterDAO"/>.</returns>
		public abstract LanguageWriterDAO GetLanguageWriteDAO();

		/// <summary>
		/// Return the translation writer used for writing.
		/// </summary>
		/// <returns><see cref="TranslationWriterDAO"/>.</returns>
		public abstract TranslationWriterDAO GetTranslationWriteDAO();

		/// <summary>
		/// Return the language reader used for reading.
		/// </summary>
		/// <returns><see cref="LanguageReaderDAO"/>.</returns>
		public abstract LanguageReaderDAO GetLanguageReaderDAO();

		/// <summary>
		/// Return the translation reader used for reading.
		/// </summary>
		/// <returns><see cref="TranslationReaderDAO"/>.</returns>
		public abstract TranslationReaderDAO GetTranslationReaderDAO();

		/// <summary>
		/// Return the report reader used for reading.
		/// </summary>
		/// <returns><see cref="ReportModuleReaderDAO"/>.</returns>
		public abstract ReportModuleReaderDAO GetReportsReaderDAO();

		/// <summary>
		/// Returns the current DAOFactory.
		/// </summary>
		/// <returns><see cref="LocalizationDAOFactory"/>.</returns>
		public static LocalizationDAOFactory GetDAOFactory() {			
			// The unlocked check skips locking once the factory exists.
			if (m_DaoFactory == null) {				
				using(TimedLock.Lock(typeof(LocalizationDAOFactory))) {	
					// Checked again inside the lock, so two threads that both saw null create only
					// one factory.
					if (m_DaoFactory == null) {
						string strType = DatabaseType;								
						// Names are matched exactly, case included. Any other value leaves the
						// field null, null is returned, and the next call tries again.
						switch (strType) {
							case "MySQL":
								m_DaoFactory = new LocalizationMySQLDAOFactory();
								break;
							case "MSSQL":
								m_DaoFactory = new LocalizationMSSQLDAOFactory();
								break;							
						}	
					} 
					return m_DaoFactory;	
				}
			}
			return m_DaoFactory;			
		}
	}
}
