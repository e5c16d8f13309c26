using System;
using System.Collections.Generic;
using System.Threading;
using System.Data;

using Privitix.Configuration;
using Privitix.Profiling;
using Privitix.Threading;

namespace Privitix.DAO
{
    /// <summary>
    /// An object that efficiently caches the necessary amount of information from one table
    /// </summary>
    /// This class may not keep a reference to the original DataTable instance
    class QueryTableCache
    {
        /// <summary>
        /// Guards only m_queries. The cached row collections are never changed after they are
        /// built, so they are read without a lock.
        /// </summary>
        private readonly ReaderWriterLock m_lock = new ReaderWriterLock();

        /// <summary>
        /// Maps queries into an efficient representation of the data result
        /// </summary>
        private Dictionary<string, CacheRowCollection> m_queries = null;

        /// <summary>
        /// Tries to fill the given table with the cached result set of the given query
        /// </summary>
        public bool TryFillTable(string query, DataTable dt)
        {
            // Fetch cached query resultset
            CacheRowCollection queryResults = null;
            using (TimedReaderWriterLock.ReaderLock(m_lock))
            {
                // try the initial (cached) value of the queryResults after locking
                if (m_queries != null) m_queries.TryGetValue(query, out queryResults);
            }

            if (queryResults != null)
            {
                // Fill result table
                queryResults.FillTable(dt);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Caches the contents of the given table as the result of the given query
        /// </summary>
        public void Cache(string query, DataTable dt)
        {
            // encode the initial representation of the row data outside
            // a reader/writer lock, in case the encoding is timing consuming.
            // More optimizations is possible here:
            //  * Clone a CacheRow (byte buffer) from a entry in other query result sets
            //  * create a pool of reusable CacheRows
            // A potential memory blow out problem can happen if this code is not changed in a 
            // multithreading environment and a weird query is executed over and over that 
            // never gets hits
            CacheRowCollection queryResults = new CacheRowCollection(dt);

            // Submit result into query result cache, at this point only hash lookups are
            // performed which are fairly quick
            using (TimedReaderWriterLock.WriterLock(m_lock))
            {
                if (m_queries == null) m_queries = new Dictionary<string, CacheRowCollection>();
                // The indexer replaces an earlier result for the same query instead of throwing on
                // the duplicate key.
                m_queries[query] = queryResults;
            }
        }
        
        /// <summary>
        /// An immutable, efficient representation of a datarow
        /// </summary>
        private struct CacheRow
        {
            readonly KeyValuePair<string, object>[] m_columnValues;
            public readonly int Length;

            public CacheRow(DataRow dr)
            {
                // The count comes from ItemArray, and the loop below fills one slot per column in
                // the table's column order. These two counts are expected to be equal.
                this.Length = dr.ItemArray.Length;
                m_columnValues = new KeyValuePair<string, object>[this.Length];

                int i = 0;
                foreach (DataColumn dc in dr.Table.Columns)
                {
                    // Column names are stored with each value. FillTable then assigns by name, so
                    // the target table's column order may differ from the source.
                    m_columnValues[i] = new KeyValuePair<string, object>(dc.ColumnName, CopyColumnValue(dr[dc]));
                    i++;
                }
            }

            /// <summary>
            /// returns a column at a specific position in this data row.
            /// </summary>
            public KeyValuePair<string, object> this[int idx]
            {
                get
                {
                    // Every read copies the value again, so a caller that changes a returned array
                    // cannot change the cached copy.
                    return new KeyValuePair<string, object>(m_columnValues[idx].Key, CopyColumnValue(m_columnValues[idx].Value));
                }
            }

            private object CopyColumnValue(object obj)
            {
                // Copying value types is quite easy, since we want the column value 
                // to be immutably disconnected from the database object
                if (obj == null || obj is DBNull || obj is string)
                {
                    // Strings and DBNull are immutable, so they are shared instead of copied.
                    return obj;
                }
                else
                {
                    Type objType = obj.GetType();
                    // A boxed value type is handed back as it is. Its contents cannot be changed
                    // through the object reference.
                    if (objType.IsValueType) return obj;
                    else if (objType.IsArray && objType.GetElementType().IsValueType) return ((ICloneable)obj).Clone();

                    // Any other reference type (not a value-type array) cannot be copied safely by
                    // this class, so caching such a column fails instead of sharing a mutable
                    // object.
                    throw new InvalidOperationException("Not supported datatype: " + objType.ToString());
                }
            }
        }

        /// <summary>
        /// An immutable, efficient representation of a datatable.
        /// </summary>
        private class CacheRowCollection
        {
            readonly CacheRow[] m_rows;

            /// <summary>
            /// Construct a cache row object
            /// </summary>
            public CacheRowCollection(DataTable dt)
            {
                m_rows = new CacheRow[dt.Rows.Count];
                for (int rowIdx = 0; rowIdx < dt.Rows.Count; rowIdx++)
                {
                    m_rows[rowIdx] = new CacheRow(dt.Rows[rowIdx]);
                }
            }

            /// <summary>
            /// Populate a datatable with the information from this object
            /// </summary>
            public void FillTable(DataTable dt)
            {
                // Earlier rows in the target table are removed, so the result holds only the
                // cached rows.
                dt.Clear();
                for (int rowIdx = 0; rowIdx < m_rows.Length; rowIdx++)
                {
                    CacheRow cachedRow = m_rows[rowIdx];
                    DataRow dr = dt.NewRow();
                    dr.BeginEdit();

                    for (int colIdx = 0; colIdx < cachedRow.Length; colIdx++)
                    {
                        KeyValuePair<string, object> pair = cachedRow[colIdx];
                        dr[pair.Key] = pair.Value;
                    }

                    dr.EndEdit();
                    dt.Rows.Add(dr);
                    // Rows are marked Unchanged. This makes a cached fill look like a fresh
                    // database read and keeps an adapter from treating them as inserts.
                    dr.AcceptChanges();
                }
            }
        }
    }
}
