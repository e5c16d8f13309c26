/*
 * Serves pages of events by loading the full result once and keeping it in a static cache under a
 * handle returned through the ref parameter, so later pages come from memory. A call with handle 0
 * loads everything and caches it only when events remain beyond the requested page. Calls with a
 * handle read from the cache, and the entry is removed once a page reaches the end. The shared
 * dictionary is guarded by a reader/writer lock and is cleared entirely when it holds more than 50
 * entries.
 */
using System;
using System.Collections.Generic;
using Privitix.Text;
using Privitix.DAO;
using Privitix.Geo;
using System.Threading;
using Privitix.Threading;

namespace WelmeRel.Online.Event
{
    public class EventBufferedReader:EventReader
    {
        private static Dictionary<int, List<EventBag>> m_cache2 = new Dictionary<int, List<EventBag>>();
        private static int iHandleCount = 0;
        private static ReaderWriterLock m_rwLock2 = new ReaderWriterLock();
        public List<EventBag> GetEvents(int iApplicationID, ref int iHandleID, DateTime date, int[] rules, int[] users, int iIndex, int iCount)
        {
            List<EventBag> events = null;
            if (iHandleID == 0)
            {
                List<EventBag>result = 
                    new List<EventBag>(base.GetEvents(iApplicationID, date, rules, users, 0, -1));
                // For example, with 120 events, index 0 and count 50: 120 > 50, so a handle is
                // issued and items 0 to 49 are returned. A later call with index 100 returns the
                // last 20 and drops the entry.
                if ( iCount > 0 && result.Count > (iIndex+iCount))
                {
                    iHandleID = Interlocked.Increment(ref iHandleCount);
                    using (TimedReaderWriterLock.WriterLock(m_rwLock2))
                    {
                        if (m_cache2.Count > 50)
                        {
                            // Clearing drops every open handle, and later calls with those handles
                            // get an empty list.
                            m_cache2.Clear();
                        }
                        m_cache2[iHandleID] = result;
                    }
                }
                if(! ( iCount > 0 ) )
                {
                    events = result;
                }
                else
                {
                    if( iIndex < result.Count )
                    {
                        int count = ( result.Count>(iIndex+iCount)?iCount:result.Count-iIndex );
                        events = result.GetRange( iIndex, count );
                    }
                }
            }
            if (iHandleID > 0 && events == null)
            {
                List<EventBag> cachedData = null;
                using (TimedReaderWriterLock.ReaderLock(m_rwLock2))
                {
                    m_cache2.TryGetValue(iHandleID, out cachedData);
                }
                if (cachedData != null)
                {
                    if (!((iIndex + iCount) < cachedData.Count))
                    {
                        //no more requests, dump cache
                        using (TimedReaderWriterLock.WriterLock(m_rwLock2))
                        {
                            m_cache2.Remove(iHandleID);
                        }
                    }
                    if (iIndex < cachedData.Count)
                    {
                        int count = (cachedData.Count > (iIndex + iCount) ? iCount : cachedData.Count - iIndex);
                        events = cachedData.GetRange(iIndex, count);
                    }
                }
            }

            return events != null ? events : new List<EventBag>();
        }
    }
}
