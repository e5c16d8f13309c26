namespace WelmeRel.Notes.Directory.DAO {
	using Privitix;
	using Privitix.DAO;
	using WelmeRel.Notes.Directory;

	/// <summary>
	/// Data access Writer for NOTECATEGORY
	/// </summary>
	internal class NoteCategoryWriterMySQLDAO : NoteCategoryWriterDAO {
	}
}
