using System;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.Web;

using Privitix.Threading;
using Privitix.Configuration;
using Privitix.Profiling;

using NLog;

namespace Privitix.DAO
{
    /// <summary>
    /// The purpose of this cache is performance. It trades reliability
    /// (actual database query) for performance, thus it exposes some rough edges
    /// and needs to be tested well to ensure it's fit for production.
    /// </summary>
    public sealed class QueryCache : IMirrored
    {
        /// <summary>
        /// A timer to make sure, that a table does not stay cached forever
        /// </summary>
        private readonly Timer m_timer;

        #region Instances
        /// <summary>
        /// Singleton instance
        /// </summary>
        private static readonly QueryCache m_instance = new QueryCache();

        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Get the singleton instance
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public static QueryCache GetInstance()
        {
            // The instance is created by the static initializer, so every caller shares one cache
            // and one 15-minute clearing timer.
            return m_instance;
        }
        #endregion
        
        #region Constructor
        private QueryCache()
        {
            m_enableMirroring = true;
            // Mirroring starts enabled, so clears and invalidations made here are sent to the
            // other instances from the first call on.
            m_mirrorer = new RPCMirrorer(this);

            // Setup a timer to clear the cache every 15 minutes so
            // that we are sure that the cache is never stale for too long
            m_timer = new Timer(m_PeriodicClearCallback, null, 900000, 900000);
        }
        #endregion
        
        #region Fields
        private const string ProfilingChannel = "QueryCache";
        /// <summary>
        /// Stands for "every table" in the thread's dirty list. A null table name in
        /// InvalidateTableAfterTransaction is turned into this value, and the commit handler then
        /// clears the whole cache.
        /// </summary>
        private const string ReservedForAllTables = "ReservedNameForAll";
        /// <summary>
        /// Each thread has its own list of tables it has written in the current transaction. Reads
        /// of those tables bypass the cache until the transaction ends, so the thread never sees
        /// results cached before its own writes.
        /// </summary>
        [ThreadStatic]
        private static List<string> threadDirtyTables;

        private readonly ReaderWriterLock m_lock = new ReaderWriterLock();
        private readonly Dictionary<string, QueryTableCache> m_cache = new Dictionary<string, QueryTableCache>();
        private Mirrorer m_mirrorer;
        private volatile bool m_enableMirroring;
        /// <summary>
        /// Incremented under the writer lock on every clear or invalidation. Cache() compares it
        /// with the value read by TryFill and drops any result that was loaded while an
        /// invalidation happened.
        /// </summary>
        private long m_invalidationCount = 0;
        #endregion

        #region Attempt to fill a table
        private bool SkipCache(string tableName)
        {
            // While an HTTP request is running on this thread, the cache is neither read nor
            // filled.
            if (HttpContext.Current != null) return true;
            return (threadDirtyTables != null) && (threadDirtyTables.Contains(tableName) || threadDirtyTables.Contains(ReservedForAllTables));
        }
        
        /// <summary>
        /// Attempts to get the data from the cache. 
        /// </summary>
        /// Returns true on success, in that case the result can be found in the given table
        /// Returns false otherwise, the table object left untouched
        internal bool TryFill(string query, DataTable table, out long invalidationCount)
        {
            if (query == null) throw new ArgumentNullException("query");
            if (table == null) throw new ArgumentNullException("table");

            // -1 is returned when the cache is skipped. Passed on to Cache(), it cannot match the
            // counter, which starts at 0 and only grows, so such a result is never stored.
            invalidationCount = -1;
            if (SkipCache(table.TableName)) return false;

            bool success = false;

            ProfilerManager.Profile(ProfilingChannel, table.TableName);
            try
            {
                // Try to fetch a cached query for this table
                QueryTableCache tableCache = null;
                using (TimedReaderWriterLock.ReaderLock(m_lock)) {
                    m_cache.TryGetValue(table.TableName, out tableCache);
                    // The counter is read under the same lock as the lookup. This ties it to the
                    // cache state the caller saw on a miss.
                    invalidationCount = m_invalidationCount;
                }

                // Found something in cache? Fill the table from cache results
                if (tableCache != null)
                {
                    // Filling happens outside this lock. QueryTableCache guards its own
                    // dictionary.
                    success = tableCache.TryFillTable(query, table);
                }

                ProfilerManager.Profile(ProfilingChannel, success ? "HIT" : "MISS");
            }
            finally
            {
                ProfilerManager.EndProfile(ProfilingChannel);
            }

            return success;
        }
        #endregion

