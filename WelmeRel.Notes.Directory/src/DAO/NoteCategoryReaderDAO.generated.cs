namespace WelmeRel.Notes.Directory.DAO {
	using System.Collections;
	using System.Data;
	using System.Collections.Generic;
	using Privitix;
	using Privitix.DAO;
	using WelmeRel.Notes.Directory;
	using static WelmeRel.Notes.Directory.Entities;

	/// <summary>
	/// Data access Reader for NOTECATEGORY
	/// </summary>
	internal abstract class NoteCategoryReaderDAO : DAOReaderBase {
		
		/// <summary>
		/// Set by each query method just before Execute runs and read back through GetSqlCommand,
		/// so one instance should not run two queries at once.
		/// </summary>
		private string m_strSQL = null;

		
		#region GetNoteCategoriesForApplication
		
		/// <summary>
		/// Used to get a collection of NOTECATEGORY records that are connected to the Bo by a 1:M relation
		/// </summary>
		/// <returns>Always returns a collection, never null</returns>
		internal IEnumerable<NoteCategory> GetNoteCategoriesForApplication( int  iAppID)
		{
			// The id is an int, so concatenating it cannot break the quoting; an application with
			// no categories yields an empty sequence.
			m_strSQL = "SELECT * FROM " + NoteCategoryTable.TableName + " WHERE " + NoteCategoryTable.ApplicationID + " = " + iAppID;
			foreach(IDataReader dataReader in Execute()) {

				// This is an iterator, so the query only runs when the caller enumerates, and
				// m_strSQL is assigned at that moment.
				yield return m_parseRow(dataReader);
			}
		}
		#endregion

		#region GetCategoryByNameAndApplication
		
		internal NoteCategory GetCategoryByNameAndApplication( string  strCategory,  int  iAppID)
		{
			// The name goes through DAOBase.EscapeString because it is placed inside single quotes
			// in the statement.
			m_strSQL = "SELECT * FROM " + NoteCategoryTable.TableName + " WHERE " + NoteCategoryTable.ApplicationID + " = " + iAppID + " AND " + NoteCategoryTable.Name + " = '" + DAOBase.EscapeString(strCategory) + "'";
			foreach(IDataReader dataReader in Execute()) {

				// Only the first matching row is returned; further rows with the same name and
				// application are ignored.
				return m_parseRow(dataReader);
			}
			// Reached when no row matches, so callers must handle null.
			return null;
		}
		#endregion

		#region GetNoteCategories
		
		/// <summary>
		/// Used to get a collection of NOTECATEGORY records that are connected to the Bo by a M:M relation
		/// </summary>
		/// <returns>Always returns a collection, never null</returns>
		internal IEnumerable<NoteCategory> GetNoteCategories( int  iNoteID)
		{
			// Joins through the link table, so only categories with at least one link row for this
			// note are returned.
			m_strSQL = "SELECT nc.* FROM " + NoteCategoryTable.TableName + " nc JOIN " + NoteCategoryNoteTable.TableName + " ncn ON nc." + NoteCategoryTable.NoteCategoryID + " = ncn." + NoteCategoryNoteTable.NoteCategoryID + " WHERE " + NoteCategoryNoteTable.NoteID + " = " + iNoteID;
			foreach(IDataReader dataReader in Execute()) {

				yield return m_parseRow(dataReader);
			}
		}
		#endregion

		#region private methods
		
		/// <summary>
		/// Parses a full row from NOTECATEGORY
		/// </summary>
		/// <returns>A new instance of NoteCategory</returns>
		private NoteCategory m_parseRow(IDataReader row)
		{
			// Columns are read by name, so the parse does not depend on the column order that
			// SELECT * returns.
			int iNoteCategoryID = GetInteger(row, NoteCategoryTable.NoteCategoryID);
			int iApplicationID = GetInteger(row, NoteCategoryTable.ApplicationID);
			string strName = GetString(row, NoteCategoryTable.Name);
			string strDescription = GetString(row, NoteCategoryTable.Description);
			return new NoteCategory(iNoteCategoryID, iApplicationID, strName, strDescription);
		}
		#endregion

		/// <summary>
		/// The base class runs whatever statement the last query method assigned.
		/// </summary>
		protected override string GetSqlCommand() {
			return this.m_strSQL;
		}
	}
}
