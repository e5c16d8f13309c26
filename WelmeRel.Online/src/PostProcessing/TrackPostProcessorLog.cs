/*
 * Gives each post-processor ID one shared log object that records which tracks have been started
 * and finished. GetTrackPostProcessorLog creates the object on first request and caches it for the
 * life of the process. Each log method locks the DAO object, so calls on the same log run one at a
 * time, then forwards to the DAO.
 */
using System.Collections.Generic;
using WelmeRel.Online.DAO;
using Privitix.Threading;
using WelmeRel.Online.PostProcessing.DAO;
using Privitix.DAO;

namespace WelmeRel.Online.PostProcessing
{
    class TrackPostProcessorLog : BOBase
    {
        #region Static members

        static Dictionary<int, TrackPostProcessorLog> m_cachedTrackPostProcessors = new Dictionary<int, TrackPostProcessorLog>();
        
        /// <summary>
        /// The whole lookup and insert run under the dictionary lock, so two callers asking for the
        /// same ID get the same instance.
        /// </summary>
        internal static TrackPostProcessorLog GetTrackPostProcessorLog(int iPostProcId)
        {
            using (TimedLock lck = TimedLock.Lock(m_cachedTrackPostProcessors))
            {
                if (m_cachedTrackPostProcessors.ContainsKey(iPostProcId))
                {
                    return m_cachedTrackPostProcessors[iPostProcId];
                }
                else
                {
                    m_cachedTrackPostProcessors[iPostProcId] = new TrackPostProcessorLog(iPostProcId);
                    return m_cachedTrackPostProcessors[iPostProcId];
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Private, so instances come only through GetTrackPostProcessorLog.
        /// </summary>
        private TrackPostProcessorLog(int iPostProcId)
        {
            this.SetDaoObject(GateDAOFactory.GetDAOFactory().GetTrackPostProcessorLogDAO(iPostProcId));    
        }

        #endregion



        #region Public methods

        internal virtual bool IsTrackInfoProcessed(TrackInfoProcessBag tipBag)
        {
            using (TimedLock lck = TimedLock.Lock(this.DaoBaseObject))
                return DAO.IsTrackInfoProcessed(tipBag);
        }



        internal virtual void WriteStartProcessingEntry(TrackInfoProcessBag tipBag)
        {
            using (TimedLock lck = TimedLock.Lock(this.DaoBaseObject))
                DAO.WriteStartProcessingEntry(tipBag);
        }



        internal virtual void WriteEndProcessingEntry(TrackInfoProcessBag tipBag)
        {
            using (TimedLock lck = TimedLock.Lock(this.DaoBaseObject))
                DAO.WriteEndProcessingEntry(tipBag);
        }



        /// <summary>
        /// Only the track info ID is passed on, not the rest of the bag.
        /// </summary>
        internal virtual void RemoveTrackInfoEntry(TrackInfoProcessBag tipBag)
        {
            using (TimedLock lck = TimedLock.Lock(this.DaoBaseObject))
                DAO.RemoveTrackInfoEntry(tipBag.TrackInfoBag.ID);
        }



        #endregion



        #region Properties

        /// <summary>
        /// The factory's DAO must be a TrackPostProcessorLogDAOSQL, or every method throws an
        /// invalid cast.
        /// </summary>
        protected virtual TrackPostProcessorLogDAOSQL DAO
        {
            get
            {
                return (TrackPostProcessorLogDAOSQL)this.DaoBaseObject;
            }
        }

        #endregion
    }

}
