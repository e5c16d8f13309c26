using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using Privitix.Geo;
using WelmeRel.Online.Directory;
using Privitix.DAO;

namespace WelmeRel.Online.Geofence.DAO
{
    /// <summary>
    /// The base DAO class for a geofence.
    /// </summary>
    public abstract class GeofenceDAOSQL : DAOItem
    {
        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public GeofenceDAOSQL() : this(false)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bPooled">if true then DAO will return itself to the pool when disposed</param>
        public GeofenceDAOSQL(bool bPooled) : base(TABLE_NAME, bPooled)
        {
            // The tag link table is registered alongside the base table so that the "tag_rel"
            // relation added in OnDataSetCreated can find both tables.
            AddTable(TAG_LINK_TABLE);
        }

        /// <summary>
        /// Called when the <see cref="DataSet"/> is created.
        /// </summary>
        /// <param name="ds">The created <see cref="DataSet"/></param>
        protected override void OnDataSetCreated(DataSet ds)
        {
            base.OnDataSetCreated(ds);

            // Setup an autoincrement column in the datatable
            ds.Tables[TABLE_NAME].Columns["geofence_id"].AutoIncrement = true;
            // Seed and step of -1 give unsaved rows temporary ids -1, -2, -3 and so on, which
            // cannot collide with positive ids already stored in the database.
            ds.Tables[TABLE_NAME].Columns["geofence_id"].AutoIncrementSeed = -1;
            ds.Tables[TABLE_NAME].Columns["geofence_id"].AutoIncrementStep = -1;

            // Create a geofence_id - tag_id relation
            ds.Relations.Add("tag_rel", ds.Tables[TABLE_NAME].Columns["geofence_id"], ds.Tables[TAG_LINK_TABLE].Columns["geofence_id"]);
        }

        /// <summary>
        /// A disabling of the DataSet Pooling.
        /// </summary>
        protected override bool DisablePoolingOnDataSetAccess
        {
            // Returning true turns off DataSet pooling whenever the DataSet is accessed.
            get { return true; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The Name of the Geofence.
        /// </summary>
        public string Name
        {
            get { return GetString(TABLE_NAME, "geofence_name"); }
            set { SetString(TABLE_NAME, "geofence_name", value); }
        }

        /// <summary>
        /// The description.
        /// </summary>
        public string Description
        {
            get { return GetString(TABLE_NAME, "geofence_description"); }
            set { SetString(TABLE_NAME, "geofence_description", value); }
        }

        /// <summary>
        /// The ApplicationID of the geofence.
        /// </summary>
        public int ApplicationID
        {
            get
            {
                return GetInteger(TABLE_NAME, "application_id");
            }
            set
            {
                SetInteger(TABLE_NAME, "application_id", value);
            }
        }

        /// <summary>
        /// The tags associated with the geofence.
        /// </summary>
        public List<GeofenceTag> Tags
        {
            get
            {
                // Tags are read from the database only on first access; after that the cached list
                // is returned, including any edits made to it, until LoadByID or Update clears the
                // flag.
                if (m_bIsTagsLoaded == false)
                {
                    GeofenceTagReader dao = new GeofenceTagReader();
                    m_listTags = dao.GetGeofenceTags(ID);
                }

                m_bIsTagsLoaded = true;

                return m_listTags;
            }
        }

        /// <summary>
        /// The bounding box of the geofence.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get { return GetBoundingBox(); }
            set { SetBoundingBox(value); }
        }
        #endregion

        /// <summary>
        /// Loads the geofence given the id.
        /// </summary>
        /// <param name="iID">the geofence id.</param>
        public override void LoadByID(int iID)
        {
            // "Reset" the members that were loaded in the lazy evaluation:
            m_bIsTagsLoaded = false;

            // The flag is cleared before Reset and Fill so that the next Tags access reads the
            // tags of the newly loaded geofence instead of the previous one.
            Reset();

            // Load the base geofence
            Fill("SELECT * FROM geofence WHERE geofence_id = " + iID, TABLE_NAME);
            if (IsBaseEmpty == true)
                throw new GeofenceNotFoundException("The Geofence was not found.");

            // If no child row exists for this geofence, one is created with the same geofence_id,
            // so that later updates to the child table have a row to write into.
            if (IsDerivedTableEmpty(ChildTableName) == true)
                SetInteger(ChildTableName, "geofence_id", ID);
        }

        /// <summary>
        /// When a table is loaded.
        /// </summary>
        /// <param name="tableName">The table that was loaded</param>
        protected override void OnLoaded(string tableName)
        {
            base.OnLoaded(tableName);

            // The child table is filled only after the base table has loaded, because the query
            // needs the ID taken from the base row.
            if (tableName == TABLE_NAME)
            {
                // Load the "derived" class too.
                Fill("SELECT * FROM " + ChildTableName + " WHERE geofence_id = " + ID, ChildTableName);
            }
        }

        /// <summary>
        /// Called when a new row has been inserted to the database
        /// </summary>
        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            // Only inserts into the base table are handled. Child and link rows fall through
            // without calling the base handler.
            if (e.Row.Table.TableName == BaseTableName)
            {
                base.OnRowInserted(e);
                // After the base table has been inserted, add the row
                // to the derived table.
                SetInteger(ChildTableName, "geofence_id", ID);
            }
        }

