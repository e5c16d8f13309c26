/*
 * Serves track points by choosing, per track, the reader DAO for that track's storage version
 * (old, v5 or v6), and merges all three when reading by owner. Each version's DAO is created on
 * first use through its factory and then cached for the life of this object. Per-track methods
 * hand back the chosen DAO's result unchanged, while the owner query collects all three results
 * into one sorted list.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Geo;
using WelmeRel.Tracks.v5.DAO;
using WelmeRel.Tracks.v6.DAO;
using WelmeRel.Online.Track.DAO;

namespace WelmeRel.Tracks.DAO
{
    ///<summary>
    ///Returns TrackPoints from the DAO matching the track version
    ///</summary>
    internal class TrackDataReaderCombinedDAO : DAOReaderBase, ITrackDataReaderDAOSQL
    {
        /// <summary>
        /// Null until OldDAO is first read; m_v5 and m_v6 follow the same pattern.
        /// </summary>
        private ITrackDataReaderDAOSQL m_Old;
        protected ITrackDataReaderDAOSQL OldDAO
        {
            get
            {
                if ( m_Old == null )
                    m_Old = TrackDAOFactory.GetDAOFactory().GetTrackDataReaderDAO();
                return m_Old;
            }
        }

        private ITrackDataReaderDAOSQL m_v5;
        protected ITrackDataReaderDAOSQL V5DAO
        {
            get
            {
                if ( m_v5 == null )
                    m_v5 = WelmeRel.Tracks.v5.DAO.TrackDAOFactory.GetDAOFactory().GetTrackDataReaderDAO();
                return m_v5;
            }
        }

        private ITrackDataReaderDAOSQL m_v6;
        protected ITrackDataReaderDAOSQL V6DAO
        {
            get
            {
                if ( m_v6 == null )
                    m_v6 = WelmeRel.Tracks.v6.DAO.TrackDAOFactoryV6.GetDAOFactory().GetTrackDataReaderDAO();
                return m_v6;
            }
        }

        protected override string GetSqlCommand()
        {
            // This class never runs SQL itself; every query is delegated to a version DAO, so any
            // call that reaches this method throws.
            throw new NotImplementedException( "It should not execute SQL." );
        }

        protected ITrackDataReaderDAOSQL GetDAO( int iTrackInfo )
        {
            // The version is looked up on every call and nothing is cached per track; any version
            // other than the three known ones throws InvalidOperationException.
            TrackVersion version = WelmeRel.Tracks.v5.TrackStorageInfo.GetTrackVersion( iTrackInfo );
            if ( version == TrackVersion.V6 )
                return V6DAO;
            if ( version == TrackVersion.V5 )
                return V5DAO;
            else if ( version == TrackVersion.Old )
                return OldDAO;
            else throw new InvalidOperationException( "Unknown track version" );
        }
            
        #region ITrackDataReaderDAO Members

        /// <summary>
        /// Get the trackdata of a track
        /// </summary>
        /// <param name="iTrackInfoID"></param>
        /// <param name="bValid"></param>
        /// <returns></returns>
        public IEnumerable<TrackPoint> GetTrackDataByTrackInfoId( int iTrackInfoID, bool bValid )
        {
            return GetDAO( iTrackInfoID ).GetTrackDataByTrackInfoId( iTrackInfoID, bValid );
        }

        /// <summary>
        /// Get track data between a time interval
        /// </summary>
        /// <param name="iTrackInfoId"></param>
        /// <param name="dtUtcStart"></param>
        /// <param name="dtUtcEnd"></param>
        /// <param name="bValid"></param>
        /// <returns></returns>
        public IEnumerable<TrackPoint> GetTrackDataByTrackInfoId( int iTrackInfoId, DateTime dtUtcStart, DateTime dtUtcEnd, long lStartIndex, long lEndIndex, bool bValid )
        {
            return GetDAO( iTrackInfoId ).GetTrackDataByTrackInfoId( iTrackInfoId, dtUtcStart, dtUtcEnd, lStartIndex, lEndIndex, bValid );
        }

        public IEnumerable<TrackPoint> GetTrackDataByOwner( int iOwner, bool bValid )
        {
            List<TrackPoint> rst = new List<TrackPoint>();
            // Unlike the per-track methods, this reads all three stores eagerly, so every point is
            // in memory before returning; List.Sort is not stable, so points that CompareTo
            // reports as equal may come out in any relative order.
            rst.AddRange( OldDAO.GetTrackDataByOwner( iOwner, bValid ) );
            rst.AddRange( V5DAO.GetTrackDataByOwner( iOwner, bValid ) );
            rst.AddRange( V6DAO.GetTrackDataByOwner( iOwner, bValid ) );
            rst.Sort( ( a, b ) => a.CompareTo( b ) );
            return rst;
        }

        public IEnumerable<TrackPoint> GetTrackDataByTrackInfoId( int iTrackInfoId, DateTime dtUtcStart, DateTime dtUtcEnd, bool bValid )
        {
            return GetDAO( iTrackInfoId ).GetTrackDataByTrackInfoId( iTrackInfoId, dtUtcStart, dtUtcEnd, bValid );
        }

        #endregion
    }
}
