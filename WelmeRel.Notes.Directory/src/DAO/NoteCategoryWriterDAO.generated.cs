namespace WelmeRel.Notes.Directory.DAO {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using Privitix;
	using Privitix.DAO;
	using WelmeRel.Notes.Directory;
	using static WelmeRel.Notes.Directory.Entities;

	/// <summary>
	/// Data access Writer for NOTECATEGORY
	/// </summary>
	internal abstract class NoteCategoryWriterDAO : DAOItem {
		/// <summary>
		/// Holds the note ids that Update should leave linked to this category once it runs.
		/// </summary>
		List<int> m_lstNoteIDs = new List<int>();
		
		/// <summary>
		/// Set once the ids have been copied from the loaded link rows, so later reads keep caller
		/// edits instead of reloading.
		/// </summary>
		private bool m_bChildObjectLoaded;
		public NoteCategoryWriterDAO()
			:base(NoteCategoryTable.TableName) {
			
			// Registers the link table in the same data set so its rows are loaded and saved
			// together with the category row.
			AddTable(NoteCategoryNoteTable.TableName);
		}

		/// <summary>
		/// Adds a NOTECATEGORY to the data model, the instance is not INSERTed
		/// into the Database until Update is executed
		/// </summary>
		internal void AddNoteCategory(NoteCategory category)
		{
			// Only application, name and description are set; the category id is left to the base
			// row.
			this.SetInteger(NoteCategoryTable.TableName, NoteCategoryTable.ApplicationID, category.ApplicationID);
			this.SetString(NoteCategoryTable.TableName, NoteCategoryTable.Name, category.Name);
			this.SetString(NoteCategoryTable.TableName, NoteCategoryTable.Description, category.Description);
		}
		#region NoteIDs
		/// <summary>
		/// Primary key for NOTE in the NOTECATEGORY model
		/// </summary>
		public List<int> NoteIDs
		{
			get {
				// Copies the ids from the link rows only once, and only for a row that came from
				// the database.
				if(!IsBaseNew && !m_bChildObjectLoaded)
				{ //NOTE: Allow deleted
					// Cleared first so a reload after LoadByID or Update does not keep stale ids.
					m_lstNoteIDs.Clear();
					foreach(DataRow dataRow in DataSet.Tables[NoteCategoryNoteTable.TableName].Rows) {
						m_lstNoteIDs.Add(GetInteger(NoteCategoryNoteTable.NoteID, dataRow));
					}
					m_bChildObjectLoaded = true;
				}
				return m_lstNoteIDs;
			}
		}
		#endregion
		
		#region Name
		internal string Name
		{
			get {
				return GetString(NoteCategoryTable.TableName, NoteCategoryTable.Name);
			}
			set {
				SetString(NoteCategoryTable.TableName, NoteCategoryTable.Name, value);
			}
		}
		#endregion
		
		#region Description
		internal string Description
		{
			get {
				return GetString(NoteCategoryTable.TableName, NoteCategoryTable.Description);
			}
			set {
				SetString(NoteCategoryTable.TableName, NoteCategoryTable.Description, value);
			}
		}
		#endregion
		
		#region BOType
		public override string BOType
		{
			get { return null; }
			set { } //Does nothing
			
		}
		#endregion

		#region LoadByID
		/// <summary>
		/// This method is over-loaded to allow support for child object table.
		/// </summary>
		public override void LoadByID(int iID) {
			//Since we're changing the ID we need to make sure the child objects are reloaded, if this method is called twice but with different IDs
			m_bChildObjectLoaded = false;
			//We need to make sure no records from other instances are loaded
			this.DataSet.Tables[NoteCategoryTable.TableName].Clear();
			// Cleared as well, since OnLoaded fills the link table again for the new id.
			this.DataSet.Tables[NoteCategoryNoteTable.TableName].Clear();

			string strSql = "SELECT * FROM " + NoteCategoryTable.TableName + " WHERE " + NoteCategoryTable.NoteCategoryID + " = " + iID;
			this.Fill(strSql, NoteCategoryTable.TableName);
			// Also reached when the id does not exist, which is reported as NotFoundException.
			if(this.IsBaseEmpty) {
				throw new NotFoundException(String.Format("Note Category with ID {0} was not found", iID));
			}
		}

		/// <summary>
		/// Gets fired when the data row is loaded.
		/// </summary>
		/// <param name="strTableName"></param>
		protected override void OnLoaded(string strTableName) {
			base.OnLoaded(strTableName);
			
			//If the Object table is loaded then we should load the child table for this instance
			if(strTableName == NoteCategoryTable.TableName) {
				// Runs after the category row has loaded, because ID is only known at that point.
				string strSql = "SELECT * FROM " + NoteCategoryNoteTable.TableName + " WHERE " + NoteCategoryNoteTable.NoteCategoryID + " = " + ID;
				this.Fill(strSql, NoteCategoryNoteTable.TableName);
			}
		}
		#endregion

		#region Update
		/// <summary>
		/// This method is overloaded, to support the logic for the child tables.
		/// </summary>
		public override void Update() {
			//If the row is deleted don't remove the child table items manually, the constraints will handle that.
			if(this.BaseDataRow.RowState == DataRowState.Deleted) {
				// Link rows are left untouched here; deleting them is left to the database
				// constraints.
				base.Update();
				return;
			}

			//Go through all the rows in the child table
			foreach(DataRow dataRow in DataSet.Tables[NoteCategoryNoteTable.TableName].Rows) {
				// Each link row whose id is still in NoteIDs is taken out of the list, so only new
				// ids remain afterwards.
				int iChildID = GetInteger(NoteCategoryNoteTable.NoteID, dataRow);
				//If the list of the Child ID's doesn't contain this item, then it's deleted
				if(!NoteIDs.Contains(iChildID)) {
					// Marks the row for deletion; it is removed from the database when base.Update
					// runs.
					dataRow.Delete();
				}
				//We want to remove it from the list anyway, hence the remove outside of the if
				//This way we're not going to add it below
				NoteIDs.Remove(iChildID);
			}
			
			//Now only the new ones should exist in the collections
			foreach(int iChildID in NoteIDs) {
				//If another instance has deleted them they don't exist anymore so we need to make sure.
				if(DataSet.Tables[NoteCategoryNoteTable.TableName].Rows.Find(new object[]{ID, iChildID}) == null) {
					// Find searches the table's primary key, so a row with the same category and
					// note is never added twice.
					DataRow dataRow = DataSet.Tables[NoteCategoryNoteTable.TableName].NewRow();
					// Takes the category id from the loaded row, so a link is only correct once
					// that row has an id.
					SetInteger(dataRow, NoteCategoryNoteTable.NoteCategoryID, GetInteger(NoteCategoryTable.TableName, NoteCategoryTable.NoteCategoryID));
					SetInteger(dataRow, NoteCategoryNoteTable.NoteID, iChildID);
					DataSet.Tables[NoteCategoryNoteTable.TableName].Rows.Add(dataRow);
				}
			}

			base.Update();
			// Makes the next NoteIDs read rebuild the list from the saved rows, because the loop
			// above emptied it.
			m_bChildObjectLoaded = false;
			
		}
		#endregion

	}
}