        /// <summary>
        /// Updates the geofence to the database.
        /// </summary>
        public override void Update()
        {
            // don't insert yet
            if (IsBaseNew == true)
                DataSet.Tables[TABLE_NAME].Rows.Add(BaseDataRow);

            // Tag links are synchronised only when Tags has been read, so a geofence whose tags
            // were never touched keeps its links unchanged.
            if (m_bIsTagsLoaded == true)
            {
                // The link table is cleared and refilled so the comparison works against the rows
                // currently stored, not against stale cached rows.
                DataSet.Tables[TAG_LINK_TABLE].Clear();
                Fill("SELECT * FROM tag_geofences WHERE geofence_id = " + ID ,TAG_LINK_TABLE);
                foreach (DataRow dr in DataSet.Tables[TAG_LINK_TABLE].Rows)
                {
                    int iChildID = base.GetInteger("tag_id",dr);
                    if (m_listTags.Find(delegate(GeofenceTag gf) { return gf.ID == iChildID; }) == null)
                    {
                        dr.Delete();
                    }
                    // Tags that already have a link are removed from the cached list, so the
                    // following loop adds rows only for new tags. This modifies the list that Tags
                    // returned to callers.
                    m_listTags.RemoveAll(delegate(GeofenceTag gf) { return gf.ID == iChildID; });
                }
                foreach (GeofenceTag gf in m_listTags)
                {
                    // An ID of 0 means the tag has not been saved yet, so it cannot be linked.
                    if (gf.ID == 0) //only apply tag if it is saved
                        continue;
                    // Find takes the key values in the order tag_id, geofence_id, which must match
                    // the primary key order of the link table.
                    if(DataSet.Tables[TAG_LINK_TABLE].Rows.Find(new object[]{gf.ID, ID}) == null)
                    {
                        DataRow tagLink = DataSet.Tables[TAG_LINK_TABLE].NewRow();
                        SetInteger(tagLink, "tag_id", gf.ID);
                        SetInteger(tagLink, "geofence_id", GetInteger(TABLE_NAME,"geofence_id"));
                        SetUtcDateTimeWithMilliseconds(tagLink, "server_time_stamp", "server_time_stamp_ms", DateTime.UtcNow);
                        DataSet.Tables[TAG_LINK_TABLE].Rows.Add(tagLink);
                    }
                }
                // After this update the cached list is incomplete because matched tags were
                // removed, so the flag is reset to force a reload on the next access.
                m_bIsTagsLoaded = false;
            }

            // When the base row is marked deleted, its tag links are deleted directly with SQL
            // before base.Update runs.
            if (BaseDataRow.RowState == DataRowState.Deleted)
            {
                string query = "DELETE FROM tag_geofences WHERE geofence_id = " + ID;
                ExecuteNonQuery(query);
            }
            base.Update();
        }

