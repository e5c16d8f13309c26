namespace WelmeRel.Notes.Directory.DAO {
	using Privitix;
	using Privitix.DAO;
	using WelmeRel.Notes.Directory;
	using static WelmeRel.Notes.Directory.Entities;

	/// <summary>
	/// Data access Writer for NOTECATEGORY
	/// </summary>
	internal class NoteCategoryWriterMySQLDAO : NoteCategoryWriterDAO {
	}
}
