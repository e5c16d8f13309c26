/*
 * Collects row updates and deletes in memory and writes them to the database in batches, with one
 * buffer per key. Callers go through the lazily created singleton, which looks up or creates a
 * _BatchDAO for each key. Each _BatchDAO merges incoming changes by primary key into the active
 * one of two hash tables. A one-shot timer hands each flush to SharedBatchDispatcher. The flush
 * swaps the two tables, replays the pending rows into BaseTable as unchanged, then modified or
 * deleted rows, and calls Update. ShutDown disposes the dispatcher before flushing every DAO, and
 * Clear disposes the DAOs without flushing them.
 */
using System;
using System.Text;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Data.Common;

using NLog;
using Privitix.Functional;
using Privitix.Profiling;
using Privitix.Threading;

namespace Privitix.DAO
{
    /// <item>
    /// The purpose of this class is support large volumes of transactions
    /// by trading database transaction queries for a single batch 
    /// update thread.
    /// (per row of managed data)
    /// UPDATE - INSERT - DELETE
    /// </item>
    public class SharedBatch
    {
        #region Events
        /// <summary>
        ///  Event that is triggered when a batch update fails
        /// </summary>
        public event SharedBatchErrorHandler SharedBatchError;
        #endregion

        #region Singleton
        /// <summary>
        /// Built on first use by GetSingleton and set back to null by Clear, so the next
        /// GetSingleton after a Clear creates a fresh instance with an empty DAO map.
        /// </summary>
        private static SharedBatch _singleton = null;
        private static object _oLockSingleton = new object();

        /// <summary>
        /// Double-checked creation: the unlocked null test avoids taking the lock on every call,
        /// and the test is repeated under the lock so that two racing callers cannot both construct
        /// an instance.
        /// </summary>
        public static SharedBatch GetSingleton()
        {
            if(_singleton == null)
            {
                using(TimedLock.Lock(_oLockSingleton))
                {
                    if(_singleton == null) _singleton = new SharedBatch();
                }
            }
            return _singleton;
        }
        #endregion

        #region Clear
        /// <summary>
        /// Release all resources allocated by this object
        /// </summary>
        public static void Clear()
        {
            // Disposing each DAO stops its timer and detaches its error handlers, but it does not
            // call _Update, so changes still pending in its buffers are not written.
            if(_singleton != null)
            {
                using(TimedLock.Lock(_oLockSingleton))
                {
                    if(_singleton != null)
                    {
                        foreach(_BatchDAO dao in _singleton._htBatchDAO.Values)
                        {
                            dao.Dispose();
                        }                        

                        _singleton = null;
                    }
                }
            }
        }
        #endregion

        #region SharedBatchErrorHandler
        public delegate void SharedBatchErrorHandler(SharedBatch source, Exception ex);
        #endregion

        #region Fields
        /// <summary>
        /// Maps a caller's key to its _BatchDAO. Entries are added under a lock on this table and
        /// are not removed; the whole map goes away with the singleton on Clear.
        /// </summary>
        private Hashtable   _htBatchDAO = new Hashtable();
        #endregion

        #region Constructor
        private SharedBatch()
        {
        }
        #endregion

        #region _GetBatchDAO
        /// <summary>
        /// strTableName is used only when the DAO for strKey is first created. Later calls with the
        /// same key return the existing DAO whatever table name they pass. Reads are unlocked on
        /// the fast path, and the table is checked again under the lock before a new DAO is
        /// inserted.
        /// </summary>
        private _BatchDAO _GetBatchDAO(string strKey, string strTableName)
        {
            if(strKey == null) throw new ArgumentNullException("Key may not be null");

            _BatchDAO batchDAO = _htBatchDAO[strKey] as _BatchDAO;            
            if(batchDAO == null) 
            {
                using(TimedLock.Lock(_htBatchDAO, "SharedBatch.AddRow(DataRow)"))
                {
                    batchDAO = _htBatchDAO[strKey] as _BatchDAO;
                    if(batchDAO == null)
                    {
                        batchDAO = new _BatchDAO(strKey, strTableName);
                        _htBatchDAO[strKey] = batchDAO;
                        // The error handler is attached only here, once per DAO, so its failures
                        // are routed to SharedBatchError exactly once.
                        batchDAO._BatchDAOError += new _BatchDAO._BatchDAOErrorHandler(_batchDAO_BatchDAOError);
                    }
                }
            }       

            return batchDAO;
        }

