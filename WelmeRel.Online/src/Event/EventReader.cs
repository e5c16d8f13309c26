/*
 * Query front end for stored events: every method forwards its arguments to an EventReaderDAOSQL
 * and returns the DAO result unchanged. The DAO is taken from the DAO factory on first use and
 * cached in DaoBaseObject. A DaoBaseObject that is already set is used as is and must be an
 * EventReaderDAOSQL, or the cast fails.
 */
using Privitix.DAO;
using System;
using System.Collections.Generic;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Event.DAO;

namespace WelmeRel.Online.Event
{
    public class EventReader : BOReaderBase
    {
        /// <summary>
        /// Passed through unchanged to the DAO's GetNearbyDate as the search direction.
        /// </summary>
        public enum SearchDirection { Next, Previous }

        /// <summary>
        /// Date overload that forwards true as bIncludeHidden.
        /// </summary>
        public IEnumerable<EventBag> GetOpenEvents(int iApplicationID, int[] users, DateTime since, int iIndex, int iCount)
        {
            return GetOpenEvents(iApplicationID, users, since, iIndex, iCount, true);
        }

        /// <summary>
        /// Watermark overload; it passes false as the final DAO argument, unlike the date overload
        /// above, which passes true.
        /// </summary>
        public IEnumerable<EventBag> GetOpenEvents(int iApplicationID, int[] users, long lIDWatermark, int iIndex, int iCount)
        {
            return DAO.GetOpenEvents(iApplicationID, users, lIDWatermark, iIndex, iCount, false);
        }

        public IEnumerable<EventBag> GetOpenEvents(int iApplicationID, int[] users, DateTime since, int iIndex, int iCount, bool bIncludeHidden)
        {
            return DAO.GetOpenEvents(iApplicationID, users, since, iIndex, iCount, bIncludeHidden);
        }

        public virtual DateTime GetNearbyDate(int iApplicationID, DateTime date, int[] users, int[] rules, SearchDirection direction)
        {
            return DAO.GetNearbyDate(iApplicationID, date, users, rules, direction);
        }

        public virtual IEnumerable<EventBag> GetEvents(int iApplicationID, DateTime date, int[] rules, int[] users, int iIndex, int iCount)
        {
            return DAO.GetEvents(iApplicationID, date, rules, users, iIndex, iCount);
        }

        /// <summary>
        /// EventWriter also uses this to reload closed events before pushing them.
        /// </summary>
        public IEnumerable<EventBag> GetEvents(IEnumerable<long> IDs)
        {
            return DAO.GetEvents(IDs);
        }

        public IEnumerable<EventBag> GetUpdatedEvents(int iApplicationID, int[] users, DateTime dtSince, bool bIncludeHidden)
        {
            return DAO.GetUpdatedEvents(iApplicationID, users, dtSince, bIncludeHidden);
        }

        public IEnumerable<EventArgument> GetArguments(long[] events)
        {
            return DAO.GetArguments(events);
        }

        public IEnumerable<ArgumentInfo> GetArgumentInfo(params int[] rules)
        {
            return DAO.GetArgumentInfo(rules);
        }

        public IEnumerable<EventBag> GetEvents(int iApplicationID, DateTime dtFrom, DateTime dtTo)
        {
            return DAO.GetEvents(iApplicationID, dtFrom, dtTo);
        }

        public IEnumerable<EventBag> GetEventsV30Method(int iApplicationID, DateTime dtSince, int[] users, int iStateID, int iIndex, int iCount)
        {
            return DAO.GetEventsV30Method(iApplicationID, dtSince, users, iStateID, iIndex, iCount);
        }

        protected virtual EventReaderDAOSQL DAO
        {
            get
            {
                // The first member call builds the DAO; later calls reuse the cached one.
                if (DaoBaseObject == null)
                {
                    DaoBaseObject = GateDAOFactory.GetDAOFactory().GetEventReaderDAO();
                }
                return ((EventReaderDAOSQL)DaoBaseObject);
            }
        }
    }
}
