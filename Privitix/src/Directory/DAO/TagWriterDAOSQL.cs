using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Privitix.DAO;

namespace Privitix.Directory.DAO {
	/// <summary>
	/// This edits one tag row together with its child reference rows. The child ids are kept as an
	/// id list and matched up with the rows when Update runs.
	/// </summary>
	public abstract class TagWriterDAOSQL : DAOItem {
		private bool m_bIsChildObjectIDsLoaded = false;
		private List<int> m_listOriginalChildObjectIDs = new List<int>();
		private List<int> m_listChildObjectIDs = new List<int>();

		protected const string PARENT_TABLE_NAME = "tag";

		protected abstract string ChildTableName { get; }

		protected abstract string ChildObjectIDColumn { get; }

		protected abstract Type TagType { get; }

		/// <summary>
		/// Constructor
		/// </summary>
		public TagWriterDAOSQL()
			: base(PARENT_TABLE_NAME) {
			// AddTable calls the abstract ChildTableName from the constructor, so a subclass must
			// return a constant that does not depend on its own fields.
			AddTable(ChildTableName);

			DataSet.Tables[PARENT_TABLE_NAME].Columns["tag_id"].AutoIncrement = true;
			// New tags get ids -1, -2 and so on, which can never clash with stored ids. The
			// relation carries the real id to the child rows after insert.
			DataSet.Tables[PARENT_TABLE_NAME].Columns["tag_id"].AutoIncrementSeed = -1;
			DataSet.Tables[PARENT_TABLE_NAME].Columns["tag_id"].AutoIncrementStep = -1;

			DataSet.Relations.Add("tag_rel",
				DataSet.Tables[PARENT_TABLE_NAME].Columns["tag_id"],
				DataSet.Tables[ChildTableName].Columns["tag_id"]);
		}

		public string Name {
			get { return GetString(PARENT_TABLE_NAME, "tag_name"); }
			set {
				if (value == null)
					throw new ArgumentException("Name of a tag can not be null");
				// A name of exactly 64 characters is accepted, even though the message says
				// "shorter than".
				if (value.Length > 64)
					throw new ArgumentException("Name of tag must be shorter than 64 characters");
				SetString(PARENT_TABLE_NAME, "tag_name", value);
			}
		}

		public string Description {
			get { return GetString(PARENT_TABLE_NAME, "tag_description"); }
			set {
				if (value != null && value.Length > 255)
					throw new ArgumentException("Description of the tag must be shorter than 255 characters");
				SetString(PARENT_TABLE_NAME, "tag_description", value);
			}
		}

		public int ApplicationID {
			get { return GetInteger(PARENT_TABLE_NAME, "application_id"); }
			set { SetInteger(PARENT_TABLE_NAME, "application_id", value); }
		}

		public string GetApplicationType() {
			string strSQL =
				string.Format("SELECT bo_type FROM applications WHERE application_id = {0}", ApplicationID);
			return Convert.ToString(ExecuteScalar(strSQL));
		}

		protected virtual List<int> ChildObjectIDs {
			get {
				MaintainChildObjectIDs();
				return m_listChildObjectIDs;
			}
		}

		protected virtual List<int> OriginalChildObjectIDs {
			get {
				MaintainChildObjectIDs();
				return m_listOriginalChildObjectIDs;
			}
		}

		/// <summary>
		/// Returns a parameter list to passthough to the store procedure that does the update. The List is
		/// initialized empty, so nothing passes through to the SP (except the Bo-Object specific
		/// parameters). If you need to pass stuff to the SP, or maybe override the one that gets passed
		/// through to the SP implement this method.
		/// </summary>
		/// <returns></returns>
		protected virtual List<object> GetUpdateArgument() {
			return new List<object>();
		}

		/// <summary>
		/// Maintains the ChildObjectIDs list.
		/// </summary>
		private void MaintainChildObjectIDs() {
			// The list is not built from rows for a new tag, and it is built only once per load.
			// Later edits to the list stick until Update resets the flag.
			if (m_bIsChildObjectIDsLoaded || IsBaseNew) return;

			m_listChildObjectIDs.Clear();

			foreach (DataRow dr in DataSet.Tables[ChildTableName].Rows) {
				//-- Skip Deleted rows --
				if (dr.RowState == DataRowState.Deleted) continue;
				m_listChildObjectIDs.Add(GetInteger(ChildObjectIDColumn, dr));
			}
			m_bIsChildObjectIDsLoaded = true;
			// A separate copy is made, so changes to ChildObjectIDs leave the original set as it
			// was.
			m_listOriginalChildObjectIDs = new List<int>(m_listChildObjectIDs);
		}

