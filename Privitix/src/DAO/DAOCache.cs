/*
 * Keeps process-wide caches, keyed by table name, of a DataTable and the column names used to
 * identify its rows. Readers get a Clone of the cached table, which copies columns and constraints
 * but no rows, and the stored key array, or null when nothing is cached. Writers add an entry only
 * once, checking again under the lock. Clear empties both maps under the lock and then resets the
 * DAO connection pool.
 */
namespace Privitix.DAO
{
    #region NameSpaces

	using System;
	using System.Data;
	using System.Collections;

    #endregion
    public class DAOCache
    {
        private static Hashtable _htDataTables = new Hashtable();
        private static Hashtable _htPrimaryKeys = new Hashtable();

        private static Privitix.Threading.LockObject _lock = new Privitix.Threading.LockObject();

        public static void Clear()
        {
            using (Privitix.Threading.TimedLock.Lock(_lock, "DAOCache.Clear"))
            {
                _htDataTables.Clear();
                _htPrimaryKeys.Clear();
            }
            DAOFactory.ResetConnectionPool();
        }

        public static DataTable GetDataTableClone(string strTableName)
        {
            // Read without taking the lock.
            DataTable dtCached = _htDataTables[strTableName] as DataTable;
            if (dtCached != null)
            {
                dtCached = dtCached.Clone();
            }
            return dtCached;
        }

        public static string[] GetPrimaryKeys(string strTableName)
        {
            return _htPrimaryKeys[strTableName] as string[];
        }

        public static void CacheDataTable(DataTable table, string strTableName)
        {
            // The unlocked check skips the lock for tables already cached. The second check inside
            // the lock stops two threads that both missed from each adding the same name, which
            // Hashtable.Add would reject.
            if (!_htDataTables.Contains(strTableName))
            {
                using (Privitix.Threading.TimedLock.Lock(_lock, "DAOCache.CacheDataTable"))
                {
                    if (!_htDataTables.Contains(strTableName))
                    {
                        _htDataTables.Add(strTableName, table);

                        int iPrimaryKeys = table.PrimaryKey.Length;
                        
                        // With no declared primary key, the first column is used as the single
                        // key. For example, a table with columns (id, name) and no PrimaryKey
                        // stores ["id"].
                        if(iPrimaryKeys == 0)
                            iPrimaryKeys = 1;

                        string[] arrPK = new string[iPrimaryKeys];
                        for (int i = 0; i < iPrimaryKeys; i++)
                        {
                            arrPK[i] = table.PrimaryKey.Length > 0 ? table.PrimaryKey[i].ColumnName : table.Columns[i].ColumnName;
                        }
                        _htPrimaryKeys[strTableName] = arrPK;
                    }
                }
            }
        }
    }
}
