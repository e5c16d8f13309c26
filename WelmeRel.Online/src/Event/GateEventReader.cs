using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Threading;
using Privitix.Nmea.Command;

using NLog;

using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Class for reading GateEvents.
    /// </summary>
    /// 
    
    [Obsolete]
    public class GateEventReader : BOReaderBase, ICache, IGateEventReader
    {
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        static GateEventReader m_ReaderSingleton = new GateEventReader();

        /// <summary>
        /// returns GateEventReader object
        /// </summary>
        /// <returns></returns>
        public static GateEventReader GetReader()
        {
           return m_ReaderSingleton;
        }


        /// <summary>
        /// clears singleton after inserting a series of events 
        /// </summary>
        public static void ClearSingleton()
        {
            // The lock only guards the swap; GetReader reads the field without it, so a caller may
            // still hold and use the previous instance.
            using (TimedLock.Lock(typeof(GateEventReader)))
            {
                // Replacing the instance drops any state the old reader's DAO held, which is how
                // the cache gets cleared.
                m_ReaderSingleton = new GateEventReader();
            }
        }

        public GateEventReader()
        {
            // The DAO property casts this object to GateEventReaderDAOSQL, so the factory must
            // return that type or every DAO access throws.
            this.DaoBaseObject = GateDAOFactory.GetDAOFactory().GetGateEventReaderDAO();
        }

        /// <summary>
        /// Get a list of pending event for user widh optional paging
        /// </summary>
        /// <param name="iUserIDs"></param>
        /// <param name="iEventExpressionEvaluator"></param>
        /// <param name="lStart"> Start position in the resulting pending event set</param>
        /// <param name="iCount">End position in the resulting pending event set</param>
        /// <returns></returns>
        /// 
        public IEnumerable<GateEvent> GetPendingEvents(IEnumerable<int> iUserIDs, int iEventExpressionEvaluator, long lStart, int iCount)
        {
            // Paging is passed straight to the DAO; this layer adds no checks on lStart or iCount.
            return this.DAO.GetPendingEvents(iUserIDs, iEventExpressionEvaluator, lStart, iCount);
        }

        /// <summary>
        /// Events of the users in the view from dtTimeStamp on.
        /// </summary>
        public IEnumerable<GateEvent> GetGateEvent(int iApplicationId, DateTime dtTimeStamp, int iViewID, long lngIndex, int iCount, bool bAscending)
        {
            foreach (View view in new ViewReader().GetByID(new int[] { iViewID }))
            {
                return this.DAO.GetGateEvent(iApplicationId, dtTimeStamp, new List<int>(new GateUserReader().GetUserIDInView(view)), lngIndex, iCount, bAscending);
            }
            return new List<GateEvent>();
        }

        public IEnumerable<GateEvent> GetGateEvent(int iApplicationId, long lStartIndex, int iCount, DateTime utcStart, DateTime utcEnd, int iEventExpressionEvaluatorID, bool bAscending)
        {
            return GetGateEvent(iApplicationId, lStartIndex, iCount, utcStart, utcEnd, iEventExpressionEvaluatorID, 0, bAscending);
        }

        /// <summary>
        /// Events of the rule whose span overlaps utcStart..utcEnd; user 0 means all users.
        /// </summary>
        public IEnumerable<GateEvent> GetGateEvent(int iApplicationId, long lStartIndex, int iCount, DateTime utcStart, DateTime utcEnd, int iEventExpressionEvaluatorID, int iUserID, bool bAscending)
        {
            return this.DAO.GetGateEvent(iApplicationId, lStartIndex, iCount, utcStart, utcEnd, iEventExpressionEvaluatorID, iUserID, bAscending);
        }

        [Obsolete("Use EventReader")]
        public IEnumerable<GateEvent> GetGateEventByIDs(IEnumerable<long> eventIDs, long lngIndex, int iCount)
        {
            EventReader reader = new EventReader();
            // Lazy iterator: nothing is read until enumeration, and lngIndex and iCount are
            // ignored.
            foreach (EventBag bag in reader.GetEvents(eventIDs))
            {
                yield return GateEvent.FromEvent(bag);
            }
        }

        /// <summary>
        /// Returns the DAO-layer
        /// </summary>
        protected GateEventReaderDAOSQL DAO
        {
            get
            {
                return (GateEventReaderDAOSQL)base.DaoBaseObject;
            }
        }

        /// <summary>
        /// Implements ICache.Clear()
        /// </summary>
        public void Clear()
        {
            GateEventReader.ClearSingleton();
        }

        /// <summary>
        /// Implements ICache.Remove()
        /// </summary>
        /// <param name="strKey"></param>
        public void Remove(string strKey)
        {
            // Any key clears the whole cache, because the singleton keeps no per-key entries.
            GateEventReader.ClearSingleton();
        }

    }
}
