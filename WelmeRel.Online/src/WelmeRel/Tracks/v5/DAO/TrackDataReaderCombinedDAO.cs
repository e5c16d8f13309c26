/*
 * Serves track data reads from two storages. Per-track-info queries ask TrackStorageInfo which
 * storage holds the track and forward to the matching DAO, while the owner query reads both
 * storages and merges the results. Both DAOs come from their own factories on first use and are
 * cached in fields. No SQL runs here; GetSqlCommand throws if the base class asks for one.
 */
using Privitix.DAO;
using WelmeRel.Tracks.DAO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeRel.Tracks.v5.DAO
{
    /// <summary>
    /// Uses old and new track storage, i.e. it selects the data from the correct DAO and.
    /// combine it.
    /// </summary>
    class TrackDataReaderCombinedDAO : DAOReaderBase, ITrackDataReaderDAOSQL
    {  
        private ITrackDataReaderDAOSQL m_Old;

        protected ITrackDataReaderDAOSQL OldDAO
        {
            get
            {
                // The ?? assignment calls the factory only once per instance; NewDAO follows the
                // same pattern.
                return m_Old ?? (m_Old = WelmeRel.Tracks.DAO.TrackDAOFactory.GetDAOFactory().GetTrackDataReaderDAO());
            }
        }

        private ITrackDataReaderDAOSQL m_New;

        protected ITrackDataReaderDAOSQL NewDAO
        {
            get
            {
                return m_New ?? (m_New = Tracks.v5.DAO.TrackDAOFactory.GetDAOFactory().GetTrackDataReaderDAO());
            }
        }

        protected override string GetSqlCommand()
        {
            throw new NotImplementedException("It should not execute SQL.");
        }

        /// <summary>
        /// Every per-track-info method routes on this result, so each track is read entirely from
        /// one storage.
        /// </summary>
        protected bool IsNewTrack(int iTrackInfo)
        {
            return TrackStorageInfo.IsNewStorageByInfo(iTrackInfo);
        }
        public IEnumerable<Privitix.Geo.TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, bool bValid)
        {
            if (IsNewTrack(iTrackInfoID))
                return this.NewDAO.GetTrackDataByTrackInfoId(iTrackInfoID, bValid);
            else return this.OldDAO.GetTrackDataByTrackInfoId(iTrackInfoID, bValid);
        }

        public IEnumerable<Privitix.Geo.TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoId, DateTime dtUtcStart, DateTime dtUtcEnd, long lStartIndex, long lEndIndex, bool bValid)
        {
            if (IsNewTrack(iTrackInfoId))
                return this.NewDAO.GetTrackDataByTrackInfoId(iTrackInfoId, dtUtcStart, dtUtcEnd, lStartIndex, lEndIndex, bValid);
            else return this.OldDAO.GetTrackDataByTrackInfoId(iTrackInfoId, dtUtcStart, dtUtcEnd, lStartIndex, lEndIndex, bValid);
        }

        public IEnumerable<Privitix.Geo.TrackPoint> GetTrackDataByOwner(int iOwner, bool bValid)
        {
            // An owner's data may span both storages, so both result sets are copied into one list
            // and sorted with TrackPoint.CompareTo to give a single order.
            List<Privitix.Geo.TrackPoint> combinedResults = new List<Privitix.Geo.TrackPoint>();
            combinedResults.AddRange(this.OldDAO.GetTrackDataByOwner(iOwner, bValid));
            combinedResults.AddRange(this.NewDAO.GetTrackDataByOwner(iOwner, bValid));

            // List.Sort is not stable, so points that compare equal can come out in any relative
            // order.
            combinedResults.Sort(delegate(Privitix.Geo.TrackPoint a, Privitix.Geo.TrackPoint b) { return a.CompareTo(b); });
            return combinedResults;
        }

        public IEnumerable<Privitix.Geo.TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoId, DateTime dtUtcStart, DateTime dtUtcEnd, bool bValid)
        {
            if (IsNewTrack(iTrackInfoId))
                return this.NewDAO.GetTrackDataByTrackInfoId(iTrackInfoId, dtUtcStart, dtUtcEnd, bValid);
            else return this.OldDAO.GetTrackDataByTrackInfoId(iTrackInfoId, dtUtcStart, dtUtcEnd, bValid);
        }
    }
}
