/*
 * Edits one link script and its tag links. The script is a parent row in link_script, and its tags
 * are child rows in link_script_tags, both held in one DataSet. Each load fills the parent row and
 * then that script's child rows. TagIDs lazily copies the child tag IDs into an in-memory list
 * that callers edit directly. Update reconciles that list against the child table before the base
 * class writes the changes: it deletes rows whose tag was removed and adds rows for new tags. It
 * then marks the list stale so the next read rebuilds it.
 */
namespace WelmeRel.Online.Link.Scripting.DAO
{
	#region Using Directives

	using System;
	using System.Data;
	using System.Data.Common;
	using System.Collections.Generic;
	using Privitix.DAO;

	#endregion

	internal class LinkScriptWriterDAOSQL : DAOItem
	{
		private const string PARENT_TABLE_NAME = "link_script";
		private const string CHILD_TAGS_TABLE_NAME = "link_script_tags";

		/// <summary>
		/// True once m_listTags reflects the child rows. It is reset by every load and after
		/// Update.
		/// </summary>
		private bool m_bIsTagsLoaded = false;
		private List<int> m_listTags = new List<int>();

		public LinkScriptWriterDAOSQL()
			: base(PARENT_TABLE_NAME)
		{
			AddTable(CHILD_TAGS_TABLE_NAME);

			// A new parent row gets a temporary ID of -1, -2 and so on, which cannot clash with
			// positive database IDs before insert.
			DataSet.Tables[PARENT_TABLE_NAME].Columns["link_script_id"].AutoIncrement = true;
			DataSet.Tables[PARENT_TABLE_NAME].Columns["link_script_id"].AutoIncrementSeed = -1;
			DataSet.Tables[PARENT_TABLE_NAME].Columns["link_script_id"].AutoIncrementStep = -1;

			// Adding a relation this way also creates a foreign-key constraint. Its default update
			// rule cascades a changed parent link_script_id to the child rows.
			DataSet.Relations.Add(CHILD_TAGS_TABLE_NAME, DataSet.Tables[PARENT_TABLE_NAME].Columns["link_script_id"], DataSet.Tables[CHILD_TAGS_TABLE_NAME].Columns["link_script_id"]);
		}

		#region public methods
		public override void LoadByID(int iID)
		{
			// Clears the flag so that TagIDs rereads the tag rows filled below.
			m_bIsTagsLoaded = false;

			Fill("SELECT * FROM link_script WHERE link_script_id = " + iID, PARENT_TABLE_NAME);

			// When the script is missing, the exception fires before any tag rows are filled.
			if (IsBaseEmpty)
				throw new NotFoundException(string.Format("Link script ID = {0} not found", iID));

			Fill("SELECT * FROM link_script_tags WHERE link_script_id = " + iID, CHILD_TAGS_TABLE_NAME);
		}

		public void LoadByApplicationAndID(int iApplicationID, int iID)
		{
			m_bIsTagsLoaded = false;

			Fill("SELECT * FROM link_script WHERE link_script_id = " + iID + " AND application_id = " + iApplicationID);

			if (IsBaseEmpty)
				throw new NotFoundException(string.Format("Link script ID = {0} ApplicationID = {1} not found", iID, iApplicationID));

			Fill("SELECT * FROM link_script_tags WHERE link_script_id = " + iID, CHILD_TAGS_TABLE_NAME);
		}

		public void LoadByApplicationAndName(int iApplicationID, string strName)
		{
			m_bIsTagsLoaded = false;

			Fill("SELECT * FROM link_script WHERE name = '" + EscapeString(strName) + "' AND application_id = " + iApplicationID);

			// The tag query uses the link_script_id read from the parent row just filled.
			Fill("SELECT * FROM link_script_tags WHERE link_script_id = " + GetInteger(PARENT_TABLE_NAME, "link_script_id"), CHILD_TAGS_TABLE_NAME);
		}

		#endregion

		#region properties
		public string Script
		{
			get
			{
				return GetString(PARENT_TABLE_NAME, "script");
			}
			set
			{
				SetString(PARENT_TABLE_NAME, "script", value);
			}
		}

