/*
 * Stages changes to existing v6 track points for a batch update of the track_data_v6 table. Add
 * fills a row from the original point and keys it by track and sequence number, both parsed from
 * the point's ID. It then marks the row as stored and writes the _mod columns from the modified
 * point, so the row ends up modified rather than new.
 */
using System;
using System.Data;

using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Online.PostProcessing.v6.DAO
{	
	public abstract class TrackDataModWriterDAOSQLV6 : DAOList, WelmeRel.Online.PostProcessing.DAO.ITrackDataModWriterDAOSQL
	{
		#region Constructors
        public TrackDataModWriterDAOSQLV6()
            : base("track_data_v6")
        {
            
            // Rows are identified by the pair of track_info_id and sequence_num; the DataTable
            // rejects a second row with the same pair.
            DataColumn[] colDTC = new DataColumn[2];

            colDTC[0] = base.DataSet.Tables[base.BaseTableName].Columns["track_info_id"];
            colDTC[1] = base.DataSet.Tables[base.BaseTableName].Columns["sequence_num"];

            base.DataSet.Tables[base.BaseTableName].PrimaryKey = colDTC;
        }
		#endregion

		#region Methods
        public void Add(TPModification tpMod, int iTrackInfoID, int iPostProcessorID)
		{
            DataRow newRow = BaseTable.NewRow();

            SetTrackPointV6(newRow, tpMod.OriginalTP);
            // The key columns come from the parsed ID. They are set after SetTrackPointV6 and
            // before Rows.Add, where the primary key is checked.
            TPKeyV6 key = TPKeyV6.ParseID(tpMod.OriginalTP.ID);
            base.SetInteger(newRow, "track_info_id", key.TrackInfoID);
            base.SetInteger(newRow, "sequence_num", key.Sequence);

            BaseTable.Rows.Add(newRow);
            // AcceptChanges marks the row Unchanged, so the edit below leaves it Modified. The
            // batch update then treats it as an update, not an insert.
            newRow.AcceptChanges();

            newRow.BeginEdit();

            TrackPoint modTP = tpMod.ModifiedTP;
            // With no position, the latitude and longitude _mod columns are not written.
            if (modTP.Position != null)
            {
                base.SetInteger(newRow, "latitude_mod", CoordinateToInt(modTP.Position.Latitude));
                base.SetInteger(newRow, "longitude_mod", CoordinateToInt(modTP.Position.Longitude));
            }

            // A missing velocity stores 0 for ground speed and heading.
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
            return strTableName == "track_data_v6";
        }
		#endregion
	}

    public class TrackDataModWriterMSSQLV6 : TrackDataModWriterDAOSQLV6
    {
        #region Methods
        protected override Type GetItemType()
        {
            throw new NotImplementedException("GetItemType() Not implemented");
        }
        #endregion
    }

    public class TrackDataModWriterMySQLV6 : TrackDataModWriterDAOSQLV6
    {
        #region Methods
        protected override Type GetItemType()
        {
            throw new NotImplementedException("GetItemType() Not implemented");
        }
        #endregion
    }
}