        /// <summary>
        /// Calls each SharedBatchError subscriber on its own, so an exception in one subscriber is
        /// logged and the remaining subscribers still run. With no subscribers the event is null,
        /// and the failure from reading its invocation list is absorbed by the outer catch.
        /// </summary>
        private void _batchDAO_BatchDAOError(_BatchDAO source, Exception ex)
        {
            try
            {
                // This pattern enables each event handler to continue regardsless of exceptions thrown in another event handler
                foreach (SharedBatchErrorHandler d in this.SharedBatchError.GetInvocationList())
                    try
                    {
                        d.Invoke(this, ex);
                    }
                    catch (Exception ex2)
                    {
                        LogManager.GetCurrentClassLogger().ErrorException(String.Format("Delegate: {0}, target {1}", d, d.Target), ex2);
                    }

            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region UpdateRow
        /// <summary>
        /// Queues the change only, unless SynchrounousWrite is set. dicOriginal must contain every
        /// primary key column of the table, otherwise the DAO throws InvalidOperationException.
        /// </summary>
        public void UpdateRow(string strKey, string strTableName, Dictionary<string, object> dicOriginal, 
            Dictionary<string, object> dicModified)
        {
            _BatchDAO batchDAO = _GetBatchDAO(strKey, strTableName);
            if(batchDAO == null) throw new InvalidOperationException("batchDAO should not be null");
            batchDAO.UpdateRow(strTableName, dicOriginal, dicModified);
        }
        #endregion                

        #region DetachRowFromDataSet
        /// <summary>
        /// Detach a potential transaction within the shared batch if this row is contained in the queue.
        /// This method is used to workaround deadlocks occuring in both the SharedBatch thread and here within
        /// the Cache.Remove transaction.
        /// </summary>
        public void DetachRowFromDataSet(string strKey, string strTableName, Dictionary<string, object> dicOriginal)
        {
            // A null key returns without doing anything here, whereas the other entry points throw
            // ArgumentNullException from _GetBatchDAO.
            if (strKey is null) return;
            _BatchDAO batchDAO = _GetBatchDAO(strKey, strTableName);
            batchDAO.DetachRowFromDataSet(strTableName, dicOriginal);
        }
        #endregion                

        #region RemoveRow
        /// <summary>
        /// Marks the row for deletion in the pending buffer. The DELETE itself is issued by the
        /// next flush.
        /// </summary>
        public void RemoveRowFromDatabase(string strKey, string strTableName, Dictionary<string, object> dicOriginal)
        {
            _BatchDAO batchDAO = _GetBatchDAO(strKey, strTableName);            
            batchDAO.RemoveRowFromDatabase(strTableName, dicOriginal);
        }
        #endregion

        #region GetUnwrittenCount
        /// <summary>
        /// Adds up the counts across shard-suffixed keys. For example, with strKey "Orders" and 2
        /// shards, it reads the DAOs "Orders0" and "Orders1", both for table "Orders", and creates
        /// any of them that do not exist yet. Rows that a flush is currently merging are not
        /// counted.
        /// </summary>
        public int GetUnwrittenCount(string strKey)
        {
            int iUnwrittenCount = 0;
            for (int i = 0; i < DAOFactory.Shards; i++)
            {
                _BatchDAO batchDAO = _GetBatchDAO(strKey+i, strKey);
                iUnwrittenCount += batchDAO.GetUnwrittenCount();
            }
            return iUnwrittenCount;
        }
        #endregion

        #region ShutDown
        public void ShutDown() 
        {
            try
            {
                // Dispose our dispatcher, so all outstanding items are flushed before the transactions are on shutitydown
                SharedBatchDispatcher.Dispose();

                // Second phase, they are now written to the database
                ArrayList arBatchDAO = new ArrayList(_htBatchDAO.Values);

                // Iterates over a snapshot copy of the DAO map, so DAOs added during shutdown do
                // not disturb the loop. Each ShutDown flushes that DAO's remaining changes.
                foreach (_BatchDAO batchDAO in arBatchDAO)
                {
                    batchDAO.ShutDown();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error("Error during SharedBatch shutdown", ex);
            }
        }
        #endregion

        #region Settings
        /// <summary>
        /// The value is read into each DAO's interval field when that DAO is constructed, so
        /// setting it affects only DAOs created afterwards.
        /// </summary>
        public static int UpdateInterval
        {
            get { return _BatchDAO.DEFAULT_WRITE_INTERVAL; }
            set { _BatchDAO.DEFAULT_WRITE_INTERVAL = value; }
        }

        /// <summary>
        /// Read on every UpdateRow and RemoveRowFromDatabase call and on every timer flush, so a
        /// change takes effect immediately for all DAOs.
        /// </summary>
        public static bool SynchrounousWrite
        {
            get { return _BatchDAO.SYNCHRONOUS_WRITE; }
            set { _BatchDAO.SYNCHRONOUS_WRITE = value; }
        }
        #endregion

        #region ChangeRow
        /// <summary>
        /// A struct, so a value taken out of a dictionary is a copy. Code that changes one must
        /// write it back into the dictionary for the change to stick.
        /// </summary>
        private struct ChangeValue
        {            
            public object   OriginalData;
            public object   ModifiedData;
            public bool     Modified;

            public override string ToString()
            {
                // Prints the original value, with " Modified" appended when the column has a
                // pending new value. For example, 5 with a change prints "5 Modified".
                return String.Format("{0}{1}", OriginalData, Modified ? " Modified" : null);
            }
        }

        private class ChangeRow
        {
            public bool                             Deleted = false;
            /// <summary>
            /// Keyed by column name and sized to the table's column count. It may also hold names
            /// that are not columns of the table; the merge ignores those.
            /// </summary>
            public Dictionary<string, ChangeValue>  Values = null;
            
            public ChangeRow(int iColumnCount)
            {
                Values = new Dictionary<string,ChangeValue>(iColumnCount);                
            }
        }
        #endregion

        #region _BatchDAO
        private class _BatchDAO : DAOBase, IDisposable
        {
            #region Fields
            /// <summary>
            /// Default flush delay in milliseconds. Each DAO multiplies it by DAOFactory.Shards
            /// when it is created.
            /// </summary>
            public  static int      DEFAULT_WRITE_INTERVAL = 1000;
            public  static bool     SYNCHRONOUS_WRITE = false;                        
            /// <summary>
            /// Guards _htChanges and the buffer swap. It is held only briefly, so producers are not
            /// blocked while a flush merges rows or writes to the database.
            /// </summary>
            private object          _oLockChange = new LockObject();
            /// <summary>
            /// Serializes whole flushes, so only one _Update at a time merges into BaseTable and
            /// uses the inactive buffer.
            /// </summary>
            private object          _oLockMerged = new LockObject();
            private string          _strKey = null;
            private int             _iColumnCount = 0;
            private int             _iUpdateInterval = DEFAULT_WRITE_INTERVAL;                          
            private Timer           _timerMain = null;
            private Hashtable       _htChanges = null;
            /// <summary>
            /// The two buffers alternate as _htChanges. The one not currently active is empty
            /// between flushes, because each flush clears it after merging.
            /// </summary>
            private Hashtable       _htInstance1 = null;
            private Hashtable       _htInstance2 = null;
            private string[]        _strPrimaryKey = null;
            private bool            _bShutDown = false;
            #endregion

            #region Constructor
            public _BatchDAO(string strKey, string strTableName) : base(strTableName)
            {                
                _strKey = strKey;
                // Reads the primary key of the loaded table schema. _CreateHashKey and
                // _CreateTableKey depend on the column order taken here.
                DataColumn[] primaryKeyColumnArray = this.BaseTable.PrimaryKey;
                _iColumnCount = BaseTable.Columns.Count;

                // With no key, the first column is made the primary key.
                // Rows.Find and _CreateHashKey always have at least one key column.
                if(primaryKeyColumnArray.Length == 0) 
                {
                    primaryKeyColumnArray = new DataColumn[1];
                    primaryKeyColumnArray[0] = BaseTable.Columns[0];
                    BaseTable.PrimaryKey = primaryKeyColumnArray;
                }

                _strPrimaryKey = new string[primaryKeyColumnArray.Length];
                for (int i = 0; i < primaryKeyColumnArray.Length; i++)
                {
                    _strPrimaryKey[i] = primaryKeyColumnArray[i].ColumnName;
                }

                // adapt the update interval with the scale factor
                _iUpdateInterval *= DAOFactory.Shards;

                string strValue = ConfigurationManager.AppSettings["SharedBatch." + strTableName];
                if (strValue != null) Int32.TryParse(strValue, out _iUpdateInterval);                

                // The first tick fires at a random point within one interval, so DAOs created
                // together do not all flush at the same moment. Every later tick uses the full
                // interval.
                double dblRand = new Random().NextDouble();
                int iInitialInterval = (int)(dblRand * _iUpdateInterval);
                _htInstance1 = new Hashtable();
                _htInstance2 = new Hashtable();
                _htChanges = _htInstance1;

                // Period Infinite makes the timer one-shot. _DoTimerUpdate replaces it after every
                // run, so the next flush is timed from the end of the previous one and flushes
                // never overlap.
                _timerMain = new Timer(new TimerCallback(_TimerUpdate), null, iInitialInterval, Timeout.Infinite);
            }
            #endregion                                    

            #region _CreateHashKey
            /// <summary>
            /// Builds the key that rows are merged under in the buffer. A single key column returns
            /// its raw value. Composite keys are joined with "+"; for example, values 12 and "x"
            /// give "12+x". When a key column is missing, it throws or returns null, depending on
            /// bThrowIfKeyNotFound.
            /// </summary>
            private object _CreateHashKey(Dictionary<string, object> dicOriginal, bool bThrowIfKeyNotFound)
            {
                if (_strPrimaryKey.Length == 1)
                {
                    object objectOriginalValue = null;
                    if (dicOriginal.TryGetValue(_strPrimaryKey[0], out objectOriginalValue)) return dicOriginal[_strPrimaryKey[0]];                                        
                    else
                    {
                        if (bThrowIfKeyNotFound)
                        {
                            throw new InvalidOperationException(String.Format("Design error. {0}.{1} missing in dicOriginal.", _strKey, _strPrimaryKey[0]));
                        }
                        return null;
                    }
                }

                StringBuilder sbRet = new StringBuilder();
                for (int i = 0; i < _strPrimaryKey.Length; i++)
                {
                    object originalValue = null;
                    if (dicOriginal.TryGetValue(_strPrimaryKey[i], out originalValue))
                    {
                        if (i != 0) sbRet.Append("+");
                        sbRet.Append(originalValue);
                    }
                    else
                    {
                        if (bThrowIfKeyNotFound)
                        {
                            throw new InvalidOperationException(String.Format("Design error. {0}.{1} missing in dicOriginal.", _strKey, _strPrimaryKey[i]));
                        }
                        else
                        {
                            return null;
                        }
                    }
                }

                return sbRet.ToString();
            }

            /// <summary>
            /// Returns the original key values in primary key order, which is the form Rows.Find
            /// expects. Every ChangeRow holds all key columns, because _CreateHashKey requires them
            /// before a row is queued.
            /// </summary>
            private object[] _CreateTableKey(ChangeRow cRow)
            {
                object[] oRet = new object[_strPrimaryKey.Length];

                for (int i = 0; i < _strPrimaryKey.Length; i++)
                {
                    oRet[i] = cRow.Values[_strPrimaryKey[i]].OriginalData;
                }

                return oRet;
            }
            #endregion

            #region UpdateRow
            public void UpdateRow(string strTableName, Dictionary<string, object> dicOriginal, 
                Dictionary<string, object> dicModified)
            {
                // Computing the key first means a dicOriginal without the key columns throws
                // before anything is queued.
                object objectHashKey = _CreateHashKey(dicOriginal, true);

                ChangeRow changeRow = new ChangeRow(_iColumnCount);

                // FILL IN ALL CELLS
                foreach (string strColumnName in dicOriginal.Keys)
                {
                    ChangeValue changeValue;
                    changeValue.OriginalData = dicOriginal[strColumnName];
                    changeValue.ModifiedData = null;
                    changeValue.Modified = false;
                    changeRow.Values[strColumnName] = changeValue;
                }

                foreach (string strColumnName in dicModified.Keys)
                {
                    ChangeValue changeValue;
                    // A modified column with no original value gets DBNull as its original.
                    changeValue.OriginalData = dicOriginal.ContainsKey(strColumnName) ? dicOriginal[strColumnName] : DBNull.Value;
                    changeValue.ModifiedData = dicModified[strColumnName];
                    changeValue.Modified = true;
                    changeRow.Values[strColumnName] = changeValue;
                }

                int retries = 0;
                while (true)
                {
                    try
                    {
                        using (TimedLock.Lock(_oLockChange, "_BatchDAO.UpdateRow"))
                        {
                            ChangeRow oldChangeRow = _htChanges[objectHashKey] as ChangeRow;

                            if (oldChangeRow == null)
                            {
                                _htChanges[objectHashKey] = changeRow;
                            }
                            else
                            {
                                // Merges into the pending row. A column already present keeps the
                                // original value from its first queueing and takes the newest
                                // modified value. A pending Deleted flag is left as it is.
                                foreach (var kvp in dicModified)
                                {
                                    string strColumnName = kvp.Key;
                                    ChangeValue changeValue;
                                    if (oldChangeRow.Values.TryGetValue(strColumnName, out changeValue))
                                    {
                                        changeValue.ModifiedData = dicModified[strColumnName];
                                        changeValue.Modified = true;
                                    }
                                    else
                                    {
                                        changeValue.OriginalData = dicOriginal.ContainsKey(strColumnName) ? dicOriginal[strColumnName] : DBNull.Value;
                                        changeValue.ModifiedData = dicModified[strColumnName];
                                        changeValue.Modified = true;
                                    }

                                    // Writing back is required, because changeValue is a copy of a
                                    // struct.
                                    oldChangeRow.Values[strColumnName] = changeValue;
                                }
                            }
                        }

                        break;
                    }
                    catch (LockTimeoutException)
                    {
                        retries++;
                        // rethrow original exception
                        if (retries == 10) throw;
                        LogManager.GetCurrentClassLogger().Error("UpdateRow Retry: {0} Key: {1}", retries, _strKey);
                    }
                }

                // In synchronous mode the flush runs on the caller's thread and sends all pending
                // rows, not only this one.
                if (SYNCHRONOUS_WRITE) _Update();
            }
            #endregion            
            
            #region DetachRowFromDataSet
            public void DetachRowFromDataSet(string strTableName, Dictionary<string, object> dicOriginal)
            {
                bool contained = false;
                // Reflecting the changed document to the table
                object objectHashKey = _CreateHashKey(dicOriginal, false);

                using (TimedLock.Lock(_oLockChange, "DetachRowFromDataSet"))
                {
                    contained = (objectHashKey != null) && _htChanges.Contains(objectHashKey);
                }


                // Containment is checked under the lock and the lock is released before the flush.
                // If a timer flush takes the row in between, _Update finds nothing under the key
                // and returns.
                if (contained)
                {
                    int retries= 0;
                    while (true)
                    {
                        try
                        {
                            // Flushes just this row: _Update moves it alone into the inactive
                            // buffer and writes it, and the rest of the pending rows stay queued.
                            _Update(objectHashKey, "Dispose");
                        }
                        catch (Exception ex)
                        {
                            // It happens that this is triggered by a INSERT/ALTER statement running in parallel in SQL Server, Dispose is nice to have not something that is required.
                            // So by catching this exception
                            if (ex is Privitix.Threading.LockTimeoutException || ex is Privitix.DAO.ConnectionException)
                            {
                                // Retry
                                retries++;
                                // rethrow original exception
                                if (retries == 10) throw;
                                LogManager.GetCurrentClassLogger().Error("DetachRowFromDataSet Retry: {0} Key: {1}", retries, _strKey);
                            }
                            else
                            {
                                LogManager.GetCurrentClassLogger().Error("DetachRowFromDataSet {0} Key: {1}", retries, _strKey);
                                throw;
                            }
                            continue;
                        }

                        break;
                    }
                }
            }
            #endregion

            #region ShutDown
            public void ShutDown() 
            {
                // Set first, so that a timer flush already queued on the dispatcher returns
                // without running and without rescheduling the timer.
                _bShutDown = true;
                        
                while(true)
                {
                    try 
                    {                         
                        try
                        {                            
                            if(_timerMain != null) _timerMain.Dispose();
                        }
                        catch(Exception ex)
                        {
                            LogManager.GetCurrentClassLogger().ErrorException("ShutDown _timerMain.Dispose() error", ex);
                        }

                        // Sends every pending row. A lock timeout or connection failure retries
                        // the flush with no limit. Any other exception is logged and ends the
                        // shutdown.
                        _Update();                                                
                    }
                    catch(LockTimeoutException)
                    {
                        LogManager.GetCurrentClassLogger().Error("Shutdown. Retry. {0}", _strKey);
                        continue;
                    }
                    catch(ConnectionException)
                    {
                        LogManager.GetCurrentClassLogger().Error("Shutdown. Retry. {0}", _strKey);
                        continue;
                    }                    
                    catch (Exception ex)
                    {                        
                        LogManager.GetCurrentClassLogger().ErrorException("ShutDown() error", ex);
                    }
                    
                    break;
                }
            }
            #endregion

            #region RemoveRow
            /// <summary>
            /// Only the Deleted flag is set on a row that is already pending. Its queued modified
            /// values are kept, but the flush deletes the row instead of applying them.
            /// </summary>
            public void RemoveRowFromDatabase(string strTableName, Dictionary<string, object> dicOriginal)
            {
                object objectHashKey = _CreateHashKey(dicOriginal, true);
            
                ChangeRow changeRow = new ChangeRow(_iColumnCount);

                // FILL IN ALL CELLS
                foreach (string strColumnName in dicOriginal.Keys)
                {
                    ChangeValue changeValue;
                    changeValue.OriginalData = dicOriginal[strColumnName];
                    changeValue.ModifiedData = null;
                    changeValue.Modified = false;

                    changeRow.Values[strColumnName] = changeValue;
                    // Set inside the loop, but dicOriginal holds at least the key columns once
                    // _CreateHashKey has passed, so the new row is always marked.
                    changeRow.Deleted = true;
                }

                int retries = 0;
                while (true) 
                {
                    try 
                    {
                        using(TimedLock.Lock(_oLockChange, "_BatchDAO.RemoveRowFromDatabase"))
                        {
                            ChangeRow oldChangeRow = _htChanges[objectHashKey] as ChangeRow;

                            if(oldChangeRow == null)
                                _htChanges[objectHashKey] = changeRow;
                            else oldChangeRow.Deleted = true;
                        }
                    
                        break;
                    }
                    catch(LockTimeoutException)
                    {
                        retries++;
                        // rethrow original exception
                        if(retries == 10) throw;
                        LogManager.GetCurrentClassLogger().Error("RemoveRowFromDatabase Retry: {0} Key: {1}", retries, _strKey);
                    }
                }

                if(SYNCHRONOUS_WRITE) _Update();
            }
            #endregion

            #region UpdateBatch
            protected override bool UpdateBatch(string strTableName)
            {
                return true;
            }
            #endregion
                        
            #region _TimerUpdate
            /// <summary>
            /// Runs on the timer thread and only queues the work. The flush itself runs on
            /// SharedBatchDispatcher under this instance's hash code. A false result from Enqueue,
            /// which the log message here ties to a disposed dispatcher, is logged, and the timer
            /// is not rescheduled.
            /// </summary>
            private void _TimerUpdate(object oState)
            {
                try
                {
                    bool StartedOK = SharedBatchDispatcher.GetInstance().Enqueue(
                        this.GetHashCode(),
                        new Privitix.Functional.Action(() => { _DoTimerUpdate(oState); })
                        );

                    if (!StartedOK)
                    {
                        LogManager.GetCurrentClassLogger().Error(string.Format("Failed to Enqueue message in {0}. SharedBatchDispatcher has been disposed.", GetType()));
                    }
                }
                catch (Exception) { }
            }

            private void _DoTimerUpdate(object oState)
            {
                try
                {

                    // Returns before the try/finally below, so after shutdown no new timer is
                    // created and the tick chain ends.
                    if (_bShutDown) return;

                    Exception exThrown = null;
                    try
                    {
                        try
                        {
                            if (_timerMain != null) _timerMain.Dispose();

                            // In synchronous mode each UpdateRow and RemoveRowFromDatabase call
                            // writes for itself, so the timer only keeps rescheduling.
                            if (!SYNCHRONOUS_WRITE)
                            {
                                bool dataToFlush = false;
                                using (TimedLock.Lock(_oLockChange, "_TimerUpdate"))
                                {
                                    // The count is checked under the change lock so that an empty
                                    // buffer does not open a database round trip.
                                    dataToFlush = _htChanges.Count > 0;
                                }
                                if (dataToFlush)
                                {
                                    using (new AutoRoundTrip(DAOFactory.PoolID.SharedBatch))
                                    {
                                        _Update();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // First check if block is activated                                
                            exThrown = ex;

                            // Rethrow exception to report it to owners
                            _TriggerError(exThrown);

                            // Log traceback if it wasn't an expected exception
                            if (!(exThrown is BlockException))
                            {
                                LogManager.GetCurrentClassLogger().ErrorException(String.Format("SharedBatch update error. Key: {0}", _strKey), exThrown);
                            }
                        }
                    }
                    finally
                    {
                        // Always re-arms the timer after an attempt, successful or failed, so a
                        // failed flush is retried one interval later with the rows that are still
                        // pending.
                        _timerMain = new Timer(new TimerCallback(_TimerUpdate), null, _iUpdateInterval, Timeout.Infinite);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().ErrorException("SharedBatch._TimerUpdate Exception in finally block", ex);
                }

            }

            /// <summary>
            /// The event is null after Dispose or when no handler is attached. The resulting
            /// exception, and any exception thrown by the handlers, is discarded here so that the
            /// flush loop continues.
            /// </summary>
            private void _TriggerError(Exception ex)
            {
                try
                {
                    _BatchDAOError(this, ex);
                }
                catch (Exception)
                {
                }
            }
            #endregion            

            #region _Update
            private void _Update()
            {
                _Update(null, null);
            }

            /// <summary>
            /// With oKey null it flushes the whole active buffer. Otherwise it flushes only that
            /// row. strLabel only names the profiling entry.
            /// </summary>
            private void _Update(object oKey, string strLabel)
            {
                // First check whether any work needs to be done
                DataTable dtReplicated;
                
                DAOFactory.EnsureConnection();

                // The merge lock waits 5000 ms when blocking is enabled and 500 ms otherwise,
                // before TimedLock gives up.
                int timeout = (DAOFactory.BlockEnabled ? 5000 : 500);
                using (TimedLock innerLock = TimedLock.Lock(_oLockMerged, timeout, "_BatchDAO._Update() Merged"))
                {
                    Hashtable htChanges = null;
                    using (TimedLock lck = TimedLock.Lock(_oLockChange, "_BatchDAO._Update()"))
                    {
                        // Full flush: the active buffer is taken and _htChanges is pointed at the
                        // other, empty instance. New changes then go there while this merge runs
                        // outside the change lock.
                        if (oKey == null)
                        {
                            htChanges = _htChanges;
                            _htChanges = (_htChanges == _htInstance1 ? _htInstance2 : _htInstance1);
                        }
                        else
                        {
                            // Single-row flush: the row is moved into the inactive instance, which
                            // is empty because flushes are serialized by _oLockMerged, and the
                            // active buffer keeps all other rows.
                            object row = _htChanges[oKey];
                            if (row != null)
                            {
                                htChanges = (_htChanges == _htInstance1 ? _htInstance2 : _htInstance1);
                                htChanges[oKey] = row;
                                _htChanges.Remove(oKey);
                            }
                        }
                    }

                    // Returns while still holding both disposals in order, so nothing is merged or
                    // written when there is no work.
                    if (htChanges == null || htChanges.Count == 0)
                        return;

                    // Now we move all the data into a datatable
                    ProfilerManager.Profile("UPDATE", "MERGE");
                    dtReplicated = BaseTable;
                    // The DataSet's column set decides which queued names are real columns. Any
                    // other names are skipped in both loops below.
                    DataColumnCollection dataColumnCollection = DataSet.Tables[dtReplicated.TableName].Columns;
                
                    bool hasOldData = false;
                    // BaseTable is normally empty at this point, because DataSet.Clear runs after
                    // each write. If Update throws, that Clear is skipped, the rows stay, and this
                    // flush sees them as old data.
                    if (dtReplicated.Rows.Count > 0)
                    {
                        hasOldData = true;
                        LogManager.GetCurrentClassLogger().Error("Old data in merge table. Key: {0}", _strKey);
                    }

                    foreach (object objRow in htChanges.Values)
                    {
                        bool retry = false;
                        // A row runs at most twice. A ConstraintException while hasOldData is
                        // false turns on Rows.Find lookup and repeats the row. A second failure,
                        // or any other exception, logs the row and skips it.
                        do
                        {
                            retry = false;
                            try
                            {
                                ChangeRow changeRow = objRow as ChangeRow;

                                DataRow existingRow = null;
                                if (hasOldData)
                                    existingRow = dtReplicated.Rows.Find(_CreateTableKey(changeRow));

                                if (existingRow == null)
                                {
                                    // A new row is filled with its original values and accepted,
                                    // so it is Unchanged. The later Delete or assignments then
                                    // make it Deleted or Modified, and the adapter writes it as a
                                    // DELETE or an UPDATE keyed on the original values, never as
                                    // an INSERT.
                                    existingRow = dtReplicated.NewRow();
                                    foreach (string strColumnName in changeRow.Values.Keys)
                                    {
                                        // Not every value in the changeRow is neccesarily a column in the table, some apps write extra values that are ignored 
                                        // Unless they exist already in the table.
                                        if (dataColumnCollection.Contains(strColumnName))
                                        {
                                            existingRow[strColumnName] = changeRow.Values[strColumnName].OriginalData;
                                        }
                                    }
                                    dtReplicated.Rows.Add(existingRow);
                                    existingRow.AcceptChanges();
                                }

                                // On a row that was just accepted, Delete marks it for removal
                                // instead of dropping it from the table.
                                if (changeRow.Deleted) existingRow.Delete();
                                else
                                {
                                    foreach (string strColumnName in changeRow.Values.Keys)
                                    {
                                        if (changeRow.Values[strColumnName].Modified && dataColumnCollection.Contains(strColumnName))
                                        {
                                            existingRow[strColumnName] = changeRow.Values[strColumnName].ModifiedData;
                                        }
                                    }
                                }
                            }
                            catch (System.Data.ConstraintException constraintEx)
                            {
                                if (hasOldData)
                                {
                                    LogManager.GetCurrentClassLogger().ErrorException(string.Format("Skip row: {0}", _strKey), constraintEx);
                                }
                                else
                                {
                                    hasOldData = true;
                                    retry = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.GetCurrentClassLogger().ErrorException(string.Format("Skip row: {0}", _strKey), ex);
                            }
                        } while (retry == true);
           
                    }

                    // Emptying the merged buffer keeps the rule that the inactive instance is
                    // empty, which the next swap and any single-row flush depend on.
                    htChanges.Clear();
                    ProfilerManager.EndProfile("UPDATE");
                
                    // Write to database
                    try
                    {
                        ProfilerManager.Profile("UPDATE", "BATCH" + (strLabel == null ? "" : " " + strLabel));
                        // Writes the merged rows through the base DAO. OnBatchUpdated below lets
                        // row-count mismatches pass without failing the batch.
                        Update();
                    }
                    finally
                    {
                        ProfilerManager.EndProfile("UPDATE");
                    }
                    // Empties BaseTable for the next flush. It runs only when Update returned
                    // normally.
                    DataSet.Clear();
                }
            }

            /// <summary>
            /// Reads only the active buffer and takes no lock, so rows that a flush has already
            /// swapped out are not counted.
            /// </summary>
            public int GetUnwrittenCount() {
                return _htChanges.Count;
            }
            #endregion            

            #region Dispose
            /// <summary>
            /// Release all resources
            /// </summary>
            public override void Dispose()
            {
                // Stops further ticks and drops the error subscribers. Pending changes are not
                // written.
                if(_timerMain != null) 
                {
                    _timerMain.Dispose();
                    _timerMain = null;
                }

                _BatchDAOError = null;
            }
            #endregion

            #region Get Row Update Statistics
            /// <summary>
            /// Event handler to get row update statistics when the number of updated rows does not match the 
            /// number of rows to write in a UPDATE statement in an UpdateBatch operation.
            /// 
            /// Note: This event handler overwrites the default status in the event args to always return status
            /// 'Continue' to avoid an exception being thrown and the next update batch will not be executed.
            /// </summary>
            /// <param name="e"></param>
            protected override void OnBatchUpdated(RowUpdatedEventArgs e)
            {
                // RowCount is the number of rows sent in the batch and RecordsAffected is what the
                // database reported. For example, 3 rows sent with 2 affected still continues.
                if (e.RowCount != e.RecordsAffected) {

                    e.Status = UpdateStatus.Continue;
                }

                base.OnBatchUpdated(e);
            }        
            #endregion            
            
            #region BatchDAOError
            public delegate void _BatchDAOErrorHandler(_BatchDAO source, Exception ex);
            /// <summary>
            /// SharedBatch subscribes when it creates the DAO, and Dispose clears the event.
            /// </summary>
            public event _BatchDAOErrorHandler _BatchDAOError;
            #endregion
        }
        #endregion
    }
}
