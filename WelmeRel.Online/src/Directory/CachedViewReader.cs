using System.Collections.Generic;
using System.Threading;
using Privitix.Collections;
using Privitix.Threading;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// Creates a thread-safe cache for reading Views. A View is created from newly read information. 
    /// </summary>
    public class CachedViewReader
    {
        /// <summary>
        /// Static, so every instance shares one cache; a null value records that the ID was looked
        /// up and did not resolve to a valid view.
        /// </summary>
        private static Dictionary<int, View?> m_diCached = new Dictionary<int,View?>();

        private static ReaderWriterLock m_rwLock = new ReaderWriterLock();

        /// <summary>
        /// Gör en sökning i cachen om vyn med angivet ID redan hämtats.
        /// Om den inte finns i cachen hämtas den från db med hjälp av ViewReader och stoppas i cachen.
        /// </summary>
        /// <param name="iViewID"></param>
        /// <returns></returns>
        public View? GetByID(int iViewID)
        {
            // Non-positive IDs never reach the database or the cache.
            if (iViewID <= 0)
                return null;

            View? bag;
            bool bFound = false;

            // Under the reader lock a cached null still counts as found, so missing views are not
            // queried again.
            using (TimedReaderWriterLock.ReaderLock(m_rwLock))
                bFound = m_diCached.TryGetValue(iViewID, out bag);

            if (!bFound)
            {
                using (TimedReaderWriterLock.WriterLock(m_rwLock))
                {
                    // Checked again under the writer lock because another thread may have loaded
                    // the view between releasing the reader lock and taking the writer lock.
                    if (!m_diCached.TryGetValue(iViewID, out bag))
                    {
                        bag = new ViewReader().GetByID(new int[] { iViewID }).First();
                        // ViewReader cannot return null for null View objects so we need two catch
                        // the situation here manually.
                        if (bag.HasValue && bag.Value.ID > 0)
                            m_diCached[iViewID] = bag;
                        else
                            m_diCached[iViewID] = null;
                    }
                }
            }

            // If another thread filled the entry first, bag holds the value that thread cached.
            return bag;
        }

        /// <summary>
        /// Tömmer cachen.
        /// </summary>
        public static void Clear()
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLock))
            {
                
                // Replaces the dictionary instead of clearing it, under the writer lock so no
                // reader sees it half emptied.
                m_diCached = new Dictionary<int, View?>();
            }
        }
    }
}