		public string Name
		{
			get
			{
				return GetString(PARENT_TABLE_NAME, "name");
			}
			set
			{
				SetString(PARENT_TABLE_NAME, "name", value);
			}
		}

		public int ApplicationID
		{
			get
			{
				return GetInteger(PARENT_TABLE_NAME, "application_id");
			}
			set
			{
				SetIntegerNull(PARENT_TABLE_NAME, "application_id", value);
			}
		}

		public bool Disabled
		{
			get
			{
				return GetBool(PARENT_TABLE_NAME, "disabled");
			}
			set
			{
				SetBool(PARENT_TABLE_NAME, "disabled", value);
			}
		}

		public List<int> TagIDs
		{
			get
			{
				// For a new item the list is never rebuilt from the table, so tags added before
				// the first save stay in it.
				if (!m_bIsTagsLoaded && !IsBaseNew)
				{
					// Clearing first keeps a reload from duplicating entries.
					m_listTags.Clear();

					foreach (DataRow row in DataSet.Tables[CHILD_TAGS_TABLE_NAME].Rows)
					{
						m_listTags.Add(GetInteger("tag_id", row));
					}
					m_bIsTagsLoaded = true;
				}

				// Returns the live list. Whatever callers leave in it is what Update saves.
				return m_listTags;
			}
		}
		#endregion

		#region public overrides
		public override void Update()
		{
			// A new item's row joins the parent table first, which gives it its temporary negative
			// ID before any tag rows refer to it.
			if (IsBaseNew)
			{
				DataSet.Tables[PARENT_TABLE_NAME].Rows.Add(BaseDataRow);
			}

			// For a deleted script only the base update runs, and the tag list is not reconciled.
			if (BaseDataRow.RowState == DataRowState.Deleted)
			{
				base.Update();
				return;
			}

			// Remove the ones that wasnt in the list.
			foreach (DataRow row in DataSet.Tables[CHILD_TAGS_TABLE_NAME].Rows)
			{
				// Each existing tag row is deleted if its tag is missing from the list, and its ID
				// is then removed from the list. Example: rows {3,4} with list [4,5] delete row 3
				// and leave [5] to be added below.
				int iTmp = GetInteger("tag_id", row);
				if (!TagIDs.Contains(iTmp))
					row.Delete();

				// This step consumes the list, so after the loop it holds only tags that have no
				// row.
				TagIDs.Remove(iTmp);
			}

			// The remaining ones were not found in the table.
			foreach (int iTmp in TagIDs)
			{
				// This lookup relies on the child table's primary key being the script ID followed
				// by the tag ID.
				DataRow tagRow = DataSet.Tables[CHILD_TAGS_TABLE_NAME].Rows.Find(new object[] { this.ID, iTmp });

				if (tagRow == null)
				{
					// Create the new one
					tagRow = DataSet.Tables[CHILD_TAGS_TABLE_NAME].NewRow();
					SetInteger(tagRow, "tag_id", iTmp);
					// For a new script this is the temporary negative ID. The relation's cascade
					// carries the real ID to the row once the parent is saved.
					SetInteger(tagRow, "link_script_id", GetInteger("link_script_id"));
					DataSet.Tables[CHILD_TAGS_TABLE_NAME].Rows.Add(tagRow);
				}
			}

			base.Update();

			// The reconciliation emptied m_listTags, so it is flagged stale and rebuilt from the
			// table on next access.
			m_bIsTagsLoaded = false;
		}

		protected override void OnRowInserted(RowUpdatedEventArgs e)
		{
			// Only inserts into the parent table reach the base handler. Inserted tag rows are not
			// passed on.
			if (e.Row.Table.TableName == PARENT_TABLE_NAME)
			{
				base.OnRowInserted(e);
			}
		}

		public override string BOType
		{
			get
			{
				// Always null, and values assigned to it are ignored.
				return null;
			}
			set
			{
				// Intentionally left empty.
			}
		}

		public string GetApplicationType()
		{
			// Looks up bo_type for the current ApplicationID, so it needs a loaded or assigned
			// application first.
			string strSQL = string.Format("SELECT bo_type FROM applications WHERE application_id = {0}", this.ApplicationID);
			return Convert.ToString(this.ExecuteScalar(strSQL));
		}
		#endregion
	}
}