        /// <summary>
        /// Removes a geofence from the database.
        /// </summary>
        public override void Remove()
        {
            base.Remove();
            // New rows are cleared after removal so that a later Update does not insert them
            // again.
            NewDataRows.Clear();
        }


        /// <summary>
        /// The name of the parent database table.
        /// </summary>
        private const string TABLE_NAME = "geofence";

        /// <summary>
        /// The name of the tag_link database table.
        /// </summary>
        private const string TAG_LINK_TABLE = "tag_geofences";

        /// <summary>
        /// Set to true when the tags from the database has been loaded.
        /// </summary>
        private bool m_bIsTagsLoaded = false;

        /// <summary>
        /// The tags associated with the geofence
        /// </summary>
        private List<GeofenceTag> m_listTags = new List<GeofenceTag>();

        /// <summary>
        /// The name of the child (derived) geofence table.
        /// </summary>
        protected abstract string ChildTableName { get; }

        /// <summary>
        /// Handles loading of tags.
        /// </summary>
        private class GeofenceTagReader : DAOReaderBase
        {
            /// <summary>
            /// Get the Tags that a geofence have
            /// </summary>
            /// <param name="iID">the geofence id</param>
            /// <returns>a list of geofence tags</returns>
            public List<GeofenceTag> GetGeofenceTags(int iID)
            {
                List<GeofenceTag> lstGeofenceTags = new List<GeofenceTag>();
                // The self-join selects every tag linked to this geofence and returns all link
                // rows of each of those tags, so each GeofenceTag lists every geofence that uses
                // it. Ordering by tag_id keeps the rows of one tag together.
                m_strSQL = "SELECT t.*, tg.* FROM tag t " +
                       "JOIN tag_geofences tg ON tg.tag_id = t.tag_id " +
                       "JOIN (SELECT * from tag_geofences gf2) tg2 ON tg2.tag_id = tg.tag_id " +
                       "WHERE tg2.geofence_id = " + iID + " ORDER BY tg.tag_id";

                int iTagID = 0;
                string strTagName = string.Empty;
                string strTagDescription = string.Empty;
                int iApplicationID = 0;
                List<int> lstTagIDs = new List<int>();
                bool bUseInGeocoding = true;

                foreach (IDataReader dr in Execute())
                {
                    // An iTagID of 0 means no tag has been read yet. This relies on real tag ids
                    // never being 0.
                    if (iTagID == 0)
                    {
                        iTagID = base.GetInteger("tag_id");
                        strTagName = base.GetString("tag_name");
                        strTagDescription = base.GetString("tag_description");
                        iApplicationID = base.GetInteger("application_id");
                        bUseInGeocoding = base.GetBool("use_in_geocoding");
                    }
                    else if (iTagID != base.GetInteger("tag_id"))
                    {
                        // When tag_id changes, the previous tag is finished. Passing lstTagIDs and
                        // then clearing it only works if GeofenceTag copies the list it is given.
                        lstGeofenceTags.Add(new GeofenceTag(iTagID, strTagName, strTagDescription, iApplicationID, lstTagIDs, bUseInGeocoding));
                        lstTagIDs.Clear();
                        iTagID = base.GetInteger("tag_id");
                        strTagName = base.GetString("tag_name");
                        strTagDescription = base.GetString("tag_description");
                        iApplicationID = base.GetInteger("application_id");
                        bUseInGeocoding = base.GetBool("use_in_geocoding");
                    }
                    int iGeoference = base.GetInteger("geofence_id");
                    // This skips zero and duplicate geofence ids, since the join can return the
                    // same link more than once.
                    if (iGeoference != 0 && lstTagIDs.Contains(iGeoference) == false)
                        lstTagIDs.Add(iGeoference);

                }
                // The last tag is never closed by a change of tag_id inside the loop, so it is
                // added here. When no rows are returned, the result is an empty list.
                if (iTagID != 0)
                {
                    lstGeofenceTags.Add(new GeofenceTag(iTagID, strTagName, strTagDescription, iApplicationID, lstTagIDs, bUseInGeocoding));
                }
                return lstGeofenceTags;
            }

            protected override string GetSqlCommand()
            {
                return m_strSQL;
            }

            private String m_strSQL = null;
        }


    }
}
