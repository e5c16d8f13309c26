namespace WelmeRel.Notes.Directory.DAO {
	using System;
	using Privitix;
	using Privitix.DAO;
	using Privitix.Threading;

	/// <summary>
	/// The NOTE BO Factory. This is the object which will create new instances of the correct DAO's
	/// </summary>
	internal abstract class NoteDAOFactory : DAOFactory{
		#region GetDAOFactory Static
		/// <summary>
		/// Static lock object shared by every caller of GetDAOFactory.
		/// </summary>
		private static object m_facLock = new object();
		/// <summary>
		/// Written once under the lock; later callers read it without locking.
		/// </summary>
		private static NoteDAOFactory m_DaoFactory = null;

		/// <summary>
		/// Gets the DAO Factory. The DAO factory holds references to our specific DAO's
		/// Singleton pattern, there will only exist one instance of this DAO Factory
		/// </summary>
		public static NoteDAOFactory GetDAOFactory()
		{
			//First check we don't have a factory, then create one (no lock needed)
			if(m_DaoFactory == null) {
			//Lock it to make sure no-one else is editing the m_DaoFactory variable
				using(TimedLock lockThis = TimedLock.Lock(m_facLock)) {
			//Make sure we didn't have two threads assigning this factory since we have a short lock here.
					if(m_DaoFactory == null) {
						// The concrete factory is chosen once from the configured database type
						// and then kept for the life of the process.
						String strDatabaseType = DAOFactory.DatabaseType;
						// Any type other than "MySQL" or "MSSQL" leaves the factory null, and
						// GetDAOFactory then returns null.
						switch(strDatabaseType) {
							case "MySQL":
								m_DaoFactory = new NoteMySQLDAOFactory();
								break;
							case "MSSQL":
								m_DaoFactory = new NoteMSSQLDAOFactory();
								break;
						}
					}
				}
			}
        	//return the created factory
			return m_DaoFactory;
		}
		#endregion
		#region GetNoteReaderDAO
		/// <summary>
		/// Gets a data access object for selecting Note objects.
		/// </summary>
		/// <returns>The Data Access Object instance.</returns>
		public abstract NoteReaderDAO GetNoteReaderDAO();
		#endregion

		#region GetNoteWriterDAO
		/// <summary>
		/// Gets a data access object for writing Note objects
		/// </summary>
		/// <returns>The Data Access Object instance.</returns>
		public abstract NoteWriterDAO GetNoteWriterDAO();
		#endregion
		
		#region GetNoteUserWriterDAO
		/// <summary>
		/// Gets a data access object for writing NoteUser objects
		/// </summary>
		/// <returns>The Data Access Object instance.</returns>
		public abstract NoteUserWriterDAO GetNoteUserWriterDAO();
		#endregion

		#region GetNoteUserReaderDAO
		/// <summary>
		/// Gets a data access object for selecting NoteUser objects.
		/// </summary>
		/// <returns>The Data Access Object instance.</returns>
		public abstract NoteUserReaderDAO GetNoteUserReaderDAO();
		#endregion

		
		#region GetNoteTextWriterDAO
		/// <summary>
		/// Gets a data access object for writing NoteText objects
		/// </summary>
		/// <returns>The Data Access Object instance.</returns>
		public abstract NoteTextWriterDAO GetNoteTextWriterDAO();
		#endregion

		#region GetNoteTextReaderDAO
		/// <summary>
		/// Gets a data access object for selecting NoteText objects.
		/// </summary>
		/// <returns>The Data Access Object instance.</returns>
		public abstract NoteTextReaderDAO GetNoteTextReaderDAO();
		#endregion
		
		#region GetNoteCategoryWriterDAO
		/// <summary>
		/// Gets a data access object for writing NoteCategory objects
		/// </summary>
		/// <returns>The Data Access Object instance.</returns>
		public abstract NoteCategoryWriterDAO GetNoteCategoryWriterDAO();
		#endregion

		#region GetNoteCategoryReaderDAO
		/// <summary>
		/// Gets a data access object for selecting NoteCategory objects.
		/// </summary>
		/// <returns>The Data Access Object instance.</returns>
		public abstract NoteCategoryReaderDAO GetNoteCategoryReaderDAO();
		#endregion


	}
}
