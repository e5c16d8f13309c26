namespace WelmeRel.Notes.Directory.DAO {
    /// <summary>
    /// Hands out the SQL Server version of every note data access object.
    /// </summary>
    class NoteMSSQLDAOFactory : NoteDAOFactory {

		#region GetNoteReaderDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteReaderDAO GetNoteReaderDAO() {
			// Every call returns a new instance, so callers do not share state such as the
			// reader's query text.
			return new NoteReaderMSSQLDAO();
		}
		#endregion

		#region GetNoteWriterDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteWriterDAO GetNoteWriterDAO() {
			return new NoteWriterMSSQLDAO();
		}
		#endregion
		#region GetNoteUserWriterDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteUserWriterDAO GetNoteUserWriterDAO() {
			return new NoteUserWriterMSSQLDAO();
		}
		#endregion

		#region GetNoteUserReaderDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteUserReaderDAO GetNoteUserReaderDAO() {
			return new NoteUserReaderMSSQLDAO();
		}
		#endregion


		#region GetNoteTextWriterDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteTextWriterDAO GetNoteTextWriterDAO() {
			return new NoteTextWriterMSSQLDAO();
		}
		#endregion

		#region GetNoteTextReaderDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteTextReaderDAO GetNoteTextReaderDAO() {
			return new NoteTextReaderMSSQLDAO();
		}
		#endregion
		#region GetNoteCategoryWriterDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteCategoryWriterDAO GetNoteCategoryWriterDAO() {
			// Must match NoteMySQLDAOFactory entry for entry, so that both database types offer
			// the same objects.
			return new NoteCategoryWriterMSSQLDAO();
		}
		#endregion

		#region GetNoteCategoryReaderDAO
		//Implementation
		/// <summary>
		/// This is what creates our actual objects and returns an instance of it.
		/// </summary>
		public override NoteCategoryReaderDAO GetNoteCategoryReaderDAO() {
			return new NoteCategoryReaderMSSQLDAO();
		}
		#endregion


	}
}