        #region Populating cache
        internal void Cache(string query, DataTable table, long expectedInvalidationCount)
        {
            if (query == null) throw new ArgumentNullException("query");
            if (table == null) throw new ArgumentNullException("table");
            if (SkipCache(table.TableName)) return;

            // A tableCache stores results per a table.
            QueryTableCache tableCache = null;

            // We're trying to curl out contention for a heavily-contended RwLock 
            // if not required. Try to fetch the existing cache from the cache dictionary
            // under a read lock.
            using (TimedReaderWriterLock.ReaderLock(m_lock))
            {
                // An invalidation happened after the caller's TryFill, so the table may hold data
                // from before a commit. It is not stored.
                if (expectedInvalidationCount != m_invalidationCount) return;

                // Fetch existing cache
                m_cache.TryGetValue(table.TableName, out tableCache);
            }

            // If no cache existed for the given table, then attempt to create one
            if (tableCache == null)
            {
                using (TimedReaderWriterLock.WriterLock(m_lock))
                {
                    // The check is repeated under the writer lock, because an invalidation may
                    // have run while this thread waited to upgrade.
                    if (expectedInvalidationCount != m_invalidationCount) return;

                    // Try to fetch the cache once again, as some thread may have
                    // beaten us by creating it while we waited our turn
                    if (!m_cache.TryGetValue(table.TableName, out tableCache))
                    {
                        // Still no cache for this table? Then we are the first caller
                        // to create one.
                        tableCache = new QueryTableCache();
                        m_cache.Add(table.TableName, tableCache);
                    }
                }
            }

            // Submit the query work to the tableCache object
            tableCache.Cache(query, table);
        }
        #endregion

        #region InvalidateTable

        /// <summary>
        /// Invalidating table can happen 2 different ways. 
        /// 1) *Right away* it just clears the thread-static table, making sure that any request to 
        /// lookup results from the thread-static table are not picked up
        /// 
        /// 2) *After Transaction* it simply registers a TransactionDone handler, which under a lock
        /// clears the member table, making sure that requests that arrive from other threads or 
        /// after the transaction does not see older copies
        /// </summary>
        /// <param name="tableName"></param>
        public void InvalidateTableAfterTransaction(string tableName)
        {
            if (tableName == null) tableName = ReservedForAllTables;

            // The list is created and the commit handler registered only for the first dirty table
            // in a transaction. Later tables are only added to the same list, and duplicates are
            // not added twice.
            bool tableMissing = threadDirtyTables == null || !threadDirtyTables.Contains(tableName);
            bool newTable = (tableMissing && threadDirtyTables == null);
            if (newTable) threadDirtyTables = new List<string>();
            if (tableMissing) threadDirtyTables.Add(tableName);

            // Store result in tls (Thread local storage), it exists only for the current thread
            if (newTable)
            {
                // The handler runs on transaction completion and reads the thread-static list. It
                // therefore expects to run on the same thread that filled the list.
                TransactionDoneHelper.OnTransactionDone(delegate(Transaction tran, bool success)
                {
                    try
                    {
                        // On rollback nothing is invalidated, because the database did not change.
                        // The list is still reset below.
                        if (success)
                        {
                            // If a full clear was requested anywhere in the transaction, it
                            // replaces the per-table invalidation.
                            if (threadDirtyTables.Contains(ReservedForAllTables))
                            {
                                m_Clear();
                                m_PropagateClear();
                            }
                            else
                            {
                                m_InvalidateTables(threadDirtyTables);
                                m_PropagateInvalidateTables(threadDirtyTables);
                            }
                        }
                    }
                    finally
                    {
                        // Resetting the list ends the cache bypass for this thread and makes the
                        // next write register a new handler.
                        threadDirtyTables = null;
                    }
                });
            }
        }

        /// <summary>
        /// Under lock, remove the provided tables from the cache, so the next read operaiton
        /// on the same table will not find a cached result
        /// </summary>
        private void m_InvalidateTables(IEnumerable<string> tables)
        {
            if (tables == null) return;
            using (TimedReaderWriterLock.WriterLock(m_lock))
            {
                foreach (string tablename in tables)
                {
                    // Removing a name that is not cached does nothing, so duplicate or unknown
                    // names are harmless.
                    m_cache.Remove(tablename);
                }
                // The counter is raised even when no entry was removed, so any cache fill already
                // in progress is discarded.
                m_invalidationCount++;
            }
            // The check avoids building the joined string when Info logging is off.
            if (m_logger.IsInfoEnabled) m_logger.Info("Clearing tables: {0}", m_JoinAsCommaSeparated(tables));
        }
        #endregion

