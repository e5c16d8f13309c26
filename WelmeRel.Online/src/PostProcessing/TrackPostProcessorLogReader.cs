/*
 * Looks up tracks not yet processed by a given post-processor, either by track info IDs or by
 * users within a time range. Each query goes to a DAO obtained from the factory when the reader is
 * built.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.PostProcessing.DAO;
using WelmeRel.Online.DAO;
using Privitix.DAO;

namespace WelmeRel.Online.PostProcessing
{
    public class TrackPostProcessorLogReader : BOReaderBase
    {
        #region Constructor

        public TrackPostProcessorLogReader()
        {
            this.DaoBaseObject = GateDAOFactory.GetDAOFactory().GetTrackPostProcessorLogReaderDAO();
        }

        #endregion

        #region Content providers
        
        public IEnumerable<TrackInfoProcessBag> GetUnprocessedTrackInfoByID(IEnumerable<int> iArrTrackInfoID, int iPostProcessorID)
        {
            return m_DAO.GetUnprocessedTrackInfoByID(iArrTrackInfoID, iPostProcessorID);
        }



        /// <summary>
        /// Wraps the single user in a one-element array so both user queries go through the same
        /// DAO method.
        /// </summary>
        public IEnumerable<TrackInfoProcessBag> GetUnprocessedTrackInfoByUserID(int iUserID, DateTime dtFrom, DateTime dtTo, int iPostProcessorID)
        {
            return m_DAO.GetUnprocessedTrackInfoByUserID(new int[]{iUserID}, dtFrom, dtTo, iPostProcessorID);
        }



        public IEnumerable<TrackInfoProcessBag> GetUnprocessedTrackInfoByUserID(IEnumerable<int> iArrUserId, DateTime dtFrom, DateTime dtTo, int iPostProcessorID)
        {
            return m_DAO.GetUnprocessedTrackInfoByUserID(iArrUserId, dtFrom, dtTo, iPostProcessorID);
        }

        #endregion



        #region Properties

        /// <summary>
        /// Casts the stored DAO; a DAO of another type makes every query throw an invalid cast.
        /// </summary>
        private TrackPostProcessorLogReaderDAO m_DAO
        {
            get
            {
                return (TrackPostProcessorLogReaderDAO)this.DaoBaseObject;
            }
        }

        #endregion
    }
}
