namespace WelmeRel.Notes.Directory.DAO {
    /// <summary>
    /// Hands out the MySQL version of every note data access object.
    /// </summary>
    class NoteMySQLDAOFactory : NoteDAOFactory {

		#region GetNoteReaderDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteReaderDAO GetNoteReaderDAO() {
			// Every call returns a new instance, so callers do not share state such as the
			// reader's query text.
			return new NoteReaderMySQLDAO();
		}
		#endregion

		#region GetNoteWriterDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteWriterDAO GetNoteWriterDAO() {
			return new NoteWriterMySQLDAO();
		}
		#endregion
		#region GetNoteUserWriterDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteUserWriterDAO GetNoteUserWriterDAO() {
			return new NoteUserWriterMySQLDAO();
		}
		#endregion

		#region GetNoteUserReaderDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteUserReaderDAO GetNoteUserReaderDAO() {
			return new NoteUserReaderMySQLDAO();
		}
		#endregion


		#region GetNoteTextWriterDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteTextWriterDAO GetNoteTextWriterDAO() {
			return new NoteTextWriterMySQLDAO();
		}
		#endregion

		#region GetNoteTextReaderDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteTextReaderDAO GetNoteTextReaderDAO() {
			return new NoteTextReaderMySQLDAO();
		}
		#endregion
		#region GetNoteCategoryWriterDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteCategoryWriterDAO GetNoteCategoryWriterDAO() {
			// Must match NoteMSSQLDAOFactory entry for entry, so that both database types offer
			// the same objects.
			return new NoteCategoryWriterMySQLDAO();
		}
		#endregion

		#region GetNoteCategoryReaderDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteCategoryReaderDAO GetNoteCategoryReaderDAO() {
			return new NoteCategoryReaderMySQLDAO();
		}
		#endregion


	}
}