		/// <summary>
		/// Clears up the data tables, and initializes the _is loaded flag to false.
		/// </summary>
		private void ReinitializeTables() {
			m_bIsChildObjectIDsLoaded = false;
			DataSet.Tables[ChildTableName].Clear();
			DataSet.Tables[PARENT_TABLE_NAME].Clear();
		}

		/// <summary>
		/// Loads tag from database by ID.
		/// </summary>
		/// <param name="iID">Database ID</param>		
		public override void LoadByID(int iID) {
			//-- Reinitialize the tables before loading a new tag. --
			ReinitializeTables();

			Fill(
				"SELECT * " +
				"FROM tag " +
				"WHERE tag_id = " + iID,
				PARENT_TABLE_NAME);
		}

		public virtual void LoadByApplicationAndID(int iApplicationID, int iID) {
			//-- Reinitialize the tables before loading a new tag. --
			ReinitializeTables();

			Fill(
				"SELECT * " +
				"FROM tag " +
				"WHERE tag_id = " + iID +
				" AND application_id = " + iApplicationID,
				PARENT_TABLE_NAME);
		}

		public virtual void LoadByName(string strTagName, int iApplicationID) {
			ReinitializeTables();

			Fill(
				"SELECT * " +
				"FROM tag " +
				"WHERE tag_name = '" + EscapeString(strTagName) + "' " +
				"AND application_id = " + iApplicationID,
				PARENT_TABLE_NAME);
		}

		public override void Update() {
			// A tag that was never loaded has no parent row in the table, so BaseDataRow is added
			// before saving.
			if (DataSet.Tables[PARENT_TABLE_NAME].Rows.Count == 0) {
				DataSet.Tables[PARENT_TABLE_NAME].Rows.Add(BaseDataRow);
			}

			//-- Well we need to manage the rows ourself here, since it isn't really
			//-- normalized --
			if (BaseDataRow.RowState == DataRowState.Deleted) {
				base.Update();
			}
			else {
				//-- Delete removed tags --
				foreach (DataRow dr in DataSet.Tables[ChildTableName].Rows) {
					int iChildObjectID = GetInteger(ChildObjectIDColumn, dr);
					if (!ChildObjectIDs.Contains(iChildObjectID)) {
						dr.Delete();
					}
					// Each id that already has a row is removed from the list, so only ids that
					// need new rows remain for the add loop.
					ChildObjectIDs.Remove(iChildObjectID);
				}

				//-- Add new tags --
				foreach (int iChildObjectID in ChildObjectIDs) {
					//-- If it's not an existing row, that has just been deleted --
					if (DataSet.Tables[ChildTableName].Rows.Find(new object[] { ID, iChildObjectID }) == null) {
						DataRow dr = DataSet.Tables[ChildTableName].NewRow();

						SetInteger(dr, ChildObjectIDColumn, iChildObjectID);
						SetInteger(dr, "tag_id", GetInteger(PARENT_TABLE_NAME, "tag_id"));

						//-- Set MS SQL timestamp if applicable --
						if (dr.Table.Columns.Contains("server_time_stamp")) {
							if (dr.Table.Columns.Contains("server_time_stamp_ms")) {
								SetUtcDateTimeWithMilliseconds(dr, "server_time_stamp", "server_time_stamp_ms", DateTime.UtcNow);
							}
							else {
								SetUtcDateTime(dr, "server_time_stamp", DateTime.UtcNow);
							}
						}

						DataSet.Tables[ChildTableName].Rows.Add(dr);
					}
				}

				base.Update();

				// After saving, the flag is reset so the id list is rebuilt from the saved rows on
				// the next access.
				m_bIsChildObjectIDsLoaded = false;
			}
		}

		/// <summary>
		/// Without this overloaded method the temporary IDs wasn't updated properly. The temporary ID
		/// for associated child objects only got updated for every second new child object. One should
		/// also be carefull when modifying the base class, since changes could have consequences here.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnRowInserted(RowUpdatedEventArgs e) {
			// Only parent tag inserts go to the base handler. Sending child inserts as well broke
			// the mapping from temporary ids to real ids.
			if (e.Row.Table.TableName == PARENT_TABLE_NAME) {
				base.OnRowInserted(e);
			}
		}

		protected override void OnLoaded(string strTableName) {
			base.OnLoaded(strTableName);
			if (strTableName == PARENT_TABLE_NAME) {
				// Child rows are loaded using the tag id that was just filled. If no tag was
				// found, ID is whatever the empty row holds.
				Fill(
					"SELECT * " +
					"FROM " + ChildTableName + " " +
					"WHERE tag_id = " + ID,
				ChildTableName);
			}
		}
	}
}
