/*
 * Loads, edits and saves one gate view row with its tag rows, held as two DataSet tables joined by
 * the view_tags relation. A view is loaded by ID, or by ID within an application. The properties
 * read and write the view row, with length checks on name and description. TagIDs exposes the tag
 * rows as an editable list, and Update syncs that list back before the base class writes both
 * tables.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Online.Directory.DAO
{
    public class ViewWriterDAOSQL : DAOItem
    {
        private const string PARENT_TABLE_NAME = "gate_view";
        private const string CHILD_TAG_TABLE_NAME = "gate_view_tags";

        public ViewWriterDAOSQL() : base(PARENT_TABLE_NAME)
        {
            AddTable(CHILD_TAG_TABLE_NAME);
            // New views get keys -1, -2 and so on until the database assigns real ones.
            DataSet.Tables[PARENT_TABLE_NAME].Columns["gate_view_id"].AutoIncrement = true;
            DataSet.Tables[PARENT_TABLE_NAME].Columns["gate_view_id"].AutoIncrementSeed = -1;
            DataSet.Tables[PARENT_TABLE_NAME].Columns["gate_view_id"].AutoIncrementStep = -1;
            // Under ADO.NET's default foreign-key rule, this relation carries a change to a view's
            // gate_view_id over to its tag rows.
            DataSet.Relations.Add(
                "view_tags",
                DataSet.Tables[PARENT_TABLE_NAME].Columns["gate_view_id"],
                DataSet.Tables[CHILD_TAG_TABLE_NAME].Columns["gate_view_id"]);

        }
        /// <summary>
        /// Name of view (mandatory, 64 charachters max)
        /// </summary>
        public string Name
        {
            get
            {
                return GetString(PARENT_TABLE_NAME, "view_name");
            }
            set
            {
                if (value == null) throw new ArgumentException("Name of the view can not be null");
                // A name of exactly 64 characters is accepted; only 65 or more throw.
                if (value.Length > 64) throw new ArgumentException("Name of the view must be shorter than 64 characters");
                SetString(PARENT_TABLE_NAME, "view_name", value);
            }
        }

        /// <summary>
        /// The description of view (255 charachters max)
        /// </summary>
        public string Description
        {
            get
            {
                return GetString(PARENT_TABLE_NAME, "view_description");
            }
            set
            {
                // Null is allowed here, unlike Name. A 255-character text passes and 256
                // characters throw.
                if (value != null && value.Length > 255) throw new ArgumentException("Description of the view must be shorter than 255 characters");
                SetString(PARENT_TABLE_NAME, "view_description", value);
            }
        }

        /// <summary>
        /// ApplicationID of view (mandatory)
        /// </summary>
        public int ApplicationID
        {
            get
            {
                return GetInteger(PARENT_TABLE_NAME, "application_id");
            }
            set
            {
                SetInteger(PARENT_TABLE_NAME, "application_id", value);
            }
        }

        /// <summary>
        /// The status filter
        /// </summary>
        public GateUserNetStatus StatusFilter
        {
            get
            {
                GateUserNetStatus statusFilter =
                    GateUserNetStatus.Sending |
                    GateUserNetStatus.Connected |
                    GateUserNetStatus.Offline |
                    GateUserNetStatus.NeverBeenConnected;
                
                // A stored value of zero or below means no filter was chosen, so all four statuses
                // are returned. Any positive value is cast straight to the flags.
                int statusFromDB = GetInteger(PARENT_TABLE_NAME, "status_filter");
                if (statusFromDB > 0) statusFilter = (GateUserNetStatus)statusFromDB;

                return statusFilter;
            }
            set
            {
                SetInteger(PARENT_TABLE_NAME, "status_filter", (int)value);
            }
        }

        private bool m_bIsTagsLoaded = false;
        /// <summary>
        /// Tag cache, filled once per load. For a new view it starts empty, and callers add tag IDs
        /// to it before Update.
        /// </summary>
        private List<int> m_listTagIDs = new List<int>();
        /// <summary>
        /// Get TagIDs, Will load tags lazy
        /// </summary>
        public List<int> TagIDs
        {
            get
            {
                // A new view has no stored tags, so the list is returned just as the caller built
                // it.
                if (!m_bIsTagsLoaded && !IsBaseNew)
                {
                    m_listTagIDs.Clear();

                    foreach (DataRow dataRow in DataSet.Tables[CHILD_TAG_TABLE_NAME].Rows) // Tags are not many; add all in one we all have them
                        m_listTagIDs.Add(GetInteger("tag_id", dataRow));

                    m_bIsTagsLoaded = true;
                }
                return m_listTagIDs;
            }
        }

        public bool MatchAllTags
        {
            get { return GetBool(PARENT_TABLE_NAME, "match_all_tags"); }
            set { SetBool(PARENT_TABLE_NAME, "match_all_tags", value); }
        }



        public override void LoadByID(int iID)
        {
            m_bIsTagsLoaded = false; // Force reload of tags
            // Both tables are cleared first so that rows from a previously loaded view do not mix
            // with the new one.
            DataSet.Tables[CHILD_TAG_TABLE_NAME].Clear();
            DataSet.Tables[PARENT_TABLE_NAME].Clear();
            Fill("SELECT * FROM gate_view WHERE gate_view_id = " + iID, PARENT_TABLE_NAME);
            Fill("SELECT * FROM gate_view_tags WHERE gate_view_id = " + iID, CHILD_TAG_TABLE_NAME);
        }

        /// <summary>
        /// Reads a row if it belongs to supplied applicationID. Fails if not found. Also loads filter child rows (tags)
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="iID"></param>
        public virtual void LoadByApplicationAndID(int iApplicationID, int iID)
        {
            m_bIsTagsLoaded = false; // Force reload of tags
            DataSet.Tables[CHILD_TAG_TABLE_NAME].Clear();
            DataSet.Tables[PARENT_TABLE_NAME].Clear();
            Fill("SELECT * FROM gate_view WHERE gate_view_id = " + iID + " AND application_id = " + iApplicationID, PARENT_TABLE_NAME);
            // If no view matches both the ID and the application, the tag table stays empty.
            if (!IsBaseEmpty)
            {
                Fill("SELECT * FROM gate_view_tags WHERE gate_view_id = " + iID, CHILD_TAG_TABLE_NAME);
            }
        }


        public override void Update()
        {
            if (IsBaseNew)
            {
                DataSet.Tables[PARENT_TABLE_NAME].Rows.Add(BaseDataRow);
            }

            if (BaseDataRow.RowState == DataRowState.Deleted) // So no problem to delete childless rows.
            {
                base.Update();
                return;
            }
            
            // Tag filters
            foreach (DataRow fieldRow in DataSet.Tables[CHILD_TAG_TABLE_NAME].Rows)
            {
                // A stored tag that is still in TagIDs is kept and taken out of the list; all
                // others are deleted. The list therefore ends with only the tags that need new
                // rows. Example: rows 3 and 4 with TagIDs 4 and 9 delete 3, keep 4 and leave 9.
                int iTagID = GetInteger("tag_id", fieldRow);
                if (!TagIDs.Contains(iTagID)) // Deleted rows exist too
                {
                    fieldRow.Delete();
                }
                TagIDs.Remove(iTagID);
            }
            foreach (int iTagID in TagIDs)
            {
                // Looks up the tag table by the pair (view ID, tag ID) and adds a row only when
                // none exists.
                if (DataSet.Tables[CHILD_TAG_TABLE_NAME].Rows.Find(new object[] { ID, iTagID }) == null)
                {
                    DataRow fieldRow = DataSet.Tables[CHILD_TAG_TABLE_NAME].NewRow();
                    // For a new view this is still the negative temporary key.
                    SetInteger(fieldRow, "gate_view_id", GetInteger(PARENT_TABLE_NAME, "gate_view_id"));
                    SetInteger(fieldRow, "tag_id", iTagID);

                    DataSet.Tables[CHILD_TAG_TABLE_NAME].Rows.Add(fieldRow);
                }
            }

            base.Update();
            // The sync emptied TagIDs, so the flag is cleared and the next read rebuilds the list
            // from the tag table.
            m_bIsTagsLoaded = false; // Force update read from database
        }

        /// <summary>
        /// The base insert handling runs only for the view row; inserted tag rows skip it.
        /// </summary>
        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            if (e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                base.OnRowInserted(e);
            }
        }
    }
}
