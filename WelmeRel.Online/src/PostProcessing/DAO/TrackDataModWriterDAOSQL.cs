/*
 * Stages track point modifications as new track_data_mod rows for a batch update, and reads track
 * points for several tracks that may be stored in different formats. The writer adds one row per
 * Add call, filled from the modified point; its two database subclasses add nothing to it. The
 * combined reader looks up each track's storage version and queries that track through the reader
 * for its version. It then merges, sorts and slices the results into one index window.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Online.PostProcessing.DAO
{	
	public abstract class TrackDataModWriterDAOSQL : DAOList, ITrackDataModWriterDAOSQL
	{
		#region Declarations
		/// <summary>
		/// Decremented on each Add, so staged rows in one instance get keys -1, -2, -3 and so on.
		/// </summary>
		private long m_longTempID = -1;
		#endregion

		#region Constructors
        public TrackDataModWriterDAOSQL()
            : base("track_data_mod")
        {
        }
		#endregion

		#region Methods		

        public void Add(TPModification tpMod, int iTrackInfoID, int iPostProcessorID)
		{
            DataRow newRow = BaseTable.NewRow();
            newRow["track_data_mod_id"] = m_longTempID--;

            SetTrackPoint(newRow, tpMod.ModifiedTP);
            base.SetInteger(newRow, "track_info_id", iTrackInfoID);
            base.SetInteger(newRow, "post_processor_id", iPostProcessorID);
            // Only the Deleted status sets the flag; any other status stores false.
            base.SetBool(newRow, "deleted", tpMod.Status == TPModificationStatus.Deleted);

            BaseTable.Rows.Add(newRow);
		}

        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
        }

        protected override bool UpdateBatch(string strTableName)
        {
            // Batch updates apply only to the track_data_mod table.
            return strTableName == "track_data_mod";
        }
		#endregion
	}

    public class TrackDataModDAOMSSQL : TrackDataModWriterDAOSQL
    {
        #region Methods
        protected override Type GetItemType()
        {
            throw new NotImplementedException("GetItemType() Not implemented");
        }
        #endregion
    }

    public class TrackDataModDAOMySQL : TrackDataModWriterDAOSQL
    {
        #region Methods
        protected override Type GetItemType()
        {
            throw new NotImplementedException("GetItemType() Not implemented");
        }
        #endregion
    }

    public class TrackGateDataCombinedReaderDAOSQL : TrackGateDataReaderDAOSQL
    {
        #region Declarations
        private TrackGateDataReaderDAOSQL m_DaoOld;
        private TrackGateDataReaderDAOSQL m_DaoV5;
        private TrackGateDataReaderDAOSQL m_DaoV6;
        #endregion

        #region Properties
        /// <summary>
        /// Each version's reader is fetched from its factory on first use and kept in its field, so
        /// later calls reuse it.
        /// </summary>
        protected TrackGateDataReaderDAOSQL OldDAO
        {
            get { return m_DaoOld = m_DaoOld ?? WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetTrackGateDataReaderDAO(); }
        }

        protected TrackGateDataReaderDAOSQL V5DAO
        {
            get { return m_DaoV5 = m_DaoV5 ?? WelmeRel.Online.PostProcessing.v5.DAO.PostProcessingDAOFactory.GetDAOFactory().GetTrackGateDataReaderDAO(); }
        }

        protected TrackGateDataReaderDAOSQL V6DAO
        {
            get { return m_DaoV6 = m_DaoV6 ?? WelmeRel.Online.PostProcessing.v6.DAO.PostProcessingDAOFactoryV6.GetDAOFactory().GetTrackGateDataReaderDAO(); }
        }
        #endregion

        #region Methods
        protected TrackGateDataReaderDAOSQL GetDAOByTrack(int iTrackInfo)
        {
            // Any version other than V6, V5 or Old throws, so every queried track needs a known
            // version.
            WelmeRel.Online.Track.DAO.TrackVersion trackVersion = WelmeRel.Tracks.v5.TrackStorageInfo.GetTrackVersion(iTrackInfo);

            if (trackVersion == Track.DAO.TrackVersion.V6)
                return V6DAO;
            if (trackVersion == Track.DAO.TrackVersion.V5)
                return V5DAO;
            if (trackVersion == Track.DAO.TrackVersion.Old)
                return OldDAO;

            throw new InvalidOperationException("Unknown track version: " + trackVersion);
        }

        public override IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int[] arrTrackInfoID, DateTime dtFrom, DateTime dtTo, 
            long lStartIndex, long lStopIndex, bool bValid, int iPostProcessorID)
        {   
            List<TrackPoint> lst = new List<TrackPoint>();

            // Each track is queried on its own for its points up to the stop index; the start and
            // stop index window is then applied to the merged list.
            foreach (int iTrackInfoId in arrTrackInfoID)
                lst.AddRange(GetDAOByTrack(iTrackInfoId).GetTrackDataByTrackInfoId(new int[] { iTrackInfoId }, dtFrom, dtTo, 0, lStopIndex, bValid, iPostProcessorID));

            // Points from different tracks are interleaved by TrackPoint.CompareTo before the
            // window is cut.
            lst.Sort(delegate(TrackPoint a, TrackPoint b) { return a.CompareTo(b); });

            // Both bounds are clamped to the list size. For example, tracks returning 3 and 4
            // points with start 2 and stop 5 give 7 points, iStart 2 and a count of min(5,7)-2 =
            // 3, so points 2 to 4 come back.
            int iStart = (int)Math.Min(lStartIndex, lst.Count);
            return lst.GetRange(iStart, (int)Math.Min(lStopIndex, lst.Count) - iStart);
        }
        #endregion
    }
}
