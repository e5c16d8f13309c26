/*
 * Merges track points from the old and the new track storage. Each requested track info is routed
 * through TrackStorageInfo to the matching reader, and each reader is created on first use. The
 * points from all readers are sorted with TrackPoint.CompareTo, and the index window is applied
 * only to the merged list.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.DAO;
using Privitix.Geo;
using WelmeRel.Online.PostProcessing.DAO;
using WelmeRel.Tracks.v5;

namespace WelmeRel.Online.PostProcessing.v5.DAO
{
    public class TrackGateDataCombinedReaderDAOSQL : TrackGateDataReaderDAOSQL
    {
        #region DAO:s
        private TrackGateDataReaderDAOSQL m_DaoOld;
        private TrackGateDataReaderDAOSQL m_DaoNew;
        protected TrackGateDataReaderDAOSQL OldDAO
        {
            get
            {
                if (m_DaoOld == null)
                {
                    m_DaoOld = GateDAOFactory.GetDAOFactory().GetTrackGateDataReaderDAO();
                }
                return m_DaoOld;
            }
        }
        protected TrackGateDataReaderDAOSQL NewDAO
        {
            get
            {
                if (m_DaoNew == null)
                {
                    m_DaoNew = PostProcessingDAOFactory.GetDAOFactory().GetTrackGateDataReaderDAO();
                }
                return m_DaoNew;
            }
        }
        #endregion

        #region Readers

        protected bool IsNewTrackInfo(int iTrackInfoID)
        { return TrackStorageInfo.IsNewStorageByInfo(iTrackInfoID); }
        public override IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(
            int[] arrTrackInfoID,
            DateTime dtFrom,
            DateTime dtTo,
            long lStartIndex,
            long lStopIndex,
            bool bValid,
            int iPostProcessorID)
        {
            List<TrackPoint> res = new List<TrackPoint>();
            // Each track info gives its points up to the stop index; the start and stop indexes
            // are then applied to the merged result.
            foreach (int i in arrTrackInfoID)
            {
                // Kolla om det är gamla eller nya.
                TrackGateDataReaderDAOSQL dao = IsNewTrackInfo(i) ? NewDAO : OldDAO;

                res.AddRange(dao.GetTrackDataByTrackInfoId(new int[] { i }, dtFrom, dtTo,
                            0, lStopIndex, bValid, iPostProcessorID));
            }

            // Merging several track infos mixes their points, so the list is re-sorted by
            // TrackPoint order.
            res.Sort(delegate(TrackPoint a, TrackPoint b) { return a.CompareTo(b); });

            // lStopIndex acts as an exclusive end, cut down to the list size. With 12 points,
            // start 5 and stop 20, iStart is 5 and the count is 12 − 5 = 7, which returns points 5
            // to 11. A stop index below the start makes the count negative, and GetRange throws.
            int iStart = (int)Math.Min(lStartIndex, res.Count);
            return res.GetRange(iStart, (int)Math.Min(lStopIndex, res.Count) - iStart);
        }

        #endregion
    }
}