        #region Clear
        /// <summary>
        /// Clear the cache
        /// </summary>
        public void ClearAfterTransaction()
        {
            // Register TransactionDone handler, or clear local cache
            InvalidateTableAfterTransaction(null);
        }

        /// <summary>
        /// Clear the cache
        /// </summary>
        public void Clear()
        {
            m_Clear();

            // Clear() takes effect at once and is sent to other instances, unlike
            // ClearAfterTransaction, which waits for a commit.
            m_PropagateClear();
        }

        /// <summary>
        /// Implementation of the Clear method
        /// Method
        /// </summary>
        private void m_Clear()
        {
            using (TimedReaderWriterLock.WriterLock(m_lock))
            {
                m_cache.Clear();
                // Raising the counter makes Cache() reject results loaded before this clear.
                m_invalidationCount++;
            }

            m_logger.Info("Cleared all tables.");
        }

        /// <summary>
        /// Callback activated from the timer
        /// </summary>
        private void m_PeriodicClearCallback(object o)
        {
            // Exceptions are swallowed, because an exception thrown on a timer thread would
            // otherwise end the process.
            try { m_Clear(); }
            catch (Exception) { }
        }
        #endregion

        #region Mirroring handlers

        /// <summary>
        /// Implementation of the Mirrorer property
        /// </summary>
        public Mirrorer Mirrorer
        {
            get { return m_mirrorer; }
            set { m_mirrorer = value; }
        }

        /// <summary>
        /// Implementation of the EnableMirroring property
        /// </summary>
        public bool EnableMirroring
        {
            get { return m_enableMirroring; }
            set
            {
                m_enableMirroring = value;
                // Turning mirroring back on sends a full clear. Instances that missed
                // invalidations while mirroring was off cannot keep stale data.
                if (value)
                {
                    // Ensure that our clearance is sychronized 
                    // when changes are mirrored again (they are also sent at application start)
                    m_PropagateClear();
                }
            }
        }

        /// <summary>
        /// Implementation of the HasMutated method
        /// </summary>
        public void HasMutated(MirroredMutatedArgument change)
        {
            string action = change.GetArgument<string>(ARG_ACTION);
            if (action == ACTION_CLEAR)
            {
                // Received changes are applied through the local m_Clear / m_InvalidateTables
                // only, not the public methods. This keeps them from being sent on again and
                // bouncing between instances.
                QueryCache.GetInstance().m_Clear();
            }
            else if (action == ACTION_INVALIDATE_TABLES)
            {
                string tables = change.GetArgument<string>(ARG_TABLES);
                if (!String.IsNullOrEmpty(tables))
                {
                    // The table list arrives in the comma-joined form built by
                    // m_JoinAsCommaSeparated.
                    string[] parts = tables.Split(new char[] { ',' });
                    QueryCache.GetInstance().m_InvalidateTables(parts);
                }
            }
        }
        #endregion

        #region Mirroring clear/invalidate tables
        private const string ARG_ACTION = "ARG_ACTION";
        private const string ACTION_CLEAR = "ACTION_CLEAR";
        private const string ACTION_INVALIDATE_TABLES = "ACTION_INVALIDATE_TABLES";
        private const string ARG_TABLES = "ARG_TABLES";


        private void m_PropagateClear()
        {
            this.Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument(ARG_ACTION, ACTION_CLEAR));
        }

        private void m_PropagateInvalidateTables(IEnumerable<string> tables)
        {
            this.Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument(ARG_ACTION, ACTION_INVALIDATE_TABLES)
                .AddArgument(ARG_TABLES, m_JoinAsCommaSeparated(tables)));
        }

        private string m_JoinAsCommaSeparated(IEnumerable<string> strings)
        {            
            StringBuilder sb = new StringBuilder();
            // The flag is false until the first item is written, so the separator goes only
            // between items. Example: ["A","B","C"] gives "A,B,C", and an empty sequence gives "".
            bool first = false;
            foreach (string str in strings)
            {
                if (first) {
                    sb.Append(",");
                } else {
                    first = true;
                }
                sb.Append(str);
            }

            return sb.ToString();
        }
        #endregion
    }
}
