/*
 * Stages changes to existing v5 track points for a batch update of the track_data_v5 table. Add
 * loads the original point into a row and marks it as already stored. It then overwrites the _mod
 * columns from the modified point, so the row ends up modified rather than new.
 */
using System;
using System.Data;

using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Online.PostProcessing.v5.DAO
{	
	public abstract class TrackDataModWriterDAOSQL : DAOList, WelmeRel.Online.PostProcessing.DAO.ITrackDataModWriterDAOSQL
	{
		#region Declarations
        bool m_bIsDataLoaded = false;
		#endregion

		#region Methods
        public TrackDataModWriterDAOSQL()
            : base("track_data_v5")
        {
            // The key lets rows be matched by track_data_id; the DataTable rejects a second row
            // with the same key value.
            base.DataSet.Tables[base.BaseTableName].PrimaryKey = new DataColumn[] 
                {base.DataSet.Tables[base.BaseTableName].Columns["track_data_id"]};
        }

        public void Add(TPModification tpMod, int iTrackInfoID, int iPostProcessorID)
		{
            DataRow newRow = BaseTable.NewRow();

            SetTrackPointv5(newRow, tpMod.OriginalTP);
            base.SetInteger(newRow, "track_info_id", iTrackInfoID);

            BaseTable.Rows.Add(newRow);
            // AcceptChanges turns the added row to Unchanged. The following edit then leaves it
            // Modified, so the batch update treats it as a change to an existing row rather than
            // an insert.
            newRow.AcceptChanges();

            newRow.BeginEdit();

            TrackPoint modTP = tpMod.ModifiedTP;
            // Without a position, the latitude and longitude _mod columns are not written here.
            if (modTP.Position != null)
            {
                base.SetInteger(newRow, "latitude_mod", CoordinateToInt(modTP.Position.Latitude));
                base.SetInteger(newRow, "longitude_mod", CoordinateToInt(modTP.Position.Longitude));
            }

            // A missing velocity stores 0 for both ground speed and heading.
            float gs = modTP.Velocity != null ? (float)modTP.Velocity.GroundSpeed : 0;
            float heading = modTP.Velocity != null ? (float)modTP.Velocity.Heading : 0;

            base.SetFloat(newRow, "ground_speed_mod", gs);
            base.SetFloat(newRow, "heading_mod", heading);
            base.SetBool(newRow, "valid_mod", modTP.Valid);

            base.SetBool(newRow, "deleted_mod", tpMod.Status == TPModificationStatus.Deleted);

            newRow.EndEdit();
		}

        protected override bool UpdateBatch(string strTableName)
        {
            return strTableName == "track_data_v5";
        }
		#endregion
	}

    public class TrackDataModWriterMSSQL : TrackDataModWriterDAOSQL
    {
        #region Methods
        protected override Type GetItemType()
        {
            throw new NotImplementedException("GetItemType() Not implemented");
        }
        #endregion
    }

    public class TrackDataModWriterMySQL : TrackDataModWriterDAOSQL
    {
        #region Methods
        protected override Type GetItemType()
        {
            throw new NotImplementedException("GetItemType() Not implemented");
        }
        #endregion
    }
}
