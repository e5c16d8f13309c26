/*
 * Buffers track_info_mod rows, one per track id and post processor id, in the base DAOList table
 * and writes them out with Update. Add overwrites a matching row already held in BaseTable, or
 * else appends a new row with a negative temporary key. LoadByTrackInfo fills the table with the
 * stored row for one pair and turns it into a TrackInfoBag. Add searches only rows already in
 * memory, so a pair not loaded or added earlier gets a new row.
 */
using System.Data;
using Privitix.DAO;
using Privitix.Geo;
using WelmeRel.Tracks;

namespace WelmeRel.Online.PostProcessing.DAO
{
    public abstract class TrackInfoModWriterDAOSQL : DAOList
    {
        #region Fields
        /// <summary>
        /// Temporary keys for new rows count down from -1: the first new row gets -1, the next -2.
        /// This keeps the keys of unsaved rows distinct from each other.
        /// </summary>
        int m_iTempID = -1;
        #endregion Fields
        
        #region Constructors
		public TrackInfoModWriterDAOSQL()
            : base("track_info_mod")
		{
		}
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Finds the row by a linear scan over BaseTable for the same track id and post processor
        /// id, so repeated calls for one pair update a single row.
        /// </summary>
        public virtual void Add(TrackInfoBag tiBag, int iPostProcessorID)
        {
            DataRow row = null;
            int iTrackInfoID = tiBag.ID;
            
            // Search for exisisting row.
            foreach (DataRow r in BaseTable.Rows)
            {
                // The check reads the values of the loop row r.
                if (GetInteger("track_info_id", r) == iTrackInfoID && GetInteger("post_processor_id", r) == iPostProcessorID)
                {
                    row = r;
                    break;
                }
            }

            bool bNewRow = false;
            // No match means a new row, which is added to the table only after its fields are set.
            if (row == null)
            {
                row = BaseTable.NewRow();
                bNewRow = true;
            }

            // Set the fields in the row.
            SetString(row, "name", tiBag.Name);
            SetString(row, "description", tiBag.Description);
            SetInteger(row, "owner_id", tiBag.OwnerId);
            SetString(row, "track_category_id", tiBag.TrackCategoryID);
            SetBoundingBox(row, tiBag.BoundingBox);
            SetDouble(row, "total_distance", tiBag.TotalDistance);
            SetInteger(row, "track_info_id", tiBag.ID);
            SetInteger(row, "post_processor_id", iPostProcessorID);

            // Start and end positions are written only when present. On an existing row, an empty
            // position in the bag leaves the old values in place.
            if (!Position.IsNullOrEmpty(tiBag.StartPosition))
            {
                SetDouble(row, "start_latitude", tiBag.StartPosition.Latitude);
                SetDouble(row, "start_longitude", tiBag.StartPosition.Longitude);
            }
            if (!Position.IsNullOrEmpty(tiBag.EndPosition))
            {
                SetDouble(row, "end_latitude", tiBag.EndPosition.Latitude);
                SetDouble(row, "end_longitude", tiBag.EndPosition.Longitude);
            }

            // Only new rows get a temporary key; existing rows keep their key.
            if (bNewRow)
            {
                SetInteger(row, "track_info_mod_id", m_iTempID--);
                BaseTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// The ids are concatenated into the SQL as integers.
        /// </summary>
        public TrackInfoBag LoadByTrackInfo(int iTrackInfoID, int iPostProcessorID)
        {
            string strSQL = "SELECT * FROM track_info_mod WHERE track_info_id = " + iTrackInfoID + " AND post_processor_id = " + iPostProcessorID;
            Fill(strSQL);

            // With no stored row, an empty TrackInfoBag from the parameterless constructor is
            // returned. The 0 arguments are passed as constants.
            if (Count > 0)
            {
                return new TrackInfoBag(
                    GetInteger("track_info_id"),
                    GetInteger("owner_id"),
                    GetString("track_category_id"),
                    GetString("name"),
                    GetString("description"),
                    GetDouble("total_distance"),
                    0,
                    GetBoundingBox(),
                    new Position(GetDouble("start_longitude"), GetDouble("start_latitude")),
                    new Position(GetDouble("end_longitude"), GetDouble("end_latitude")),
                    0
                    );
            }

            return new TrackInfoBag();
        }

        // Store the items to the database. Overrides DAOBase.Update()
        public override void Update()
        {
            base.Update();
        }
        #endregion Methods
    }
}
