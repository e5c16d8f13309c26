using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;
using System.Data.Common;
using NLog;
using Privitix.Geo;
using Privitix.Time;
using Privitix.Profiling;

namespace Privitix.DAO
{
    /// <summary>
    /// #### OBSOLETE #### DataSet dependency: Use RowAdapter like VehicleDAO etc.
    /// Class representing a simple DAO that holds a DataSet and a base row. This
    /// class have a variety of utility methods to help with the access to the database.
    /// </summary>
    public abstract class DAOBase : IDisposable
    {
        #region Implementation - Data members

        private static NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();

        public static class DataRowFieldReader
        {
            public static string GetString(string strFieldName, DataRow row)
            { return m_GetString(row[strFieldName]); }
            public static double GetDouble(string strFiledName, DataRow row)
            { return m_GetDouble(row[strFiledName]); }
            public static DateTime GetUtcDateTimeWithMilliSeconds(string strFieldName,
                string strMilliSecondsFiledName, DataRow row)
            { return m_GetUtcDateTime(row[strFieldName], row[strMilliSecondsFiledName]); }
            public static DateTime GetUtcDateTime(string strFieldName, DataRow row)
            { return m_GetUtcDateTime(row[strFieldName], null); }
            public static bool GetBool(string strFieldName, DataRow row)
            { return m_GetBool(row[strFieldName]); }
            public static int GetInteger(string strFieldName, DataRow row)
            { return m_GetInteger(row[strFieldName]); }
            public static byte[] GetBlob(DataRow dr, string strFieldName)
            { return m_getBlob(dr[strFieldName]); }
            public static long GetLong(string strFieldName, DataRow row)
            { return m_GetLong(row[strFieldName]); }
            public static bool IsDBNull(DataRow dr, string strFieldName)
            { return dr[strFieldName] == DBNull.Value; }
            public static Type GetSystemType(string strFieldName,
                DataRow drDataRow)
            { return m_GetSystemType(drDataRow[strFieldName]); }
        }

        public delegate void LoadedHandler(DAOBase daoBase, string strTableName);

        public enum PoolingMode
        {
            None,
            SingleRow,
            SharedBatch
        }

        private static int _iSharedBatchShards = -1;
        private static int _iCreateCount = 0;

        private string _strBaseTableName = null;
        private DataSet _ds = null;
        private bool _bRemoved = false;
        private DateTime _dtLastQueryTimeStamp = DateTime.MinValue;
        private ConcurrencyOption _concurrencyOption;

        private SortedDictionary<int, string> _dictUpdateOrderNames = new SortedDictionary<int, string>();
        private SortedDictionary<int, DataTable> _dictDoNotUseUpdateOrderTables = null; //delete-obsolete
        private SortedDictionary<int, DataTable> _dictUpdateOrderTables
        {
            get
            {
                if (_dictDoNotUseUpdateOrderTables == null)
                    _dictDoNotUseUpdateOrderTables = new SortedDictionary<int, DataTable>();
                return _dictDoNotUseUpdateOrderTables;
            }
            set
            {
                _dictDoNotUseUpdateOrderTables = value;
            }
        }
        // Connection We have used
        private DAOConnector _daoConn = null;
        // Keep track of new rows so we can add new rows correctly even if they depend on each other
        private ListDictionary _listNewDataRows = null;
        // Internal members controlled with Fill and FindRow
        private bool _bMultipleRows = false;


        private readonly bool _bSetOnlyIfValueChanged = false;

        // DataSet Pooling
        private bool _bUseDatasetPool = false;
        private PoolingMode _pMode = PoolingMode.None;
        //dictionary TABLE_NAME=>{FIELD_NAME=>FIELD_MODIFIED_VALUE} , orignial values below
        private Dictionary<string, Dictionary<string, object>> _dicDoNotUsePoolModified = null; //delete-obsolete
        private Dictionary<string, Dictionary<string, object>> _dicPoolModified
        {
            get
            {
                if (_dicDoNotUsePoolModified == null)
                    _dicDoNotUsePoolModified = new Dictionary<string, Dictionary<string, object>>();
                return _dicDoNotUsePoolModified;
            }
        }
        //dictionary TABLE_NAME=>{FIELD_NAME=>ORIGINAL_VALUE}
        private Dictionary<string, Dictionary<string, object>> _dicPoolOriginal = null;
        //SecondaryPoolData
        private Dictionary<string, List<List<Object>>> _dicExtraRows = null;

        private object _oFirstBaseValue = null;
        //Pool information
        private string _strPoolKey = null;
        private int _iPopCallDepth = 0;
        private bool _bPooledRemove = false;
        private bool _bSharedBatchResync = false;
        private bool _bLegacyOnDataSetCreatedCalled = false;
        private Dictionary<string, DataRow> _rowMap = new Dictionary<string, DataRow>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strBaseTableName">The name of the base table</param>
        public DAOBase(string strBaseTableName)
            : this(strBaseTableName, false)
        { }

        public DAOBase(string strBaseTableName, bool bUsePooledDataset)
        : this(strBaseTableName, bUsePooledDataset, false)
        { }

        public DAOBase(string strBaseTableName, bool bUsePooledDataset, bool bSetFieldsOnlyIfValueChanged)
            : this(strBaseTableName, bUsePooledDataset ? PoolingMode.SingleRow : PoolingMode.None, bSetFieldsOnlyIfValueChanged)
        {}

        public DAOBase(string strBaseTableName, PoolingMode pMode)
        : this(strBaseTableName, pMode, false)
        {}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strBaseTableName"></param>
        /// <param name="pMode"></param>
        /// <param name="bSetFieldsOnlyIfValueChanged"></param>
        public DAOBase(string strBaseTableName, PoolingMode pMode, bool bSetFieldsOnlyIfValueChanged)
        {
            _strBaseTableName = strBaseTableName;
            _concurrencyOption = ConcurrencyOption.LastUpdateWins;

            _bUseDatasetPool = (pMode != PoolingMode.None);
            _pMode = pMode;
            _bSetOnlyIfValueChanged = bSetFieldsOnlyIfValueChanged;

            if (_bUseDatasetPool)
            {
                if (_pMode == PoolingMode.SharedBatch)
                {
                    // SharedBatch falls back to SingleRow when it is turned off in DAOFactory.
                    if (!DAOFactory.IsSharedBatchEnabled)
                        _pMode = PoolingMode.SingleRow;
                }
                _dicPoolOriginal = new Dictionary<string, Dictionary<string, object>>();
                // A null table name defers setup; the first AddTable call then becomes the base
                // table.
                if (strBaseTableName != null)
                    AddTable(_strBaseTableName);
            }
            else // non pooled
            {}
        }

        #endregion

        #region Implementation - Write methods

        [Obsolete("Use Transaction.BeginTransaction() instead")]
        public virtual Transaction BeginTransaction()
        {
            return Transaction.BeginTransaction();
        }

        /// <summary>
        /// Tell you if a database row specified in your DAO and instansiated with MyCustomDAO.GetInstance
        /// has been removed in a SQL DELETE operation in an Update method.
        /// -
        /// </summary>
        public virtual bool IsBaseRemoved
        {
            get { return _bRemoved; }
        }
        /// <summary>
        /// Event handler that gets called from the OnRowUpdated event.
        /// This implementation handles the optimistic concurrency mode
        /// if the child DAO object has such a configuration and invokes
        /// OnRowInserted().
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnDataConcurrency(RowUpdatedEventArgs e)
        {
            // Clients can overload and deal with this event
            if (this.ConcurrencyOption == ConcurrencyOption.LastUpdateWins)
            {
                // Just carry on
                e.Status = UpdateStatus.SkipCurrentRow;
                e.Row.AcceptChanges();
            }
            else if (this.ConcurrencyOption == ConcurrencyOption.Optimistic)
            {
                // Let caller handle this case
                // e.g. on insert (where we have optimistic concurrency)
                // we will never get here. Same was with e.g. Thunderbird class method GetNext()
            }
        }

        /// <summary>
        /// Method that updates the database with new, modified or deleted values
        /// in the child objects's DataSet
        /// </summary>
        public virtual void Update()
        {
            bool bChanged = false;
            if (_bUseDatasetPool)
            {
                bChanged = IsModified;
            }
            else
            {
                _LegacyOnDataSetCreated();

                // The names are rebuilt from the table map on every update, since the map may have
                // been replaced through DataTableUpdateOrder or BaseTable; Update walks the names,
                // not the tables.
                if (_dictUpdateOrderTables.Count > 0)
                {
                    _dictUpdateOrderNames.Clear();
                    foreach (int key in _dictUpdateOrderTables.Keys)
                    {
                        _dictUpdateOrderNames[key] = _dictUpdateOrderTables[key].TableName;
                    }
                }

                // A row created through DerivedDataRow but not yet attached does not show in
                // HasChanges, so pending new rows also count as a change.
                bChanged = _DataSet.HasChanges() || NewDataRows.Count > 0;

                if (!bChanged)
                {
                    foreach (string strTableName in _dictUpdateOrderNames.Values)
                    {
                        DataTable table = _DataSet.Tables[strTableName];
                        // A table can be empty and still own a detached new row waiting to be
                        // inserted; that alone is enough to run the update.
                        if (table.Rows.Count == 0 && (NewDataRows[strTableName] != null))
                        {
                            bChanged = true;
                            break;
                        }
                    } //foreach
                }
            } /*legacy*/
            if (bChanged)
            {
                DbDataAdapter adapter = null;
                string strProfilingLabel = null;
                DAOConnector daoConn = null;
                Transaction trans = Transaction.GetThreadTransaction();
                bool bSuccessfulTransaction = false;
                if (trans != null)
                    trans.TransactionDone += new Transaction.TransactionDoneHandler(_trans_TransactionDone);
                try
                {
            
                    foreach (string strTableName in _dictUpdateOrderNames.Values)
                    {
                        strProfilingLabel = strTableName;
                        // In SharedBatch mode a row that was loaded from the database is not
                        // written here; its change is handed to SharedBatch when the transaction
                        // finishes, and only the cache is invalidated now.
                        if (_pMode == PoolingMode.SharedBatch)
			            {
		                    if (_DoSharedBatchUpdate(strTableName))
                            {
                                if (CanUseQueryCache)
                                    QueryCache.GetInstance().InvalidateTableAfterTransaction(strTableName);
                        	    continue; //continue foreach
                            }
			            }
                        // The connection is taken once, at the first table that really needs the
                        // database, and in pooled mode the DataSet is popped at that point, so a
                        // run that only touches shared batches never pops.
                        if (daoConn == null)
                        {
                            daoConn = DAOFactory.ResolveConnection();
                            _daoConn = daoConn;
                            if (_bUseDatasetPool)
                                _PopDataSet();
                        }
                        if (_bUseDatasetPool)
                        {
                            // False means this pooled table has no pending values, so there is
                            // nothing to write for it.
                            if (!_PreparePooledUpdate(strTableName, false))
                                continue; //we just updated more recent data in Batch mode
                        }

                        DataTable dataTable = _DataSet.Tables[strTableName];

                        Profiling.ProfilerManager.Profile("UPDATE", strTableName);
                        if (trans != null) trans.AddProfilingLabel(strTableName);

                        daoConn.QueryString = "UPDATE " + strTableName;

                        DataRowCollection rows = dataTable.Rows;
                        // The pending new row is attached only now, so the adapter sees it as
                        // Added and runs an INSERT.
                        if (rows.Count == 0) //object contains no rows - but added row in derived class
                        {
                            DataRow newRow = (DataRow)NewDataRows[strTableName];
                            if (newRow != null)
                            {
                                rows.Add(newRow);
                                NewDataRows.Remove(strTableName);
                            }
                        }

                        bool bRetry = false;
                        do
                        {
                            // Adapters are cached per table and concurrency option on the
                            // connection, so handlers are added before each try and removed in
                            // finally; otherwise they would pile up on the shared adapter.
                            adapter = GetUpdateAdapter(strTableName, daoConn);
                            daoConn.AddUpdatingEvent(adapter, new DAOConnector.RowUpdatingEventHandler(_Adapter_RowUpdating));
                            daoConn.AddUpdatedEvent(adapter, new DAOConnector.RowUpdatedEventHandler(_Adapter_RowUpdated));
                            // A cached adapter can still hold the connection and transaction from
                            // an earlier use, so every command is rebound to the current ones.
                            adapter.SelectCommand.Connection = daoConn.Connection;
                            adapter.SelectCommand.Transaction = trans != null ? trans.NativeTransaction : null;
                            if (adapter.UpdateCommand != null)
                            {
                                adapter.UpdateCommand.Connection = daoConn.Connection;
                                adapter.UpdateCommand.Transaction = trans != null ? trans.NativeTransaction : null;
                            }
                            if (adapter.InsertCommand != null)
                            {
                                adapter.InsertCommand.Connection = daoConn.Connection;
                                adapter.InsertCommand.Transaction = trans != null ? trans.NativeTransaction : null;
                            }
                            if (adapter.DeleteCommand != null)
                            {
                                adapter.DeleteCommand.Connection = daoConn.Connection;
                                adapter.DeleteCommand.Transaction = trans != null ? trans.NativeTransaction : null;
                            }
                            // A batch size of 0 lets the provider choose the largest batch; 1
                            // sends each row separately, which per-row events such as reading the
                            // inserted ID rely on.
                            if (daoConn.SupportsUpdateBatch && this.UpdateBatch(strTableName))
                            {
                                adapter.UpdateBatchSize = 0;
                            }
                            else
                            {
                                adapter.UpdateBatchSize = 1; 
                            }

                            try
                            {
                                adapter.Update(_DataSet.Tables[strTableName]);
                                bRetry = false;
                            }
                            catch(NullReferenceException nrex)
                            {
                                daoConn.ReleaseDataAdapter(strTableName, ConcurrencyOption);
                                throw new NullReferenceException("Ghost DAOBase object detected", nrex);
                            }
                            catch (Exception e)
                            {
                                //Dispose of adapter and rethrow if not handled
                                bRetry = daoConn.RetryConnect(e, bRetry);
                            }
                            finally
                            {
                                daoConn.RemoveUpdatingEvent(adapter, new DAOConnector.RowUpdatingEventHandler(_Adapter_RowUpdating));
                                daoConn.RemoveUpdatedEvent(adapter, new DAOConnector.RowUpdatedEventHandler(_Adapter_RowUpdated));
                            }
                        } while (bRetry);

                        if (_bUseDatasetPool)
                            _CompletePooledUpdate(strTableName);
                        if (CanUseQueryCache)
                            QueryCache.GetInstance().InvalidateTableAfterTransaction(strTableName);
                    }

                    bSuccessfulTransaction = true;
                }
                catch (Exception e)
                {
                    if (daoConn != null)
                    {
                        // This cleanup can run before any adapter exists; then null is passed to
                        // the remove calls.
                        daoConn.RemoveUpdatingEvent(adapter, new DAOConnector.RowUpdatingEventHandler(_Adapter_RowUpdating));
                        daoConn.RemoveUpdatedEvent(adapter, new DAOConnector.RowUpdatedEventHandler(_Adapter_RowUpdated));
                    }
                    // DAOException passes through unchanged; anything else is wrapped in
                    // UpdateDBException with the table being written.
                    if (e is DAOException)
                        throw;
                    // After these errors the connection is disposed rather than reused, since the
                    // comment below says they can leave the database inconsistent.
                    if (e is NoNullAllowedException || (e is InvalidOperationException && DAOFactory.DatabaseType == "MSSQL"))
                    {
                        // This is important..
                        // Errors like this can leave our database in an inconsistent state
                        // See issue with IResource and Secondary Keys..
                        _nlog.Error("Disposing connection.");
                        if (daoConn != null) daoConn.Dispose();
                    }
                    throw new UpdateDBException(string.Format("Error updating database table {0}",
                        strProfilingLabel), e);
                }
                finally
                {
                    // Runs on success and on failure; _daoConn is cleared so GetLastInsertedID
                    // cannot run outside an update.
                    DAOFactory.ReleaseConnection(daoConn);
                    _daoConn = null;
                    // With no outer transaction, changes are accepted or rolled back now;
                    // otherwise the TransactionDone handler does it at commit or rollback.
                    if (trans == null)
                        _trans_TransactionDone(null, bSuccessfulTransaction);
                    // Push only if a Pop happened, that is, once a connection was taken; the two
                    // are paired at line 288.
                    if ((daoConn != null) && (_bUseDatasetPool))
                        _PushDataSet();

                    ProfilerManager.EndProfile("UPDATE");
                }
            }
            // After Update, a non-SharedBatch pooled DAO must have handed its DataSet back; one
            // still held means Pop and Push are out of balance.
            if (_bUseDatasetPool && _ds != null && _pMode != PoolingMode.SharedBatch)
                throw new InvalidOperationException("Error DataSet was not returned in DAO pool mode!");
        }

        private void _trans_TransactionDone(Privitix.DAO.Transaction trans, bool bSuccessful)
        {
            if (_pMode == PoolingMode.None)
            {
                if (bSuccessful)
                    _DataSet.AcceptChanges();
                else
                    _DataSet.RejectChanges();
            }
            else if (_pMode == PoolingMode.SingleRow)
            {
                // SingleRow already moved its values into the original set in
                // _CompletePooledUpdate, so there is nothing to do at the end of the transaction.
                return;
            }
            else if (_pMode == PoolingMode.SharedBatch)
            {
                if (bSuccessful)
                {
                    // A deferred pooled remove from PooledRemove is carried out now, once per
                    // table, from the original values.
                    if (_bPooledRemove)
                    {
                        _bPooledRemove = false;
                        foreach (string strTable in _dicPoolOriginal.Keys)
                        {
                            SharedBatch.GetSingleton().RemoveRowFromDatabase(_SharedBatchKey(strTable), strTable, _dicPoolOriginal[strTable]);
                        }
                    }
                    else
                    {
                        foreach (string strTable in _dictUpdateOrderNames.Values)
                        {
                            Dictionary<string, object> modified = _dicPoolModified[strTable];
                            if (modified.Count > 0)
                            {
                                Dictionary<string, object> original = _dicPoolOriginal[strTable];
                                // SharedBatch gets the original and the changed values; afterwards
                                // the changes are folded into the originals and cleared, so later
                                // reads see the committed state.
                                SharedBatch.GetSingleton().UpdateRow(_SharedBatchKey(strTable), strTable, original, modified);
                                foreach (string strCol in modified.Keys)
                                    original[strCol] = modified[strCol];
                                modified.Clear();
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Override this method to perform batch updates
        /// </summary>
        /// <returns></returns>
		protected virtual bool UpdateBatch(string strTableName)
		{
			return false;
		}

        /// <summary>
        /// Method that is called per batch upon.
        /// </summary>
        /// <param name="e">The event args</param>
        protected virtual void OnBatchUpdated(RowUpdatedEventArgs e)
        {
        }
        /// <summary>
        /// Method that is called after a new row has been added to the
        /// database. This implementation fetches the value of the identity
        /// column of the INSERTed row and uppdates the object representation
        /// with the value.
        /// </summary>
        /// <param name="e">The event args</param>
        protected virtual void OnRowInserted(RowUpdatedEventArgs e)
        {
            if (e.Errors != null)
            {
                throw e.Errors;
            }
            // After an INSERT the framework sometimes wants to UPDATE the row which fails since
            // we have not updated the data in the framework (that we have for example retrived
            // the AUTO_INCREMENT DB column and we need to update the object so that we have the same
            // data as the database.
            // Uppdate object with the value of the IDENTITY column
            // (if it had one, otherwise we get null)
            // We do this by marking column 0 in the row as not Read-Only

            object oLastInsert = GetLastInsertedID();
            // The ID is written back only when the driver returns a positive value; DBNull or a
            // value not above 0 leaves the row unchanged. The value must parse as a long.
            if (DBNull.Value != oLastInsert && long.Parse(oLastInsert.ToString()) > 0)
            {
                // Column 0 is taken to be the identity column; it is made writable so the
                // generated key can be stored and the row does not look changed again.
                e.Row.Table.Columns[0].ReadOnly = false;
                e.Row[0] = oLastInsert;
                // Skipping the row and accepting its changes stops the adapter from overwriting
                // the row or sending a follow-up UPDATE for it.
                e.Status = System.Data.UpdateStatus.SkipCurrentRow;
				e.Row.AcceptChanges();

                if (_bUseDatasetPool)
                {
                    DataTable table = e.Row.Table;
                    if (table.TableName == _strBaseTableName)
                        _oFirstBaseValue = oLastInsert;
                    // The generated key is also recorded as a pooled change, so it reaches the
                    // original values when the update completes.
                    _dicPoolModified[table.TableName][table.Columns[0].ColumnName] = oLastInsert;
                }
            }
        }

        protected virtual void OnRowUpdated(RowUpdatedEventArgs e)
        {}

        /// <summary>
        /// Returns the last inserted value of the IDENTITY column and
        /// MySQL AUTO_INCREMENT columns after an INSERT operation.
        /// </summary>
        /// <returns>The value of a IDENTITY column after an INSERT</returns>
        protected object GetLastInsertedID()
        {
            Transaction trans = Transaction.GetThreadTransaction();
            // Works only inside Update, while _daoConn is set; the query runs on the same
            // connection and transaction so it sees this session's insert.
            using (IDbCommand cmd = _daoConn.CreateCommand())
            {
                cmd.CommandText = _daoConn.SelectLastInsertedID();
                cmd.Connection = _daoConn.Connection;
                cmd.Transaction = trans != null ? (IDbTransaction)trans.NativeTransaction : null;
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Method that is invoked when a record is updated / inserted / deleted.
        /// This method checks if there is an error case in the UPDATE event.
        /// </summary>
        /// <param name="sender">The adapter</param>
        /// <param name="e">The events</param>
        private void _Adapter_RowUpdated(object sender, RowUpdatedEventArgs e)
        {
            // DBConcurrencyException is let through to the RecordsAffected check below, which
            // gives it to OnDataConcurrency; any other row error is rethrown.
            if (e.Errors != null &&
                    !(e.Errors.GetType().Equals(typeof(DBConcurrencyException))))
            {
                throw e.Errors;
            }
            if (e.StatementType == StatementType.Delete)
            {
                // _bRemoved reports only deletes of base-table rows.
                if (e.Row != null && e.Row.Table != null && e.Row.Table.TableName == this.BaseTableName)
                {
                    _bRemoved = true;
                }

                // A delete or update that touched no rows is treated as a concurrency conflict.
                if (e.RecordsAffected == 0)
                {
                    // Delete has not affected records - indicates data concurrency violation
                    OnDataConcurrency(e);
                }
            }
            else if (e.StatementType == StatementType.Insert)
            {
                OnRowInserted(e);
            }
            else if (e.StatementType == StatementType.Update)
            {
                if (e.RecordsAffected == 0)
                {
                    // Update has not affected records - indicates data concurrency violation
                    OnDataConcurrency(e);
                }
                else
                    OnRowUpdated(e);
            }
            else if (e.StatementType == StatementType.Batch)
            {
                OnBatchUpdated(e);
            }
        }

        private void _Adapter_RowUpdating(object sender, RowUpdatingEventArgs e)
        {
            if ((e.StatementType == StatementType.Insert))
            {
                if (e.StatementType == StatementType.Insert &&
                    (e.Row.Table.Columns.Contains("created") || e.Row.Table.Columns.Contains("server_time_stamp")))
                {
                    DateTime now = DateTime.UtcNow;
                    // Subtracting the millisecond part cuts the time to whole seconds, for example
                    // 12:00:05.734 becomes 12:00:05.000; the milliseconds go into
                    // server_time_stamp_ms.
                    DateTime dtTimestamp = now.AddMilliseconds((now.Millisecond * -1)); //truncate() -- seconds

                    foreach (DbParameter param in e.Command.Parameters)
                    {
                        // The value is written to the row, to the command parameter that has
                        // already been built, and to the pooled changes, so all three match the
                        // database.
                        if (param.SourceColumn == "created")
                        {
                            e.Row["created"] = dtTimestamp;
                            param.Value = dtTimestamp;
                            if (_bUseDatasetPool)
                                _dicPoolModified[e.Row.Table.TableName]["created"] = dtTimestamp;
                        }
                        else if (param.SourceColumn == "server_time_stamp")
                        {
                            e.Row["server_time_stamp"] = dtTimestamp;
                            param.Value = dtTimestamp;
                            if (_bUseDatasetPool)
                                _dicPoolModified[e.Row.Table.TableName]["server_time_stamp"] = dtTimestamp;
                        }
                        else if (param.SourceColumn == "server_time_stamp_ms")
                        {
                            e.Row["server_time_stamp_ms"] = now.Millisecond;
                            param.Value = now.Millisecond;
                            if (_bUseDatasetPool)
                                _dicPoolModified[e.Row.Table.TableName]["server_time_stamp_ms"] = now.Millisecond;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get/set the concurrency option for this DAO object.
        /// </summary>
        public ConcurrencyOption ConcurrencyOption
        {
            set { _concurrencyOption = value; }
            get { return _concurrencyOption; }
        }
        #endregion

        #region Implementation - Utility methods

        /// <summary>
        /// Method that can be used to execute non query SQL - such as INSERT
        /// or DROP TABLE SQL.
        /// </summary>
        /// <param name="strCommand">The SQL</param>
        /// <returns>void</returns>
        public virtual int ExecuteNonQuery(string strCommand)
        {
            int rows = 0;
            Transaction trans = Transaction.GetThreadTransaction();
            DAOConnector daoConn = DAOFactory.ResolveConnection();
            try
            {
                string strQueryLabel = GetProfilingSelectLabel(strCommand);
                ProfilerManager.Profile("EXECUTE", strQueryLabel);
                if (trans != null) trans.AddProfilingLabel(strQueryLabel);
                daoConn.QueryString = "EXECUTE " + strCommand;

                bool bRetry = false;
                do
                {
                    try
                    {
                        IDbCommand cmd = daoConn.CreateCommand();
                        cmd.CommandText = strCommand;
                        cmd.Connection = daoConn.Connection;
                        using (cmd)
                        {
                            cmd.Transaction = trans != null ? (IDbTransaction)trans.NativeTransaction : null;
                            rows = cmd.ExecuteNonQuery();
                            bRetry = false;
                        }
                    }
                    catch (Exception e)
                    {
                        bRetry = daoConn.RetryConnect(e, bRetry);
                    }
                } while (bRetry);
            }
            catch (Exception e)
            {
                throw new ExecuteDBException(
                    string.Format("Failed to execute '{0}'", strCommand), e);
            }
            finally
            {
                DAOFactory.ReleaseConnection(daoConn);
                ProfilerManager.EndProfile("EXECUTE");
            }
            return rows;
        }

        /// <summary>
        /// Like ExecuteNonQuery(string), for SQL with ? placeholders: arrValues are their values,
        /// in order (null is sent as DBNull).
        /// </summary>
        /// <param name="strCommand">The SQL</param>
        /// <param name="arrValues">The placeholder values</param>
        /// <returns>The number of rows affected</returns>
        public virtual int ExecuteNonQuery(string strCommand, params object[] arrValues)
        {
            int rows = 0;
            Transaction trans = Transaction.GetThreadTransaction();
            DAOConnector daoConn = DAOFactory.ResolveConnection();
            try
            {
                string strQueryLabel = GetProfilingSelectLabel(strCommand);
                ProfilerManager.Profile("EXECUTE", strQueryLabel);
                if (trans != null) trans.AddProfilingLabel(strQueryLabel);
                daoConn.QueryString = "EXECUTE " + strCommand;

                bool bRetry = false;
                do
                {
                    try
                    {
                        IDbCommand cmd = daoConn.CreateCommand();
                        cmd.CommandText = strCommand;
                        cmd.Connection = daoConn.Connection;
                        using (cmd)
                        {
                            cmd.Transaction = trans != null ? (IDbTransaction)trans.NativeTransaction : null;
                            foreach (object oValue in arrValues)
                            {
                                IDbDataParameter param = cmd.CreateParameter();
                                param.Value = oValue ?? DBNull.Value;
                                cmd.Parameters.Add(param);
                            }
                            rows = cmd.ExecuteNonQuery();
                            bRetry = false;
                        }
                    }
                    catch (Exception e)
                    {
                        bRetry = daoConn.RetryConnect(e, bRetry);
                    }
                } while (bRetry);
            }
            catch (Exception e)
            {
                throw new ExecuteDBException(
                    string.Format("Failed to execute '{0}'", strCommand), e);
            }
            finally
            {
                DAOFactory.ReleaseConnection(daoConn);
                ProfilerManager.EndProfile("EXECUTE");
            }
            return rows;
        }

        /// <summary>
        /// Execute a scalar SQL that returns a scalar value
        /// (aggregate function)
        /// </summary>
        /// <param name="strSQL">The SQL command</param>
        /// <returns>The scalar value or null</returns>
        public virtual object ExecuteScalar(string strSQL)
        {
            object o = null;
            Transaction trans = Transaction.GetThreadTransaction();
            DAOConnector daoConn = DAOFactory.ResolveConnection();
            try
            {
                string strQueryLabel = GetProfilingSelectLabel(strSQL);
                ProfilerManager.Profile("EXECUTE", strQueryLabel);
                if (trans != null)
                {
                    trans.AddProfilingLabel(strQueryLabel);
                }
                daoConn.QueryString = "EXECUTE " + strSQL;

                bool bRetry = false;
                do
                {
                    try
                    {
                        IDbCommand cmd = daoConn.CreateCommand();
                        cmd.CommandText = strSQL;
                        cmd.Connection = daoConn.Connection;
                        using (cmd)
                        {
                            cmd.Transaction = trans != null ? (IDbTransaction)trans.NativeTransaction : null;
                            o = cmd.ExecuteScalar();
                            bRetry = false;
                        }
                    }
                    catch (Exception e)
                    {
                        bRetry = daoConn.RetryConnect(e, bRetry);
                    }
                } while (bRetry);
            }
            catch (Exception e)
            {
                throw new ExecuteDBException(
                    string.Format("Error executing '{0}'", strSQL), e);
            }
            finally
            {
                DAOFactory.ReleaseConnection(daoConn);
                ProfilerManager.EndProfile("EXECUTE");
            }
            return o;
        }

        protected ListDictionary NewDataRows
        {
            get
            {
                if (_listNewDataRows == null) _listNewDataRows = new ListDictionary();
                return _listNewDataRows;
            }
        }

        /// <summary>
        /// Obsolete implementation for NON-pooled DAO
        /// </summary>
        /// <param name="ds"></param>
        protected virtual void OnDataSetCreated(DataSet ds)
        {}
        protected virtual bool DisablePoolingOnDataSetAccess
        {
            get { return false; }
        }
        /// <summary>
        /// Read-only property *link* to DataSet in the DAO object. If your object needs
        /// to the DataSet you may *add* custom tables using AddTable(). If you need
        /// to manipulate the original DataSet in some other way - feel free to do
        /// so by using this property
        /// </summary>
        public DataSet DataSet
        {
            get
            {
                if (_ds == null)
                {
                    if (_bUseDatasetPool && DisablePoolingOnDataSetAccess)
                    {
                            /* 
                             * NOTE: this is NOT the case if Object uses itself as a Adapter
                             * inside the object like VehicleDAO
                             * Also NOTE that using DataSet locks the DAO into wet-mode for the entire lifetime of the object
                             */
                        DisablePooling();
                    }
                    // Pooled DAOs must not hand out the DataSet, since it goes back to a shared
                    // pool; subclasses that allow it disable pooling for good.
                    if (_bUseDatasetPool)
                        throw new InvalidOperationException("Cannot be called for Pooled DAO");
                    if (_ds == null)
                    {
                        _ds = _DataSet;
                        _LegacyOnDataSetCreated();

                    }
                }
                return _ds;
            }
        }

        private void _LegacyOnDataSetCreated()
        {
            if (!_bUseDatasetPool && !_bLegacyOnDataSetCreatedCalled)
            {
                OnDataSetCreated(_ds);
                _bLegacyOnDataSetCreatedCalled = true;
            }
        }


        /// <summary>
        /// Private - internal asseccor of DataSet in dao
        /// </summary>
        private DataSet _DataSet
        {
            get
            {
                //Normal land
                if (_ds == null)
                {
                    _ds = new DataSet();
                    Profiling.ProfilerManager.Profile("DAO", this.GetType().ToString());
                    ProfilerManager.EndProfile("DAO");

                    if (_strBaseTableName != null)
                        AddTable(_strBaseTableName);
                }
                return _ds;
            }
        }

        /// <summary>
        /// Protected accessor to the first/base table in the DataSet
        /// in the child object. Is the same as calling
        /// DataSet.Tables[strTableName], but a bit nicer.
        /// </summary>
        protected DataTable BaseTable
        {
            // The base table is whatever sits at index 0 in the DataSet.
            get { return DataSet.Tables.Count > 0 ? DataSet.Tables[0] : null; }
            set
            {
                DataTable[] dataTables = new DataTable[this.DataSet.Tables.Count];
                this.DataSet.Tables.CopyTo(dataTables, 0);
                this.DataSet.Tables.Clear();
                // Replaces the table at index 0 and rebuilds the update order from the new table
                // order; every table's changes are accepted, so pending edits are lost.
                dataTables[0] = value;
                this._DataSet.Tables.AddRange(dataTables);

                this.DataTableUpdateOrder.Clear();
                int i = 0;
                foreach (DataTable dataTable in this.DataSet.Tables)
                {
                    this._dictUpdateOrderTables.Add(i++, dataTable);
                    dataTable.AcceptChanges();
                }
            }
        }
        /// <summary>
        /// Utility method for Update method.
        /// </summary>
        /// <param name="strTableName">The name of the table to build UPDATE, INSERT, SELECT adapter for</param>
        /// <param name="daoConn">A DAOConnection object representing an open connection</param>
        /// <returns>A DbDataAdapter set as the specified Update/Insert commands</returns>
        protected DbDataAdapter GetUpdateAdapter(string strTableName, DAOConnector daoConn)
        {
            // If adapter already exists, fetch it from connection object
            DbDataAdapter adapter = daoConn.GetDataAdapter(strTableName, this.ConcurrencyOption);
            if (adapter == null)
            {
                adapter = daoConn.CreateDataAdapter();
                adapter.TableMappings.Add("Table", strTableName);
                adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                adapter.SelectCommand = daoConn.CreateCommand();
                // "WHERE 1 = 0" returns no rows; it only gives the command builder and the schema
                // fill the column layout.
                adapter.SelectCommand.CommandText = string.Format("SELECT * FROM {0} WHERE 1 = 0", strTableName);
                adapter.SelectCommand.Connection = daoConn.Connection;
                Transaction trans = Transaction.GetThreadTransaction();
                adapter.SelectCommand.Transaction = trans != null ? trans.NativeTransaction : null;

                // Use command builder quick create INSERT, UPDATE and DELTE commands.
                DbCommandBuilder cmdBuilder = daoConn.CreateCommandBuilder();
                cmdBuilder.DataAdapter = adapter;
                // Optimistic compares all searchable values in the builder; LastUpdateWins uses
                // OverwriteChanges.
                cmdBuilder.ConflictOption = this.ConcurrencyOption == ConcurrencyOption.Optimistic ? 
                    ConflictOption.CompareAllSearchableValues : ConflictOption.OverwriteChanges;
                bool bRetry = false;
                do
                {
                    try
                    {
                        // Only building the INSERT is retried; the UPDATE and DELETE need a
                        // primary key, and their failure below is logged, not thrown.
                        adapter.InsertCommand = cmdBuilder.GetInsertCommand();
                        bRetry = false;
                    }
                    catch(Exception e)
                    {
                        bRetry = daoConn.RetryConnect(e, bRetry);
                    }
                } while (bRetry);

                try
                {
                    adapter.UpdateCommand = cmdBuilder.GetUpdateCommand();
                    adapter.DeleteCommand = cmdBuilder.GetDeleteCommand();
                }
                catch (Exception)
                {
                    // No primary key - only insert command will work - fine though
                    _nlog.Info<string>("Table '{0}' has no primary key. Only INSERT will be possible using default command builder", strTableName);
                }

                // The finished adapter is kept on the connection, so later updates of this table
                // with the same option reuse it.
                daoConn.AddDataAdapter(strTableName, this.ConcurrencyOption, adapter);
            }
            return adapter;
        }
        /// <summary>
        /// Accessor to the name of the base table in this DAO.
        /// </summary>
        protected string BaseTableName
        {
			get  
			{
		        if (_strBaseTableName == null)
			        _strBaseTableName = this.BaseTable.TableName;
            	return _strBaseTableName;
			}
        }
        /// <summary>
        /// Accessor to the base DataRow in this DAO.
        /// </summary>
        protected virtual DataRow BaseDataRow
        {
            get { return DerivedDataRow(BaseTableName); }
        }
        /// <summary>
        /// Read-only access to the hidden base table first value - non negative value
        /// if DAO is pooled
        /// </summary>
        protected object FirstValue
        {
            // Pooled DAOs read the cached key; non-pooled ones read column 0 of the base row,
            // which creates a detached row if the table is empty.
            get { return _bUseDatasetPool ? _oFirstBaseValue : BaseDataRow[0]; }
        }
        /// <summary>
        /// Accessor to a data row of a derived table in this DAO.
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        protected virtual DataRow DerivedDataRow(string strTableName)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            return _DerivedDataRow(strTableName);
        }

        public object GetOriginal(string strTableName, string strFieldName)
        {
            object oVal = null;
            // The table must have been added; an unknown table name throws KeyNotFoundException.
            _dicPoolOriginal[strTableName].TryGetValue(strFieldName, out oVal);
            return oVal;
        }

        public object GetModified(string strTableName, string strFieldName)
        {
            object oVal = null;
            _dicPoolModified[strTableName].TryGetValue(strFieldName, out oVal);
            return oVal;
        }

        public object GetCurrent(string strTableName, string strFieldName)
        {
            object oVal = null;
            _dicPoolModified[strTableName].TryGetValue(strFieldName, out oVal);
            // A pending null value falls through to the original, so a change set to null is not
            // seen here.
            if (oVal == null)
                _dicPoolOriginal[strTableName].TryGetValue(strFieldName, out oVal);
            return oVal;
        }

        DataRow _DerivedDataRow(string strTableName)
        {
            DataRow dr = null;
            // A cached row that has since been detached, for example after Rows.Clear in Fill, is
            // looked up again.
            if (!_rowMap.TryGetValue(strTableName, out dr) ||  dr.RowState == DataRowState.Detached)
            {
                DataRowCollection drc = _DataSet.Tables[strTableName].Rows;
                if (drc.Count > 0)
                    dr = drc[0];
                else
                {
                    // With no rows, one detached new row per table is created and remembered, so
                    // repeated setters fill the same row that Update will insert.
                    dr = (DataRow)NewDataRows[strTableName];
                    if (dr == null)
                    {
                        dr = _DataSet.Tables[strTableName].NewRow();
                        NewDataRows.Add(strTableName, dr);
                    }
                }
                _rowMap[strTableName] = dr;
            }
            return dr;
        }

        protected DataRow FindRow(string strTableName, Predicate<DataRow> pred)
        {
            DataRow r = null;
            foreach (DataRow dataRow in DataSet.Tables[strTableName].Rows)
            {
                if (dataRow.RowState == DataRowState.Deleted)
                    continue;
                if (pred(dataRow))
                {
                    r = dataRow;
                    break;
                }
            }
            return r;
        }

        /// <summary>
        /// Protected accessor to the general table update order. By default the
        /// tables are updated in the order that they were added ascending. This
        /// accessor allows the child object to set a custom update order.
        /// </summary>
        protected virtual SortedDictionary<int, DataTable> DataTableUpdateOrder
        {
            get { return _dictUpdateOrderTables; }
            set { _dictUpdateOrderTables = value; }
        }

        /// <summary>
        /// Method that is used to add a table to the DAO's DataSet. This
        /// can be useful when you are fetching larger queries with multiple joins.
        /// Use DataSet property to get direct access to the DataSet.
        /// </summary>
        /// <param name="strTableName">The name of the table</param>
        public virtual DataTable AddTable(string strTableName)
        {
            DataTable table = null;
            if (_bUseDatasetPool)
            {
                if (_strBaseTableName == null)
                    _strBaseTableName = strTableName;
                // A table already registered is skipped, so its pending changes and original
                // values survive a second AddTable.
                if (!_dicPoolModified.ContainsKey(strTableName))
                {
                    // Column names match without regard to case, as DataRow columns do (MariaDB gives
                    // the schema's lower-case names where the code asks e.g. for "IMEI").
                    _dicPoolModified[strTableName] = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    _dicPoolOriginal[strTableName] = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    // Update order is the order tables were added: the next free index, counting
                    // from 0.
                    _dictUpdateOrderNames.Add(_dictUpdateOrderNames.Count, strTableName);
                    // The pool key grows with each table added, for example "vehicle" and then
                    // "vehicle+driver"; adding the same table twice does not change it.
                    if (_strPoolKey == null)
                        _strPoolKey = strTableName;
                    else
                        _strPoolKey = _strPoolKey + "+" + strTableName;
                }
            }
            else
            {
                table = _AddTable(strTableName);
                if (table != null)
                    _dictUpdateOrderTables.Add(_dictUpdateOrderTables.Count, table);
            }
            return table;
        }

        private string[] _PrimaryKeys(string strTableName)
        {
            string[] strPrimKeys = DAOCache.GetPrimaryKeys(strTableName);
            if (strPrimKeys == null)
            {
                _AddTable(strTableName); // Caching for next time
                // Can still be null if the schema has no primary key; _SharedBatchKey would then
                // throw.
                strPrimKeys = DAOCache.GetPrimaryKeys(strTableName);
                // In pooled mode _AddTable has just created a DataSet only to read the key schema;
                // dropping it keeps the rule that _ds is null outside a Pop/Push pair, which
                // Update and Fill check.
                if(_bUseDatasetPool)
                    _ds = null;
            }
            return strPrimKeys;
        }

        private DataTable _AddTable(string strTableName)
        {
            // Do we have a datatable with this name in cache
            DataTable table = DAOCache.GetDataTableClone(strTableName); // This is a deep copy
            if (table == null)
            {
                DataSet ds = new DataSet();
                DAOConnector daoConn = DAOFactory.ResolveConnection();
                DbDataAdapter adapter = null;
                try
                {
                    bool bRetry = false;
                    do
                    {
                        try
                        {
                            Transaction trans = Transaction.GetThreadTransaction();
                            DbCommand cmd = daoConn.CreateCommand();
                            cmd.CommandText = "SELECT * FROM " + strTableName + " WHERE 1 = 0";
                            cmd.Connection = daoConn.Connection;
                            cmd.Transaction = trans != null ? trans.NativeTransaction : null;
                            adapter = daoConn.CreateDataAdapter();
                            adapter.TableMappings.Add("Table", strTableName);
                            adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                            adapter.SelectCommand = cmd;
                            adapter.Fill(ds);
                            bRetry = false;
                        }
                        catch (Exception e)
                        {
                            bRetry = daoConn.RetryConnect(e, bRetry);
                            _DisposeAdapter(adapter);
                        }
                    } while (bRetry);
                }
                finally
                {
                    _DisposeAdapter(adapter);
                    DAOFactory.ReleaseConnection(daoConn);
                }

                table = ds.Tables[strTableName];
                // For the MySQL connector, unsigned primary-key columns are treated as
                // AUTO_INCREMENT so inserts can leave them out, and unsigned types become signed.
                if (daoConn.GetType().ToString() == "Privitix.MySQL.MySQLConnector")
                {
                    foreach (DataColumn dataColumn in table.PrimaryKey)
                    {
                        if (dataColumn.DataType == typeof(uint) ||
                            dataColumn.DataType == typeof(ulong))
                        {
                            // For insert statements like create update etc we need this value to be set
                            dataColumn.AutoIncrement = true;
                        }
                    }
                    foreach (DataColumn column in table.Columns)
                    {
                        if (column.DataType == typeof(uint))
                        {
                            // Just convert uint to int since .Net framework does not support unsigned ants.
                            // Ok we will only get 31 bits of data then
                            column.DataType = typeof(int);
                        }
                        else if (column.DataType == typeof(ulong))
                        {
                            // Just convert ulong to long since .Net framework does not support unsigned longs.
                            // Ok we will only get 63 bits of data then
                            column.DataType = typeof(long);
                        }


                    }
                }
                // The schema is stored with the type changes already made, and a fresh copy is
                // handed out, so this DAO never holds the cached instance.
                DAOCache.CacheDataTable(table, strTableName); // Cache a deep copy
                table = DAOCache.GetDataTableClone(strTableName);
            }
            // If the DataSet already has a table of this name, the new copy is returned but is not
            // the one in the DataSet.
            if (!_DataSet.Tables.Contains(strTableName))
            {
                _DataSet.Tables.Add(table);
            }
            return table;
        }

        /// <summary>
        /// Returns true if your DAO conatins any modified data
        /// that needs to be updated to the database. This just
        /// encapsulates the DataSet's HasChanges()
        /// </summary>
        public bool IsModified
        {
            get
            {
                if (_bUseDatasetPool)
                {
                    foreach (Dictionary<string, object> dict in _dicPoolModified.Values)
                    {
                        if (dict.Count > 0)
                            return true;
                    }
                    if (_bPooledRemove)
                        return true;
                }
                else
                {
                    return _DataSet.HasChanges();
                }
                return false;
            }
        }

        /// <summary>
        /// Indicates whether there were no rows found in your derived DAO object
        /// for the base table when there was a call to Find(MyCustomDAO dao).
        /// It does not matter whether you fetched the base DAO object using
        /// Find(MyCustomDAO dao) or MyCustomDAO.GetInstance - this method will
        /// return true if there were no derived DAO objects with your base DAO
        /// object. If your base DAO object is pooled this method will only
        /// return wether the dao object has derived fields or not. If DAO is only
        /// used as base-row there must be check against Global time of last query against
        /// DB.
        /// </summary>
        public virtual bool IsBaseNew
        {
            // Pooled: new only when no original values were loaded and no key was set; an insert's
            // generated key sets _oFirstBaseValue, so the row is no longer new.
            get { return _bUseDatasetPool ? 
                    (_dicPoolOriginal[_strBaseTableName].Count == 0 && _oFirstBaseValue == null)
                    : (IsBaseEmpty || BaseDataRow.RowState == DataRowState.Added); }
        }

        /// <summary>
        /// Indicates whether there were no rows found in your derived DAO object
        /// for the base table when there was a call to Find(MyCustomDAO dao).
        /// It does not matter whether you fetched the base DAO object using
        /// Find(MyCustomDAO dao) or MyCustomDAO.GetInstance - this method will
        /// return true if there were no derived DAO objects with your base DAO
        /// object.  When DAO is pooled multiple levels of SELECT results are allowed - one
        /// base level and consequence levels - as long as the base level contains exactly one row
        /// </summary>
        public virtual bool IsBaseEmpty
        {
            get
            {
                // Pooled: empty only when there are neither loaded nor pending values for the base
                // table.
                return _bUseDatasetPool? (_dicPoolOriginal[_strBaseTableName].Count == 0 && _dicPoolModified[_strBaseTableName].Count == 0)
                    : BaseTable.Rows.Count == 0; 
            }
        }

        /// <summary>
        /// Indicates whether there was more than one row found in the base table
        /// </summary>
        public bool IsMultipleRows
        {
            get { return _bMultipleRows; }
        }

        /// <summary>
        /// Indicates whether there was more than one row found when we called Find
        /// </summary>
        /// <param name="strTableName">The name of the table you wish to check whether
        /// it is empty for the current base DAO object</param>
        /// <returns>true/false</returns>
        public virtual bool IsDerivedTableEmpty(string strTableName)
        {
            return _bUseDatasetPool ? (_dicPoolOriginal[strTableName].Count == 0 && _dicPoolModified[strTableName].Count == 0)
                : DataSet.Tables[strTableName].Rows.Count == 0;
        }
        /// <summary>
        /// Event subscribed functions in subsequent layer who like to handle content of result set
        /// before query cache is filled again
        /// </summary>
        public event LoadedHandler Loaded;
        /// <summary>
        /// Load is called right after remote connection is made
        /// NOT if cache is active
        /// </summary>
        /// <param name="strTableName"></param>
        protected virtual void OnLoaded(string strTableName)
        {
            // Loaded is not raised while a shared-batch resync is running.
            if (!_bSharedBatchResync && Loaded != null)
                Loaded(this, strTableName);
        }
        /// <summary>
        /// This method is used to fill the child object's DataSet with
        /// data. Often this method is only used internally in the
        /// child object when fetching data into the object.
        /// </summary>
        /// <param name="strSelect">The SELECT SQL used to fill the
        /// table</param>
        public virtual void Fill(string strSelect)
        {
            Fill(strSelect, BaseTableName);
        }

        /// <summary>
        /// This method is used to fill the child object's DataSet with
        /// data. Often this method is only used internally in the
        /// child object when fetching data into the object.
        /// </summary>
        /// <param name="strSelect">The SELECT SQL used to fill the
        /// table.</param>
        /// <param name="strTableName">The name of the table in the DAO
        /// to fill.</param>
        public virtual void Fill(string strSelect, string strTableName)
        {
            DataTable table = null;
            if (_bUseDatasetPool)
            {
            }
            else
            {
                _LegacyOnDataSetCreated();
                table = _DataSet.Tables[strTableName];
                if (table == null)
                    throw new InvalidOperationException(string.Format("Table {0} is not added. Use AddTable()", strTableName));
                table.Rows.Clear();
            }

            // The cached row for the table is dropped, so the next DerivedDataRow sees the newly
            // filled rows.
            if (_rowMap.ContainsKey(strTableName))
                _rowMap.Remove(strTableName); 
            bool bSuccess = false;
            // With the query cache on, no connection is taken up front; one is taken only when the
            // cache misses.
            DAOConnector daoConn = CanUseQueryCache ? null : DAOFactory.ResolveConnection();
            try
            {
                if (_bUseDatasetPool)
                {
                    _PopDataSet();
                    _PreparePooledFill(strTableName);
                    table = _DataSet.Tables[strTableName];
                }
                long lNow = -1;
                // On a cache miss lNow stays at -1 and is passed on to Cache.
                bool bCacheFill = CanUseQueryCache && QueryCache.GetInstance().TryFill(strSelect, table, out lNow);
                if (!bCacheFill)
                {
                    daoConn = daoConn ?? DAOFactory.ResolveConnection();
                    _FillTable(strSelect, table, daoConn);
                    if(CanUseQueryCache)
                    {
                        QueryCache.GetInstance().Cache(strSelect, table, lNow);
                    }
                }
                bSuccess = true;
                  
            }
            finally
            {
                DAOFactory.ReleaseConnection(daoConn);
                if (_bUseDatasetPool)
                {
                    // The pooled dictionaries are reloaded from the table while the DataSet is
                    // still held; on failure the extra Push here means the Push below has to take
                    // the depth back to zero.
                    _CompletePooledFill(bSuccess, strTableName);
                    if (!bSuccess)
                        _PushDataSet();
                }
            }
            if (!_bSharedBatchResync)
                OnLoaded(strTableName);
            if (_bUseDatasetPool)
                _PushDataSet();
            // When the depth is back to zero, the DataSet must have been returned; Fill nested
            // inside Update leaves depth above zero and is allowed.
            if (_bUseDatasetPool && (_ds != null && _iPopCallDepth == 0))
                throw new InvalidOperationException("Error DataSet was not returned in DAO pool mode!");
        }


        private void _FillTable(string strSelect, DataTable table, DAOConnector daoConn)
        {
            DbDataAdapter adapter = null;
            try
            {
                Transaction trans = Transaction.GetThreadTransaction();
                adapter = daoConn.CreateDataAdapter();
                DbCommand cmd = daoConn.CreateCommand();
                cmd.CommandText = strSelect;
                adapter.SelectCommand = cmd;
                bool bRetry = false;
                do
                {
                    try
                    {
                        Privitix.Profiling.ProfilerManager.Profile("SELECT", GetProfilingSelectLabel(strSelect));
                        daoConn.QueryString = strSelect;
                        adapter.SelectCommand.Connection = daoConn.Connection;
                        adapter.SelectCommand.Transaction = trans != null ? trans.NativeTransaction : null;
                        // The time is taken just before each try, so QueryTimeStamp is the start
                        // of the last attempt.
                        _dtLastQueryTimeStamp = DateTime.UtcNow;
                        adapter.Fill(table);
                        bRetry = false;
                        // IsMultipleRows reflects only the last fill of any table.
                        _bMultipleRows = table.Rows.Count > 1;
                    }
                    catch (Exception e)
                    {
                        bRetry = daoConn.RetryConnect(e, bRetry);
                    }
                    finally
                    {
                        Privitix.Profiling.ProfilerManager.EndProfile("SELECT");
                    }
                } while (bRetry);
            }
            catch (Exception e)
            {
                throw new FillException(
                    string.Format("Database error - could not fill data SQL: {0}", strSelect), e);
            }
            finally
            {
                _DisposeAdapter(adapter);
            }
        }

        private void _DisposeAdapter(IDbDataAdapter adapter)
        {
            if (adapter != null)
            {
                if(adapter.SelectCommand != null)
                    adapter.SelectCommand.Dispose();
                if (adapter.UpdateCommand != null)
                    adapter.UpdateCommand.Dispose();
                if (adapter.InsertCommand != null)
                    adapter.InsertCommand.Dispose();
                if (adapter.DeleteCommand != null)
                    adapter.DeleteCommand.Dispose();
            }
        }

        protected virtual bool CanUseQueryCache
        {
            get { return false; }
        }

        /// <summary>
        /// Protected helper method to get the bounding box for a specified row if the row
        /// is of a bounding box type. Use this method to ease the reading of a bounding box
        /// from a DataRow.
        /// </summary>
        /// <param name="row">The row of a bounding box type (as in - a min, max row)</param>
        /// <returns>BoundingBoxBag representation of the row</returns>
        protected BoundingBox GetBoundingBox(DataRow row)
        {
            DateTime minTime = DateTime.MinValue;
            DateTime maxTime = DateTime.MaxValue;

            if (row.Table.Columns.Contains("min_time_stamp"))
            {
                minTime = row.Table.Columns.Contains("min_milliseconds") ?
                    GetUtcDateTimeWithMilliSeconds("min_time_stamp", "min_milliseconds", row)
                    : GetUtcDateTime("min_time_stamp", row);
            }
            if (row.Table.Columns.Contains("max_time_stamp"))
            {

                maxTime = row.Table.Columns.Contains("max_milliseconds") ?
                    GetUtcDateTimeWithMilliSeconds("max_time_stamp", "max_milliseconds", row)
                    : GetUtcDateTime("max_time_stamp", row);
            }
            BoundingBox bbBag = new BoundingBox(
                GetDouble("min_longitude", row),
                GetDouble("max_longitude", row),
                GetDouble("min_latitude", row),
                GetDouble("max_latitude", row),
                GetDouble("min_altitude", row),
                GetDouble("max_altitude", row),
                0d,
                0d,
                minTime,
                maxTime);

            return bbBag;
        }

        protected BoundingBox _PooledGetBoundingBox(string strTableName)
        {
            DateTime minTime = DateTime.MinValue;
            DateTime maxTime = DateTime.MaxValue;

            if (_dicPoolOriginal[strTableName].ContainsKey("min_time_stamp"))
            {
                minTime = _dicPoolOriginal[strTableName].ContainsKey("min_milliseconds") ?
                    GetUtcDateTimeWithMilliSeconds(strTableName, "min_time_stamp", "min_milliseconds")
                    : GetUtcDateTime(strTableName, "min_time_stamp");
            }
            if (_dicPoolOriginal[strTableName].ContainsKey("max_time_stamp"))
            {

                maxTime = _dicPoolOriginal[strTableName].ContainsKey("max_milliseconds") ?
                    GetUtcDateTimeWithMilliSeconds(strTableName, "max_time_stamp", "max_milliseconds")
                    : GetUtcDateTime(strTableName, "max_time_stamp");
            }
            BoundingBox bbBag = new BoundingBox(
                GetDouble(strTableName, "min_longitude"),
                GetDouble(strTableName, "max_longitude"),
                GetDouble(strTableName, "min_latitude"),
                GetDouble(strTableName, "max_latitude"),
                GetDouble(strTableName, "min_altitude"),
                GetDouble(strTableName, "max_altitude"),
                0d,
                0d,
                minTime,
                maxTime);

            return bbBag;
        }
        /// <summary>
        /// Protected helper method to get the bounding box for the base row
        /// if the base table is of a bouding box type. Use this method to ease the reading
        /// of a bounding box from a DataRow
        /// </summary>
        /// <returns>BoundingBoxBag representation of the base row</returns>
        protected BoundingBox GetBoundingBox()
        {
            return _bUseDatasetPool ? _PooledGetBoundingBox(_strBaseTableName) :
             GetBoundingBox(BaseDataRow);
        }

        /// <summary>
        /// Protected helper method to set the bounding box for the base row
        /// if the base table is of a bouding box type. Use this method to ease the setting
        /// of a bounding box to the base DataRow
        /// </summary>
        /// <param name="bbBag">The loaded/created BoundingBoxBag</param>
        protected void SetBoundingBox(BoundingBox bbBag)
        {
            if (_bUseDatasetPool)
                _PooledSetBoundingBox(_strBaseTableName, bbBag);
            else
                SetBoundingBox(BaseDataRow, bbBag);

        }

        /// <summary>
        /// Protected helper method to set the bounding box for the given row
        /// if the row is of a bouding box type. Use this method to ease the setting
        /// of a bounding box to the given DataRow.
        /// </summary>
        /// <param name="row">The row</param>
        /// <param name="bbBag">The loaded/created BoundingBoxBag</param>
        protected void SetBoundingBox(DataRow row, BoundingBox bbBag)
        {
            if (bbBag == null)
                throw new ArgumentNullException("DAOBase.SetBoundingBox() argument BoundingBox may not be null");

            SetDouble(row, "min_longitude", bbBag.MinX);
            SetDouble(row, "max_longitude", bbBag.MaxX);
            SetDouble(row, "min_latitude", bbBag.MinY);
            SetDouble(row, "max_latitude", bbBag.MaxY);
            SetDouble(row, "min_altitude", bbBag.MinZ);
            SetDouble(row, "max_altitude", bbBag.MaxZ);
            if (row.Table.Columns.Contains("min_time_stamp"))
            {
                if (row.Table.Columns.Contains("min_milliseconds"))
                {
                    SetUtcDateTimeWithMilliseconds(row, "min_time_stamp", "min_milliseconds", bbBag.MinTime);
                }
                else
                {
                    SetUtcDateTime(row, "min_time_stamp", bbBag.MinTime);
                }
            }
            if (row.Table.Columns.Contains("max_time_stamp"))
            {
                if (row.Table.Columns.Contains("max_milliseconds"))
                {
                    SetUtcDateTimeWithMilliseconds(row, "max_time_stamp", "max_milliseconds", bbBag.MaxTime);
                }
                else
                {
                    SetUtcDateTime(row, "max_time_stamp", bbBag.MaxTime);
                }
            }
        }

        private void _PooledSetBoundingBox(string strTableName, BoundingBox bbBag)
        {
            if (bbBag == null)
                throw new ArgumentNullException("DAOBase.SetBoundingBox() argument BoundingBox may not be null");

            SetDouble(strTableName, "min_longitude", bbBag.MinX);
            SetDouble(strTableName, "max_longitude", bbBag.MaxX);
            SetDouble(strTableName, "min_latitude", bbBag.MinY);
            SetDouble(strTableName, "max_latitude", bbBag.MaxY);
            SetDouble(strTableName, "min_altitude", bbBag.MinZ);
            SetDouble(strTableName, "max_altitude", bbBag.MaxZ);
            SetUtcDateTimeWithMilliseconds(strTableName, "min_time_stamp", "min_milliseconds", bbBag.MinTime);
            SetUtcDateTimeWithMilliseconds(strTableName, "max_time_stamp", "max_milliseconds", bbBag.MaxTime);
        }

        /// <summary>
        /// Protected helper method to get the track point for the base row
        /// if the base table is of a track point structure type. Use this method to ease the reading
        /// of a track point from a base DataRow
        /// </summary>
        /// <returns>A Track point</returns>
        protected TrackPoint GetTrackPoint()
        {
            return _bUseDatasetPool ? _PooledGetTrackPoint(_strBaseTableName) : GetTrackPoint(BaseDataRow);
        }

        private TrackPoint _PooledGetTrackPoint(string strTableName)
        {
            DateTime utc;
            long id = 0;
            if (_dicPoolOriginal[strTableName].ContainsKey("track_data_id"))
            {
                id = GetLong(strTableName, "track_data_id");
            }
            if (_dicPoolOriginal[strTableName].ContainsKey("milliseconds"))
            {
                utc = GetUtcDateTimeWithMilliSeconds(strTableName, "time_stamp", "milliseconds");
            }
            else
            {
                utc = GetUtcDateTime(strTableName, "time_stamp");
            }
            Position position = new Position(
                GetDouble(strTableName, "longitude"),
                GetDouble(strTableName, "latitude"),
                GetDouble(strTableName, "altitude"));
            Velocity velocity = new Velocity(
                GetDouble(strTableName, "ground_speed"),
                GetDouble(strTableName, "heading"));
            bool bValid = true;
            if (_dicPoolOriginal[strTableName].ContainsKey("valid"))
            {
                bValid = GetBool(strTableName, "valid");
            }
            return new TrackPoint(position, velocity, utc, bValid, id);
        }

        /// <summary>
        /// Protected helper method to get the track point for the specified row
        /// if the base table is of a track point structure type. Use this method to ease the reading
        /// of a track point from a DataRow.
        /// </summary>
        /// <returns>A Track point</returns>
        protected TrackPoint GetTrackPoint(DataRow dataRow)
        {
            DateTime utc;
            long id = 0;
            if (dataRow.Table.Columns.Contains("track_data_id"))
            {
                id = GetLong("track_data_id", dataRow);
            }
            if (dataRow.Table.Columns.Contains("milliseconds"))
            {
                utc = GetUtcDateTimeWithMilliSeconds("time_stamp", "milliseconds", dataRow);
            }
            else
            {
                utc = GetUtcDateTime("time_stamp", dataRow);
            }
            // Missing optional columns default to id 0, valid true, and the time_stamp's own
            // milliseconds.
            Privitix.Geo.Position position = new Position(
                GetDouble("longitude", dataRow),
                GetDouble("latitude", dataRow),
                GetDouble("altitude", dataRow));
            Velocity velocity = new Velocity(
                GetDouble("ground_speed", dataRow),
                GetDouble("heading", dataRow));
            bool bValid = true;
            if (dataRow.Table.Columns.Contains("valid"))
            {
                bValid = GetBool("valid", dataRow);
            }
            return new TrackPoint(position, velocity, utc, bValid, id);
        }

        /// <summary>
        /// Protected helper method to set the track point in the base row
        /// if the base table is of a track point structure type. Use this method to ease the setting
        /// of a track point in a base DataRow.
        /// </summary>
        /// <param name="tp">The track point</param>
        protected void SetTrackPoint(TrackPoint tp)
        {
            if (_bUseDatasetPool)
                _PooledSetTrackPoint(_strBaseTableName, tp);
            else
                SetTrackPoint(BaseDataRow, tp);
        }

        private void _PooledSetTrackPoint(string strTableName, TrackPoint tp)
        {
            if (tp.ID != 0)
                SetLong(strTableName, "track_data_id", tp.ID);
            SetUtcDateTimeWithMilliseconds(strTableName, "time_stamp", "milliseconds", tp.UTC);
            SetDouble(strTableName, "longitude", tp.Position != null ?
                tp.Position.Longitude : 0d);
            SetDouble(strTableName, "latitude", tp.Position != null ?
                tp.Position.Latitude : 0d);
            SetDouble(strTableName, "altitude", tp.Position != null ?
                tp.Position.Altitude : 0d);
            SetDouble(strTableName, "ground_speed", tp.Velocity != null ?
                tp.Velocity.GroundSpeed : 0d);
            SetDouble(strTableName, "heading", tp.Velocity != null ?
                tp.Velocity.Heading : 0d);
            SetBool(strTableName, "valid", tp.Valid);
            return;
        }

        /// <summary>
        /// Protected helper method to set the track point in the row
        /// if the base table is of a track point structure type. Use this method to ease the setting
        /// of a track point in a DataRow.
        /// </summary>
        /// <param name="row">The row</param>
        /// <param name="tp">The track point</param>
        protected void SetTrackPoint(DataRow row, TrackPoint tp)
        {
            // An ID of 0 means the point has no ID yet, so the id column is left as it is.
            if (tp.ID != 0 && row.Table.Columns.Contains("track_data_id"))
            {
                SetLong(row, "track_data_id", tp.ID);
            }
            if (row.Table.Columns.Contains("milliseconds"))
            {
                SetUtcDateTimeWithMilliseconds(row, "time_stamp", "milliseconds", tp.UTC);
            }
            else
            {
                SetUtcDateTime(row, "time_stamp", tp.UTC);
            }
            SetDouble(row, "longitude", tp.Position != null ?
                tp.Position.Longitude : 0d);
            SetDouble(row, "latitude", tp.Position != null ?
                tp.Position.Latitude : 0d);
            SetDouble(row, "altitude", tp.Position != null ?
                tp.Position.Altitude : 0d);
            SetDouble(row, "ground_speed", tp.Velocity != null ?
                tp.Velocity.GroundSpeed : 0d);
            SetDouble(row, "heading", tp.Velocity != null ?
                tp.Velocity.Heading : 0d);
            if (row.Table.Columns.Contains("valid"))
            {
                SetBool(row, "valid", tp.Valid);
            }
        }

        /// <summary>
        /// Protected helper method to get the track point for the base row
        /// if the base table is of a track point structure type. Use this method to ease the reading
        /// of a track point from a base DataRow
        /// </summary>
        /// <returns>A Track point</returns>
        protected TrackPoint GetTrackPointv5()
        {
            return _bUseDatasetPool ? _PooledGetTrackPointv5(_strBaseTableName) : GetTrackPointv5(BaseDataRow);
        }

        /// <summary>
        /// Protected helper method to get the track point for the specified row
        /// if the base table is of a track point structure type. Use this method to ease the reading
        /// of a track point from a DataRow.
        /// </summary>
        /// <returns>A Track point</returns>
        protected virtual TrackPoint GetTrackPointv5(DataRow dataRow)
        {
            // Coordinates are stored as integers and converted back through
            // DAODataConversion.IntToCoordinate; all columns must exist here, unlike
            // GetTrackPoint.
            return new TrackPoint(
                new Position(
                    IntToCoordinate(GetInteger("longitude", dataRow)),
                    IntToCoordinate(GetInteger("latitude", dataRow)),
                    GetFloat("altitude", dataRow)),
                new Velocity(
                    GetFloat("ground_speed", dataRow),
                    GetFloat("heading", dataRow)),
                    GetUtcDateTimeWithMilliSeconds("time_stamp", "milliseconds", dataRow),
                    GetBool("valid", dataRow),
                    GetLong("track_data_id", dataRow));
        }
        private TrackPoint _PooledGetTrackPointv5(string strTableName)
        {
            DateTime utc;
            long id = 0;
            if (_dicPoolOriginal[strTableName].ContainsKey("track_data_id"))
            {
                id = GetLong(strTableName, "track_data_id");
            }
            if (_dicPoolOriginal[strTableName].ContainsKey("milliseconds"))
            {
                utc = GetUtcDateTimeWithMilliSeconds(strTableName, "time_stamp", "milliseconds");
            }
            else
            {
                utc = GetUtcDateTime(strTableName, "time_stamp");
            }
            Position position = new Position(
                IntToCoordinate(GetInteger(strTableName, "longitude")),
                IntToCoordinate(GetInteger(strTableName, "latitude")),
                GetFloat(strTableName, "altitude"));
            Velocity velocity = new Velocity(
                GetFloat(strTableName, "ground_speed"),
                GetFloat(strTableName, "heading"));
            bool bValid = true;
            if (_dicPoolOriginal[strTableName].ContainsKey("valid"))
            {
                bValid = GetBool(strTableName, "valid");
            }
            return new TrackPoint(position, velocity, utc, bValid, id);
        }
        /// <summary>
        /// Protected helper method to set the track point in the base row
        /// if the base table is of a track point structure type. Use this method to ease the setting
        /// of a track point in a base DataRow.
        /// </summary>
        /// <param name="tp">The track point</param>
        protected void SetTrackPointv5(TrackPoint tp)
        {
            if (_bUseDatasetPool)
                _PooledSetTrackPointv5(_strBaseTableName, tp); 
            else
                SetTrackPointv5(BaseDataRow, tp);
        }

        /// <summary>
        /// Protected helper method to set the track point in the row
        /// if the base table is of a track point structure type. Use this method to ease the setting
        /// of a track point in a DataRow.
        /// </summary>
        /// <param name="row">The row</param>
        /// <param name="tp">The track point</param>
        protected virtual void SetTrackPointv5(DataRow row, TrackPoint tp)
        {
            if (tp.ID != 0 && row.Table.Columns.Contains("track_data_id"))
            {
                SetLong(row, "track_data_id", tp.ID);
            }
            if (tp.Position != null)
            {
                SetInteger(row, "latitude", 
                    Privitix.DAO.DAODataConversion.CoordinateToInt(tp.Position.Latitude));
                SetInteger(row, "longitude", 
                    Privitix.DAO.DAODataConversion.CoordinateToInt(tp.Position.Longitude));
                SetFloat(row, "altitude", (float)tp.Position.Altitude);
                // The _mod columns mirror the main values, and deleted_mod is always cleared on
                // each write.
                SetInteger(row, "latitude_mod", 
                    Privitix.DAO.DAODataConversion.CoordinateToInt(tp.Position.Latitude));
                SetInteger(row, "longitude_mod", 
                    Privitix.DAO.DAODataConversion.CoordinateToInt(tp.Position.Longitude));
            }
            float velocity = tp.Velocity != null ?
                (float)tp.Velocity.GroundSpeed : (float)0.0;
            float heading = tp.Velocity != null ?
                (float)tp.Velocity.Heading : (float)0.0;
            SetFloat(row, "ground_speed", velocity);
            SetFloat(row, "heading", heading);
            SetFloat(row, "ground_speed_mod", velocity);
            SetFloat(row, "heading_mod", heading);
            SetUtcDateTimeWithMilliseconds(row, "time_stamp", "milliseconds", tp.UTC);
            SetBool(row, "valid", tp.Valid);
            SetBool(row, "valid_mod", tp.Valid);
            SetBool(row, "deleted_mod", false);
        }

        private void _PooledSetTrackPointv5(string strTableName, TrackPoint tp)
        {
            if (tp.ID != 0)
                SetLong(strTableName, "track_data_id", tp.ID);
            if (tp.Position != null)
            {
                SetInteger(strTableName, "latitude",
                    Privitix.DAO.DAODataConversion.CoordinateToInt(tp.Position.Latitude));
                SetInteger(strTableName, "longitude",
                    Privitix.DAO.DAODataConversion.CoordinateToInt(tp.Position.Longitude));
                SetFloat(strTableName, "altitude", (float)tp.Position.Altitude);
                SetInteger(strTableName, "latitude_mod",
                    Privitix.DAO.DAODataConversion.CoordinateToInt(tp.Position.Latitude));
                SetInteger(strTableName, "longitude_mod",
                    Privitix.DAO.DAODataConversion.CoordinateToInt(tp.Position.Longitude));
            }
            float velocity = tp.Velocity != null ?
                (float)tp.Velocity.GroundSpeed : (float)0.0;
            float heading = tp.Velocity != null ?
                (float)tp.Velocity.Heading : (float)0.0;
            SetFloat(strTableName, "ground_speed", velocity);
            SetFloat(strTableName, "heading", heading);
            SetFloat(strTableName, "ground_speed_mod", velocity);
            SetFloat(strTableName, "heading_mod", heading);
            SetUtcDateTimeWithMilliseconds(strTableName, "time_stamp", "milliseconds", tp.UTC);
            SetBool(strTableName, "valid", tp.Valid);
            SetBool(strTableName, "valid_mod", tp.Valid);
            SetBool(strTableName, "deleted_mod", false);
        }

        protected void SetTrackPointV6(DataRow row, TrackPoint tp)
        {
            if (tp.Position != null)
            {
                SetInteger(row, "latitude",
                    Privitix.DAO.DAODataConversion.CoordinateToInt(tp.Position.Latitude));
                SetInteger(row, "longitude",
                    Privitix.DAO.DAODataConversion.CoordinateToInt(tp.Position.Longitude));
                SetFloat(row, "altitude", (float)tp.Position.Altitude);
                SetInteger(row, "latitude_mod",
                    Privitix.DAO.DAODataConversion.CoordinateToInt(tp.Position.Latitude));
                SetInteger(row, "longitude_mod",
                    Privitix.DAO.DAODataConversion.CoordinateToInt(tp.Position.Longitude));
            }
            float velocity = tp.Velocity != null ?
                (float)tp.Velocity.GroundSpeed : (float)0.0;
            float heading = tp.Velocity != null ?
                (float)tp.Velocity.Heading : (float)0.0;
            SetFloat(row, "ground_speed", velocity);
            SetFloat(row, "heading", heading);
            SetFloat(row, "ground_speed_mod", velocity);
            SetFloat(row, "heading_mod", heading);
            SetUtcDateTimeWithMilliseconds(row, "time_stamp", "milliseconds", tp.UTC);
            SetBool(row, "valid", tp.Valid);
            SetBool(row, "valid_mod", tp.Valid);
            SetBool(row, "deleted_mod", false);
        }

        protected TrackPoint GetTrackPointV6(
            DataRow dataRow)
        {
            return new TrackPoint(
                new Position(
                    IntToCoordinate(GetInteger("longitude", dataRow)),
                    IntToCoordinate(GetInteger("latitude", dataRow)),
                    GetFloat("altitude", dataRow)),
                new Velocity(
                    GetFloat("ground_speed", dataRow),
                    GetFloat("heading", dataRow)),
                    GetUtcDateTimeWithMilliSeconds("time_stamp", "milliseconds", dataRow),
                    GetBool("valid", dataRow),
                    TPKeyV6.CreateID(GetInteger("track_info_id", dataRow), 
                        GetInteger("sequence_num", dataRow))
				);
        }


        /// <summary>
        /// Protected accessor to the base DataRow Major/MinorVersion fields. This
        /// is used for objects that implement the ISerializable and are versioned.
        /// This method relies on that the base table has a Version_Major as well
        /// as a Version_Minor column.
        /// </summary>
        protected System.Version GetVersion()
        {
            // Reads and writes only major and minor; build and revision are dropped.
            return new System.Version(GetInteger("major_version"), GetInteger("minor_version"));
        }

        protected void SetVersion(System.Version ver)
        {
            SetInteger("major_version", ver.Major);
            SetInteger("minor_version", ver.Minor);
        }


        /// <summary>
        /// Read a double from base row
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strFieldName"></param>
        /// <returns></returns>
        protected double GetDouble(string strTableName, string strFieldName)
        {
            return _bUseDatasetPool ? m_GetDouble(_GetPooledValue(strTableName, strFieldName)) :
                m_GetDouble(DerivedDataRow(strTableName)[strFieldName]);
        }
        /// <summary>
        /// Read a double from base row
        /// </summary>
        /// <param name="strFieldName"></param>
        /// <returns></returns>
	    protected double GetDouble(string strFieldName)
        {
            return _bUseDatasetPool ? m_GetDouble(_GetPooledValue(_strBaseTableName, strFieldName)) :
                m_GetDouble(BaseDataRow[strFieldName]);
        }
        /// <summary>
        /// Read a double from specified row in the DAO
        /// </summary>
        /// <param name="strFiledName"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        protected double GetDouble(string strFiledName, DataRow row)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            return m_GetDouble(row[strFiledName]);
        }

        protected static double m_GetDouble(object item)
        {
            double dblValue = 0d;

            if (item != DBNull.Value)
            {
                // A direct unboxing cast: a non-double value such as a float or decimal column
                // throws InvalidCastException.
                dblValue = (double)item;
            }
            return dblValue;
        }

        /// <summary>
        /// Set a value in the specified row in the DAO using a double type
        /// </summary>
        /// <param name="row"></param>
        /// <param name="strFieldName"></param>
        /// <param name="dblValue"></param>
        protected void SetDouble(DataRow row, string strFieldName, double dblValue)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            // The DBNull check is needed because NULL reads as 0.0; without it, setting 0 on a
            // NULL field would be skipped and the NULL kept.
            if (_bSetOnlyIfValueChanged && (GetDouble(strFieldName, row) == dblValue))
                if (!IsFieldNull(row, strFieldName))
                    return;
            row[strFieldName] = dblValue;
        }

        /// <summary>
        /// Set a value in base row using a double type
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strFieldName"></param>
        /// <param name="dblValue"></param>
        protected void SetDouble(string strTableName, string strFieldName, double dblValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(strTableName, strFieldName, dblValue);
            else
                SetDouble(DerivedDataRow(strTableName), strFieldName, dblValue);
        }
        /// <summary>
        /// Set a value in the base row of the DAO using a double type
        /// </summary>
        /// <param name="strFieldName"></param>
        /// <param name="dblValue"></param>
	    protected void SetDouble(string strFieldName, double dblValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(_strBaseTableName, strFieldName, dblValue);
            else
                SetDouble(BaseDataRow, strFieldName, dblValue);
        }

        /// <summary>
        /// Read a Float value from base row
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strFieldName"></param>
        /// <returns></returns>
        protected float GetFloat(string strTableName, string strFieldName)
        {
            return _bUseDatasetPool ? _GetFloat(_GetPooledValue(strTableName, strFieldName)) :
                _GetFloat(DerivedDataRow(strTableName)[strFieldName]);
        }
        /// <summary>
        /// Read a Float from base row
        /// </summary>
        /// <param name="strFieldName"></param>
        /// <returns></returns>
        protected float GetFloat(string strFieldName)
        {
            return _bUseDatasetPool ? _GetFloat(_GetPooledValue(_strBaseTableName, strFieldName)) :
                _GetFloat(BaseDataRow[strFieldName]);
        }
        /// <summary>
        /// Read a Float from specified row in the DAO
        /// </summary>
        /// <param name="strFiledName"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        protected float GetFloat(string strFiledName, DataRow row)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            return _GetFloat(row[strFiledName]);
        }

        private static float _GetFloat(object item)
        {
            float val = 0f;
            if (item != DBNull.Value)
            {
                val = System.Convert.ToSingle(item);
            }

            return val;
        }

        /// <summary>
        /// Set a value in the specified row in the DAO using a Float type
        /// </summary>
        /// <param name="row"></param>
        /// <param name="strFieldName"></param>
        /// <param name="fltValue"></param>
        protected void SetFloat(DataRow row, string strFieldName, float fltValue)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            if (_bSetOnlyIfValueChanged && (GetFloat(strFieldName, row) == fltValue))
                if (!IsFieldNull(row, strFieldName))
                    return;
            row[strFieldName] = fltValue;
        }

        /// <summary>
        /// Set a value in base row using a Float type
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strFieldName"></param>
        /// <param name="fltValue"></param>
        protected void SetFloat(string strTableName, string strFieldName, float fltValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(strTableName, strFieldName, fltValue);
            else
                SetFloat(DerivedDataRow(strTableName), strFieldName, fltValue);
        }
        /// <summary>
        /// Set a value in the base row of the DAO using a Float type
        /// </summary>
        /// <param name="strFieldName"></param>
        /// <param name="fltValue"></param>
        protected void SetFloat(string strFieldName, float fltValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(_strBaseTableName, strFieldName, fltValue);
            else
                SetFloat(BaseDataRow, strFieldName, fltValue);
        }

        /// <summary>
        /// Read a UTC DateTime from a table. 
        /// The fieldname must be a DATETIME that has a companion column with integer miliseconds
        /// with the postfix _ms. Many parts in the framework depends on this structure pattern
        /// from our generator scripts.
        /// </summary>
        /// <param name="strTableName">The name of the table that hold the fields</param>
        /// <param name="strFieldName">The name of the DATETIME column to read from</param>
        /// <param name="strMilliSecondsFiledName">The name of the miliseconds column</param>
        /// <returns></returns>
        protected DateTime GetUtcDateTimeWithMilliSeconds(string strTableName, string strFieldName,
            string strMilliSecondsFiledName)
        {
            return _bUseDatasetPool ?
                    m_GetUtcDateTime(_GetPooledValue(strTableName, strFieldName),
                            _GetPooledValue(strTableName, strMilliSecondsFiledName))
                    : m_GetUtcDateTime(DerivedDataRow(strTableName)[strFieldName],
                            DerivedDataRow(strTableName)[strMilliSecondsFiledName]);
        }

        /// <summary>
        /// Read a UTC DateTime from a table. 
        /// The fieldname must be a DATETIME that has a companion column with integer miliseconds
        /// with the postfix _ms. Many parts in the framework depends on this structure pattern
        /// from our generator scripts.
        /// </summary>
        /// <param name="strFieldName">The name of the DATETIME column to read from</param>
        /// <param name="strMilliSecondsFiledName">The name of the miliseconds column</param>
        /// <returns></returns>
        protected DateTime GetUtcDateTimeWithMilliSeconds(string strFieldName,
            string strMilliSecondsFiledName, DataRow row)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            return m_GetUtcDateTime(row[strFieldName], row[strMilliSecondsFiledName]);
        }

        protected DateTime GetUtcDateTimeWithMilliSeconds(string strFieldName,
            string strMilliSecondsFiledName)
        {
            return _bUseDatasetPool ? 
                    m_GetUtcDateTime(_GetPooledValue(_strBaseTableName, strFieldName),
                            _GetPooledValue(_strBaseTableName, strMilliSecondsFiledName))
                    : m_GetUtcDateTime(BaseDataRow[strFieldName],
                            BaseDataRow[strMilliSecondsFiledName]);
       }

        protected DateTime GetUtcDateTime(string strTableName, string strFieldName)
        {
            return _bUseDatasetPool ?
                m_GetUtcDateTime(_GetPooledValue(strTableName, strFieldName), null)
                : m_GetUtcDateTime(DerivedDataRow(strTableName)[strFieldName], null);
        }

        protected DateTime GetUtcDateTime(string strFieldName)
        {
            return _bUseDatasetPool ?
               m_GetUtcDateTime(_GetPooledValue(_strBaseTableName, strFieldName), null)
                : m_GetUtcDateTime(BaseDataRow[strFieldName], null);
        }

        protected DateTime GetUtcDateTime(string strFieldName, DataRow row)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            return m_GetUtcDateTime(row[strFieldName], null);
        }


        protected static DateTime m_GetUtcDateTime(object item, object itemMilliSeconds)
        {
            DateTime dtValue;
            int iMilliseconds;
            // DBNull reads as DateTime.MinValue, which turns back into DBNull when written through
            // _CheckUtcDateTime.
            if (item == System.DBNull.Value)
            {
                dtValue = DateTime.MinValue;
            }
            else if (item is byte[])
            {
                // Some drivers return the datetime as bytes; they are parsed as UTF-8 text with
                // the invariant culture.
                string strValue = Encoding.UTF8.GetString((byte[])item);
                if (!DateTime.TryParse(strValue,
                        System.Globalization.DateTimeFormatInfo.InvariantInfo,
                        System.Globalization.DateTimeStyles.None, out dtValue))
                {
                    throw new System.FormatException("'" + strValue + "' is not recognized as DateTime");
                }
            }
            else
            {
                dtValue = (DateTime)item;

            }
            iMilliseconds = 0;
            // A null milliseconds argument keeps the value's own milliseconds, while a DBNull
            // column gives 0. The result is always marked UTC, with no conversion of the time.
            if (itemMilliSeconds == null)
            {
                iMilliseconds = dtValue.Millisecond;
            }
            else if (itemMilliSeconds != System.DBNull.Value) //check if milliseconds attribute is supported
            {
                iMilliseconds = System.Convert.ToInt32(itemMilliSeconds);
            }
            return new DateTime(dtValue.Year, dtValue.Month, dtValue.Day, dtValue.Hour,
                dtValue.Minute, dtValue.Second, iMilliseconds, DateTimeKind.Utc);
        }

        /// <summary>
        /// This is just a utility method that sets a DateTime in a specified row
        /// in the DAO. The method will automatically check if the column is nullable
        /// - in which case it will store the specified DateTime as DBNULL if DateTime.Min value
        /// is supplied, otherwise MinDate will be stored as is. This might not be the
        /// desired behavior in all parts of the Trakkar
        /// </summary>
        /// <param name="row">The row</param>
        /// <param name="strFieldName">The name of the DateTime column</param>
        /// <param name="strMillisecondsFieldName">The name of the Milliseconds column</param>
        /// <param name="dtValue">The UTC value to set</param>
        protected void SetUtcDateTimeWithMilliseconds(DataRow row, string strFieldName,
            string strMillisecondsFieldName, DateTime dtValue)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            // The milliseconds column is left untouched only when it is nullable, the value has no
            // milliseconds and the field is already NULL; in every other case it is written.
            if (!(row.Table.Columns[strMillisecondsFieldName].AllowDBNull && dtValue.Millisecond <= 0)
                || !IsFieldNull(row, strMillisecondsFieldName))
            {
                SetInteger(row, strMillisecondsFieldName, dtValue.Millisecond);
            }
            SetUtcDateTime(row, strFieldName, dtValue);
        }

        protected void SetUtcDateTimeWithMilliseconds(string strTableName, string strFieldName,
            string strMillisecondsFieldName, DateTime dtValue)
        {
            // The milliseconds are written separately because _CheckUtcDateTime cuts the stored
            // time to whole seconds.
            SetInteger(strTableName, strMillisecondsFieldName, dtValue.Millisecond);
            if (_bUseDatasetPool)
                _SetPoolValued(strTableName, strFieldName, _CheckUtcDateTime(dtValue));
            else
                SetUtcDateTime(DerivedDataRow(strTableName), strFieldName, dtValue);
        }

        protected void SetUtcDateTimeWithMilliseconds(string strFieldName,
            string strMillisecondsFieldName, DateTime dtValue)
        {
            SetInteger(strMillisecondsFieldName, dtValue.Millisecond);
            if (_bUseDatasetPool)
                _SetPoolValued(_strBaseTableName, strFieldName, _CheckUtcDateTime(dtValue));
            else
                SetUtcDateTime(BaseDataRow, strFieldName, dtValue);
        }

        protected void SetUtcDateTime(string strTableName, string strFieldName, DateTime dtValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(strTableName, strFieldName, _CheckUtcDateTime(dtValue));
            else
                SetUtcDateTime(DerivedDataRow(strTableName), strFieldName, dtValue);
        }

        protected void SetUtcDateTime(string strFieldName, DateTime dtValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(_strBaseTableName, strFieldName, _CheckUtcDateTime(dtValue));
            else
                SetUtcDateTime(BaseDataRow, strFieldName, dtValue);
        }

        /// <summary>
        /// This is just a utility method that sets a DateTime in a specified row
        /// in the DAO. The method will automatically check if the column is nullable
        /// - in which case it will store the specified DateTime as DBNULL if DateTime.Min value
        /// is supplied, otherwise MinDate will be stored as is. This might not be the
        /// desired behavior in all parts of the Trakkar
        /// </summary>
        /// <param name="row">The row</param>
        /// <param name="strFieldName">The name of the DateTime column</param>
        /// <param name="dtValue">The UTC value to set</param>
        protected void SetUtcDateTime(DataRow row, string strFieldName, DateTime dtValue)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            object value = _CheckUtcDateTime(dtValue);
            // The change check compares the value after conversion, so a NULL field read as
            // MinValue and a MinValue input count as equal.
            if (_bSetOnlyIfValueChanged && GetUtcDateTime(strFieldName, row) == 
                (value == DBNull.Value ? DateTime.MinValue : (DateTime)value))
                return;
            row[strFieldName] = value;
        }

        private object _CheckUtcDateTime(DateTime dtValue)
        {
            object value = dtValue;
            // MinValue means "no date" and is stored as NULL.
            if (dtValue == DateTime.MinValue)
            {
                value = System.DBNull.Value;
            }
            else
            {
                // A non-UTC value is converted with ToUniversalTime; a Local or Unspecified value
                // is treated as local time.
                if (!(dtValue.Kind == DateTimeKind.Utc))
                {
                    dtValue = dtValue.ToUniversalTime();
                }
                if (dtValue.Millisecond != 0)
                {
                    // Stored times are cut to whole seconds, for example 10:15:30.250 becomes
                    // 10:15:30; callers keep milliseconds in a separate column.
                    dtValue = DateTimeExtensions.Truncate(dtValue, TimeSpan.TicksPerSecond);
                }
                value = dtValue;
            }
            return value;
        }

        /// <summary>
        /// Utility method that returns a string based on the value
        /// in the specified base DataRow
        /// </summary>
        /// <param name="strTableName">Field name in the base datarow</param>
        /// <returns>A string</returns>
        protected string GetString(string strTableName, string strFieldName)
        {
            return _bUseDatasetPool ? m_GetString(_GetPooledValue(strTableName, strFieldName)) :
                m_GetString(DerivedDataRow(strTableName)[strFieldName]);
        }

        protected string GetString(string strFieldName)
        {
            return _bUseDatasetPool ? m_GetString(_GetPooledValue(_strBaseTableName, strFieldName)) :
                m_GetString(BaseDataRow[strFieldName]);
        }
        /// <summary>
        /// Utility method that returns a string based on the value
        /// in the specified base DataRow
        /// </summary>
        /// <param name="strFieldName">Field name in the specified datarow</param>
        /// <returns>A string</returns>
        protected string GetString(string strFieldName, DataRow row)
        {
            return m_GetString(row[strFieldName]);
        }

        protected static string m_GetString(object item)
        {
            string strValue = null;
            if (item != DBNull.Value)
            {
                // A non-string value gives null, not its ToString.
                strValue = item as string;
            }
            return strValue;
        }

        /// <summary>
        /// Set a string in the DataRow specified.
        /// </summary>
        /// <param name="row">The DataRow to set the specified value</param>
        /// <param name="strFieldName">The field that is associated with a row</param>
        /// <param name="strValue">The value to set in the specified row</param>
        protected void SetString(DataRow row, string strFieldName, string strValue)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            if (_bSetOnlyIfValueChanged && GetString(strFieldName, row) == strValue)
                return;
            row[strFieldName] = strValue;
        }

        protected void SetString(string strTableName, string strFieldName, string strValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(strTableName, strFieldName, strValue);
            else
                SetString(DerivedDataRow(strTableName), strFieldName, strValue);
        }
        /// <summary>
        /// Set the value of the base row to the string value
        /// specified.
        /// </summary>
        /// <param name="strFieldName">The field name associated with a value</param>
        /// <param name="strValue">The value to set in base row</param>
        protected void SetString(string strFieldName, string strValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(_strBaseTableName, strFieldName, strValue);
            else 
                SetString(BaseDataRow, strFieldName, strValue);
        }

        protected bool GetBool(string strTableName, string strFieldName)
        {
            return _bUseDatasetPool ? m_GetBool(_GetPooledValue(strTableName, strFieldName)) :
                m_GetBool(DerivedDataRow(strTableName)[strFieldName]);
        }

        protected bool GetBool(string strFieldName)
        {
            return _bUseDatasetPool ? m_GetBool(_GetPooledValue(_strBaseTableName, strFieldName)) :
                m_GetBool(BaseDataRow[strFieldName]);
        }

        protected bool GetBool(string strFieldName, DataRow row)
        {
            return m_GetBool(row[strFieldName]);
        }
        protected static bool m_GetBool(object item)
        {
            bool bValue = false;
            if (item != DBNull.Value)
            {
                try
                {
                    // Only a value converting to 1 is true; 2 or -1 are false, and a value that
                    // cannot be converted is quietly false.
                    bValue = (System.Convert.ToInt32(item) == 1);
                }
                catch (Exception)
                {
                    // Default DataTypes INT
                }
            }
            return bValue;
        }

        /// <summary>
        /// Set the value of the base row to the boolean value
        /// specified
        /// </summary>
        /// <param name="strFieldName">Field name in a base datarow</param>
        /// <param name="bValue">The value to set in base row</param>
        protected void SetBool(string strTableName, string strFieldName, bool bValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(strTableName, strFieldName, bValue ? 1 : 0);
            else
                SetBool(DerivedDataRow(strTableName), strFieldName, bValue);
        }
        /// <summary>
        /// Set the value of the DataRow specified with the boolean value
        /// </summary>
        /// <param name="row">The DataRow to set the value with</param>
        /// <param name="strFieldName">The field name associated with row</param>
        /// <param name="bValue">The value to set in the specified row</param>
        protected void SetBool(DataRow row, string strFieldName, bool bValue)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            if (_bSetOnlyIfValueChanged && (GetBool(strFieldName, row) == bValue))
                if (!IsFieldNull(row, strFieldName))
                    return;
            row[strFieldName] = bValue ? 1 : 0;
        }

        protected void SetBool(string strFieldName, bool bValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(_strBaseTableName, strFieldName, bValue ? 1 : 0);
            else
                SetBool(BaseDataRow, strFieldName, bValue);
        }

        /// <summary>
        /// Utility method that sets the base row Uri alias as a string
        /// </summary>
        /// <param name="strFieldName">The field name associated with base row</param>
        /// <param name="uriValue">The Uri Resource identifier to be set</param>
        protected void SetUri(string strFieldName, Uri uriValue)
        {
            this.SetString(strFieldName, uriValue.ToString());
        }

        protected void SetUri(DataRow row, string strFieldName, Uri uriValue)
        {
            this.SetString(row, strFieldName, uriValue.ToString());
        }
        /// <summary>
        /// Utility method that returns the Uri alias as string stored
        /// in the row specified
        /// </summary>
        /// <param name="row">The Datarow to fetch the value from</param>
        /// <param name="strFieldName">The name of the field associated with base row</param>
        /// <returns>The value in a base datarow as Uri</returns>
        protected Uri GetUri(DataRow row, string strFieldName)
        {
            return new Uri(this.GetString(strFieldName, row));
        }

        protected Uri GetUri(string strFieldName)
        {
            return new Uri(this.GetString(strFieldName));
        }

        /// <summary>
        /// Utility method that sets the Uri alias as a string in the base row
        /// </summary>
        /// <param name="strFieldName">The base row field name associated with base row</param>
        /// <param name="guidValue">The Guid Resource identifier to be set</param>
        protected void SetGuid(string strFieldName, Guid guidValue)
        {
            this.SetString(strFieldName, guidValue.ToString());
        }

        protected void SetGuid(DataRow row, string strFieldName, Guid guidValue)
        {
            this.SetString(row, strFieldName, guidValue.ToString());
        }

        /// <summary>
        /// Utility method that sets the Guid alias as string stored
        /// in the row specified
        /// </summary>
        /// <param name="row">The Datarow to fetch the value from</param>
        /// <param name="strFieldName">The name of the field associated with base row</param>
        /// <returns>The value in a base datarow as Guid</returns>
        protected Guid GetGuid(DataRow row, string strFieldName)
        {
            return new Guid(this.GetString(strFieldName, row));
        }

        protected Guid GetGuid(string strFieldName)
        {
            return new Guid(this.GetString(strFieldName));
        }

        protected int GetInteger(string strTableName, string strFieldName)
        {
            return _bUseDatasetPool ? m_GetInteger(_GetPooledValue(strTableName, strFieldName)) :
                m_GetInteger(DerivedDataRow(strTableName)[strFieldName]);
        }

        protected int GetInteger(string strFieldName)
        {
            return _bUseDatasetPool ? m_GetInteger(_GetPooledValue(_strBaseTableName, strFieldName)) :
                m_GetInteger(BaseDataRow[strFieldName]);
        }

        protected int GetInteger(string strFieldName, DataRow row)
        {
            return m_GetInteger(row[strFieldName]);
        }
        protected static int m_GetInteger(object item)
        {
            int iValue = 0;

            if (item != DBNull.Value)
            {
                // Convert.ToInt32 rounds doubles to the nearest even integer and throws
                // OverflowException outside the int range.
                iValue = System.Convert.ToInt32(item);
            }
            return iValue;
        }

        protected long GetLong(string strTableName, string strFieldName)
        {
            return _bUseDatasetPool ? m_GetLong(_GetPooledValue(strTableName, strFieldName)) :
                m_GetLong(DerivedDataRow(strTableName)[strFieldName]);
        }

        protected long GetLong(string strFieldName)
        {
            return _bUseDatasetPool ? m_GetLong(_GetPooledValue(_strBaseTableName, strFieldName)) :
                m_GetLong(BaseDataRow[strFieldName]);
        }

        protected long GetLong(string strFieldName,
            DataRow row)
        {
            return m_GetLong(row[strFieldName]);
        }
        protected static long m_GetLong(object item)
        {
            long lngValue = 0L;
            if (item != DBNull.Value)
            {
                lngValue = System.Convert.ToInt64(item);
            }
            return lngValue;
        }

        protected ulong GetUlong(string strFieldName,
            DataRow row)
        {
            return m_GetUlong(row[strFieldName]);
        }
        protected static ulong m_GetUlong(object item)
        {
            // Negative numbers throw OverflowException.
            return item != DBNull.Value ? System.Convert.ToUInt64(item) : 0;
        }

        protected void Set(DataRow row, string strFieldName, object value)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            // A float is stored through SetDouble, so the column receives a double.
            if (value is double || value is float)
            {
                SetDouble(row, strFieldName, System.Convert.ToDouble(value));
            }
            else if (value is short || value is int)
            {
                SetInteger(row, strFieldName, System.Convert.ToInt32(value));
            }
            else if (value is long || value is long)
            {
                SetLong(row, strFieldName, (long)value);
            }
            else if (value is string)
            {
                SetString(row, strFieldName, (string)value);
            }
            else if (value is bool)
            {
                SetBool(row, strFieldName, (bool)value);
            }
            else if (value == null)
            {
                // Null clears the field; a type not listed throws NotSupportedException.
                SetNull(row, strFieldName);
            }
            else
            {
                throw new NotSupportedException("Value of type: " + value.GetType().ToString() + " is not supported");
            }
        }



        /// <summary>
        /// Set a value in the specified row using a ulong type
        /// </summary>
        /// <param name="ulngValue"></param>
        protected void SetLong(DataRow row, string strFieldName, ulong ulngValue)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            if (_bSetOnlyIfValueChanged && (GetUlong(strFieldName, row) == ulngValue))
                if (!IsFieldNull(row, strFieldName))
                    return;
            row[strFieldName] = ulngValue;
        }

        /// <summary>
        /// Set a value in the specified row using a long type
        /// </summary>
        /// <param name="lngValue"></param>
        protected void SetLong(DataRow row, string strFieldName, long lngValue)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            if (_bSetOnlyIfValueChanged && (GetLong(strFieldName, row) == lngValue))
                if (!IsFieldNull(row, strFieldName))
                    return;
            row[strFieldName] = lngValue;
        }

        protected void SetLong(string strTableName, string strFieldName, long lngValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(strTableName, strFieldName, lngValue);
            else
                SetLong(DerivedDataRow(strTableName), strFieldName, lngValue);
        }
        /// <summary>
        /// Set a value in the basic row using a ulong type
        /// </summary>
        /// <param name="ulngValue"></param>
        protected void SetLong(string strFieldName, ulong ulngValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(_strBaseTableName, strFieldName, ulngValue);
            else
                SetLong(BaseDataRow, strFieldName, ulngValue);
        }
        /// <summary>
        /// Set a value in the basic row using a long type
        /// </summary>
        /// <param name="lngValue"></param>
        protected void SetLong(string strFieldName, long lngValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(_strBaseTableName, strFieldName, lngValue);
            else
                SetLong(BaseDataRow, strFieldName, lngValue);
        }

        protected void SetLongNull(DataRow row, string strFieldName, long lngValue)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            // Zero is stored as NULL, so a real 0 cannot be kept through this method.
            if (lngValue == 0)
                SetNull(row, strFieldName);
            else
                SetLong(row, strFieldName, lngValue);
        }

        protected void SetLongNull(string strTableName, string strFieldName, long lngValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(strTableName, strFieldName, lngValue == 0 ? DBNull.Value : (object)lngValue);
            else
                SetLongNull(DerivedDataRow(strTableName), strFieldName, lngValue);
        }
        /// <summary>
        /// Set a value in the specified table using a long type
        /// but only if the table uses NULL's. Some Framework tables
        /// does not allow NULL's and in that case this method behaves
        /// as SetLong.
        /// </summary>
        /// <param name="strFieldName"></param>
        /// <param name="lngValue"></param>
        protected void SetLongNull(string strFieldName, long lngValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(_strBaseTableName, strFieldName, lngValue == 0 ? DBNull.Value : (object)lngValue);
            else
                SetLongNull(BaseDataRow, strFieldName, lngValue);
        }

        /// <summary>
        /// Utility method that set the specified field in the row to value NULL (Visual Basic Nothing)
        /// </summary>
        /// <param name="row">The specified DataRow</param>
        /// <param name="strFieldName">The field name belonging to the row</param>
        protected void SetNull(DataRow row, string strFieldName)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            // Unlike the other setters, an already-NULL field is skipped only when
            // set-only-if-changed is on.
            if (_bSetOnlyIfValueChanged && IsDBNull(row, strFieldName))
                return;
            row[strFieldName] = System.DBNull.Value;
        }

        protected void SetNull(string strTableName, string strFieldName)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(strTableName, strFieldName, System.DBNull.Value);
            else
                SetNull(DerivedDataRow(strTableName), strFieldName);
        }
        /// <summary>
        /// Set the value of the base row to NULL
        /// </summary>
        /// <param name="strFieldName">Field name in a base datarow</param>
        protected void SetNull(string strFieldName)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(_strBaseTableName, strFieldName, System.DBNull.Value);
            else
                SetNull(BaseDataRow, strFieldName);
        }

        protected void SetIntegerNull(DataRow row, string strFieldName, int iValue)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            if (iValue == 0)
                SetNull(row, strFieldName);
            else
                SetInteger(row, strFieldName, iValue);
        }
        protected void SetIntegerNull(string strTableName, string strFieldName, int iValue)
        {
            // Zero is stored as NULL, matching SetLongNull.
            if (iValue == 0)
                SetNull(strTableName, strFieldName);
            else
                SetInteger(strTableName, strFieldName, iValue);
        }
        protected void SetIntegerNull(string strFieldName, int iValue)
        {
            if (iValue == 0)
                SetNull(strFieldName);
            else
                SetInteger(strFieldName, iValue);
        }
        protected void SetInteger(DataRow row, string strFieldName, int iValue)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            if (_bSetOnlyIfValueChanged && GetInteger(strFieldName, row) == iValue)
                if (!IsFieldNull(row, strFieldName))
                    return;
            row[strFieldName] = iValue;
        }

        protected void SetInteger(string strTableName, string strFieldName, int iValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(strTableName, strFieldName, iValue);
            else
                SetInteger(DerivedDataRow(strTableName), strFieldName, iValue);
        }

        protected void SetInteger(string strFieldName, int iValue)
        {
            if (_bUseDatasetPool)
                _SetPoolValued(_strBaseTableName, strFieldName, iValue);
            else
                SetInteger(BaseDataRow, strFieldName, iValue);
        }

        /// <summary>
        /// Reads a binary object from the table
        /// </summary>
        /// <param name="strFieldName">The name of the BLOB field to read from</param>
        /// <returns>The internal representation of the binary object</returns>
        protected byte[] GetBlob(string strFieldName)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            return GetBlob(BaseDataRow, strFieldName);
        }

        protected byte[] GetBlob(DataRow dr, string strFieldName)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            return m_getBlob(dr[strFieldName]);
        }

        /// <summary>
        /// Stores a binary object to the database
        /// </summary>
        /// <param name="strFieldName">The name of the field in the database that
        /// refers to a BLOB (binary large object) column</param>
        /// <param name="binValue">The binary object to save</param>
        protected void SetBlob(string strFieldName, byte[] binValue)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            SetBlob(strFieldName, binValue, BaseDataRow);
        }

        /// <summary>
        /// Stores a binary object to the database
        /// </summary>
        /// <param name="strFieldName">The name of the field in the database that
        /// refers to a BLOB (binary large object) column</param>
        /// <param name="binValue">The binary object to save</param>
        protected void SetBlob(string strFieldName, byte[] binValue, DataRow dr)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            // Equals on arrays compares references, so the same bytes in a different array still
            // count as a change; a NULL field makes GetBlob return null, which equals only null.
            if (_bSetOnlyIfValueChanged && object.Equals(GetBlob(dr, strFieldName), binValue))
                return;
            dr[strFieldName] = binValue;
        }

        protected static byte[] m_getBlob(object item)
        {
            byte[] binData = null;

            if (item != DBNull.Value)
            {
                try
                {
                    // A non-array value gives null instead of an exception.
                    binData = (byte[])item;
                }
                catch (InvalidCastException)
                {
                    binData = null;
                }
            }
            return binData;
        }

        /// <summary>
        /// Get the .NET type associated with a cast type, field name, in the base row.
        /// </summary>
        /// <param name="strFieldName">The name of the string column that contains the name of the
        /// type.</param>
        /// <returns>The .NET Type</returns>
        public virtual Type GetSystemType(string strFieldName)
        {
            return _bUseDatasetPool ? m_GetSystemType(_GetPooledValue(_strBaseTableName, strFieldName)) :
                m_GetSystemType(BaseDataRow[strFieldName]);
        }
        /// <summary>
        /// Get the .NET type associated with a cast type, field name, in the specified row.
        /// </summary>
        /// <param name="strFieldName">The name of the string column that contains the name of the
        /// type.</param>
        /// <param name="drDataRow">The specified DataRow</param>
        /// <returns>The .NET Type</returns>
        public virtual Type GetSystemType(string strFieldName, DataRow drDataRow)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            return m_GetSystemType(drDataRow[strFieldName]);
        }

        protected static Type m_GetSystemType(object item)
        {
            Type type = null;
            string strSystemType;
            if (item != DBNull.Value)
            {
                try
                {
                    strSystemType = (string)item;
                    // Type.GetType finds only types it can resolve from the name; otherwise, or on
                    // a cast failure, the result is null.
                    type = Type.GetType(strSystemType);
                }
                catch (Exception)
                {
                    type = null;
                }
            }
            return type;
        }

        /// <summary>
        /// Tell on wether the specified field contains a db null
        /// </summary>
        /// <param name="strFieldName"></param>
        /// <returns>false/true</returns>
        protected bool IsDBNull(string strFieldName)
        {
            return _bUseDatasetPool ? _GetPooledValue(_strBaseTableName, strFieldName) == System.DBNull.Value :
                IsDBNull(BaseDataRow, strFieldName);
        }
        /// <summary>
        /// Tell on wether the specified field contains a db null in the specified DataRow passed
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="strFieldName"></param>
        /// <returns>false/true</returns>
        protected bool IsDBNull(DataRow dr, string strFieldName)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            return IsFieldNull(dr, strFieldName);
        }

        protected string[] GetStringArrFromCommaSeparated(string strFieldName, DataRow dr)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            string[] strArr = null;
            object oItem = dr[strFieldName];
            if (oItem != DBNull.Value)
            {
                string strItems = (string)oItem;
                // Split keeps empty entries, so "a,,b" gives three items and an empty string gives
                // one empty item.
                strArr = strItems.Split(new char[] { ',' });
            }
            return strArr;
        }

        protected void SetStringArrAsCommaSeparatedString(DataRow dr,
            string strFieldName, string[] strArr)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            if (strArr == null)
                SetNull(dr, strFieldName);
            else
                SetString(dr, strFieldName, String.Join(",", strArr));
        }

        protected void SetValueDataAndType(object oValue, string strValueColumn, string strTypeColumn)
        {
            SetValueDataAndType(BaseDataRow, oValue, strValueColumn, strTypeColumn);
        }
        protected void SetValueDataAndType(DataRow row, object oValue, string strValueColumn, string strTypeColumn)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            strValueColumn = strValueColumn == null ? "value_data" : strValueColumn;
            strTypeColumn = strTypeColumn == null ? "value_type" : strTypeColumn;

            // The value is turned into a culture-independent string; its runtime type name goes in
            // the type column so GetTypedValue can read it back.
            string strValue = ConvertToSQLString(oValue);
            if (oValue != null)
            {
                SetString(row, strTypeColumn, oValue.GetType().ToString());
            }
            else
            {
                SetString(row, strTypeColumn, null);
            }
            // Values longer than 255 characters are cut and cannot be read back in full.
            if (strValue != null && strValue.Length > 255)
            {
                strValue = strValue.Substring(0, 255);
            }
            SetString(row, strValueColumn, strValue);
        }

        protected static string ConvertToSQLString(object oValue)
        {
            string strValue = null;
            if (oValue == null)
            {
                strValue = null;
            }
            else if (oValue.GetType() == typeof(Int32))
            {
                strValue = ((Int32)oValue).ToString();
            }
            else if (oValue.GetType() == typeof(string))
            {
                strValue = (string)oValue;
            }
            else if (oValue.GetType() == typeof(double))
            {
                // Culture 1033 (en-US) gives '.' as the decimal point, so the text parses the same
                // on any server culture.
                CultureInfo culInfo = new CultureInfo(1033);
                strValue = ((double)oValue).ToString(culInfo.NumberFormat);
            }
            else if (oValue.GetType() == typeof(DateTime))
            {
                DateTime dtValue = (DateTime)oValue;
                if (!(dtValue.Kind == DateTimeKind.Utc))
                {
                    dtValue = dtValue.ToUniversalTime();
                }
                // Gives "yyyy-MM-dd HH:mm:ss.fff" in UTC, for example "2000-01-02 03:04:05.006";
                // GetTypedValue splits on '-', ' ', ':' and '.' to read it back.
                strValue = string.Format("{0:D4}-{1:D2}-{2:D2}", dtValue.Year, dtValue.Month, dtValue.Day);
                strValue += string.Format(" {0:D2}:{1:D2}:{2:D2}", dtValue.Hour, dtValue.Minute, dtValue.Second);
                strValue += string.Format(".{0:D3}", dtValue.Millisecond);
            }
            else if (oValue.GetType() == typeof(bool))
            {
                strValue = ((bool)oValue) ? "1" : "0";
            }
            else
            {
                strValue = oValue.ToString();
            }
            return strValue;
        }


        /// <summary>
        /// Abstract implementation thats makes assumptions about column names.
        /// Make your own if you need specialized handling for your column names
        /// </summary>
        /// <param name="typeCast"></param>
        /// <param name="strValueColumn"></param>
        /// <param name="strTypeColumn"></param>
        /// <returns></returns>
        protected virtual object GetValueData(Type typeCast, string strValueColumn, string strTypeColumn)
        {
            return GetValueData(BaseDataRow, typeCast, strValueColumn, strTypeColumn);
        }

        /// <summary>
        /// Abstract implementation thats makes assumptions about column names.
        /// Make your own if you need specialized handling for your column names
        /// </summary>
        /// <param name="typeCast"></param>
        /// <param name="strValueColumn"></param>
        /// <param name="strTypeColumn"></param>
        /// <returns></returns>
        protected virtual object GetValueData(DataRow row, Type typeCast,
            string strValueColumn, string strTypeColumn)
        {
            if (_bUseDatasetPool)
                throw new InvalidOperationException("Cannot be called for Pooled DAO");
            object oValue = null;
            strValueColumn = strValueColumn == null ? "value_data" : strValueColumn;
            strTypeColumn = strTypeColumn == null ? "value_type" : strTypeColumn;
            if (row != null)
            {
                string strValue = GetString(strValueColumn, row);
                if (!string.IsNullOrEmpty(strValue))
                {
                    string strCastType = typeCast == null ? GetString(strTypeColumn, row) : typeCast.ToString();
                    oValue = GetTypedValue(strValue, strCastType);
                }
            }
            return oValue;
        }

        public static object GetTypedValue(string strValue, string strCastType)
        {
            object oValue = null;
            if (strCastType == typeof(int).ToString())
            {
                oValue = Int32.Parse(strValue);
            }
            else if (strCastType == typeof(string).ToString())
            {
                oValue = strValue;
            }
            else if (strCastType == typeof(double).ToString())
            {
                oValue = double.Parse(strValue, new CultureInfo(1033).NumberFormat);
            }
            else if (strCastType == typeof(DateTime).ToString())
            {
                // Expects exactly the ConvertToSQLString layout, seven parts; anything shorter
                // throws IndexOutOfRangeException and the result is marked UTC.
                char[] charSep = new char[] { '-', ' ', ':','.'};
                string[] strVal = strValue.Split(charSep);

                DateTime dtValue = new DateTime(int.Parse(strVal[0]),
                    int.Parse(strVal[1]),
                    int.Parse(strVal[2]),
                    int.Parse(strVal[3]),
                    int.Parse(strVal[4]),
                    int.Parse(strVal[5]),
                    int.Parse(strVal[6]),
                    DateTimeKind.Utc);
                oValue = dtValue;
            }
            else if (strCastType == typeof(bool).ToString())
            {
                // Bools are stored as "1" or "0"; any other integer reads as false, and text that
                // is not a number throws.
                int iValue = int.Parse(strValue);
                oValue = iValue == 1 ? true : false;
            }
            else
            {
                // Types not handled come back as the raw string.
                oValue = strValue;
            }
            return oValue;
        }
        /// <summary>
        /// When derived DAO is stateless this member will return timestamp if data has been read
        /// from database according to: (1) fields - min_time_stmp,max_time_stamp,(2) server time_stamp
        /// (3) track data
        /// </summary>
        public virtual DateTime QueryTimeStamp
        {
            get { return _dtLastQueryTimeStamp; }
        }

        /// <summary>
        /// Helper function to tell you whether a row contains a db null
        /// </summary>
        /// <param name="row">The specified row to check</param>
        /// <param name="strFieldName">The field name in the specified row</param>
        /// <returns>false/true</returns>
        protected bool IsFieldNull(DataRow row, string strFieldName)
        {
            return (row[strFieldName] == DBNull.Value);
        }

        /// <summary>
        /// Escapes a string so that it can be used in a query. Use this instead of
        /// the database specific client methods
        /// </summary>
        /// <param name="strValue">The string to escape</param>
        /// <returns>Escaped string</returns>
        public static string EscapeString(string strValue)
        {
            if (strValue == null)
            {
                throw new ArgumentNullException("Value cannot be null in call to EscapeString(). Paramenter strValue");
            }

            // Single quotes are doubled for SQL string literals; MySQL also treats backslash as an
            // escape, so it is doubled there too.
            strValue = strValue.Replace("'", "''");
            if (string.Compare(DAOFactory.DatabaseType, "MySQL", true) == 0)
            {
                strValue = strValue.Replace("\\", "\\\\");
            }

            return strValue;
        }
        public static string EscapeLike(string strValue)
        {
            if (strValue == null)
            {
                throw new ArgumentNullException("Value cannot be null in call to EscapeLike(). Paramenter strValue");
            }

            strValue = strValue.Replace("'", "''");
            if (string.Compare(DAOFactory.DatabaseType, "MySQL", true) == 0)
            {
                // In LIKE patterns MySQL strips backslashes twice, once for the literal and once
                // for the pattern, so one backslash becomes four.
                strValue = strValue.Replace("\\", "\\\\\\\\");
            }
            return strValue;
        }

        /// <summary>
        /// Escapes a string so that it can be used in a query. Use this instead of
        /// the database specific client methods. 
        /// </summary>
        /// <param name="strValue">The string to escape</param>
        /// <returns>Escaped string</returns>
        protected string EscapeLikeString(string strValue)
        {
            return EscapeLike(strValue);
        }

        /// <summary>
        /// Method to obfuscate an ID (for example DatagramID) before return it to the client.
        /// Clients should not have a direct access on how many DatagramIDs are in the database.
        /// Using this method should help guarding this data.
        /// 
        /// Please note that if you decide to change the transformation algorithm to be used then Services login
        /// method should also be changed to reflect this.
        /// </summary>
        /// <param name="iID">Data to be obfuscated</param>
        /// <returns></returns>
        [Obsolete("Use this only for encryption of SessionID. For more explanation read the comments inside the method implementation.")]
        public static string EncryptID(int iID)
        {
            DAOCrypto crypto = new DAOCrypto();

            /*********************************IMPORTANT NOTE*********************************
             * The current use of this method should be ONLY used for SessionID encryption. A
             * SessionID could not be used multiple times and that is why encrypting it in a simple way works.
             * If we were to use this to encrypt any other thing we would experience problems since the transformation
             * works related to the time of the call. This is the main reason for adding a new method EncryptSessionID
             * and keeping this method. Methods such as the TakeTurn use this.
            **/
            return crypto.EncryptSessionID(iID);
        }
        /// <summary>
        /// Reversed transformation of EncryptID
        /// </summary>
        /// <param name="strEncryptedID">Data to be demasked</param>
        /// <returns></returns>
        [Obsolete("Use this only for encryption of SessionID. For more explanation read the comments inside the EncryptID() method implementation.")]
        public static int DecryptID(string strEncryptedID)
        {
            DAOCrypto crypto = new DAOCrypto();

            return crypto.DecryptSessionID(strEncryptedID);
        }

        /// <summary>
        /// Utility method for making TOP or LIMIT SQLs for various databases.
        /// </summary>
        /// <param name="iCount">Number of desired records</param>
        /// <param name="bMSSQLstyle">Specifies if the TOP syntax should be used (for MSSQL). False will generate a correct LIMIT statement</param>
        /// <returns></returns>
        public static string TopLimit(int iCount, bool bMSSQLstyle)
        {
            return TopLimit(iCount, bMSSQLstyle, false);
        }

        /// <summary>
        /// Utility method for making TOP or LIMIT SQLs for various databases.
        /// </summary>
        /// <param name="iCount">Number of desired records</param>
        /// <param name="bMSSQLstyle">Specifies if the TOP syntax should be used (for MSSQL). False will generate a correct LIMIT statement</param>
        /// <param name="bIsDeleteStatement">Specifies if the TOP statement is used within a delete statement</param>
        /// <returns>MsSQL: for example "TOP 5" Mysql: "LIMIT 5"</returns>
        public static string TopLimit(int iCount, bool bMSSQLstyle, bool bIsDeleteStatement)
        {
            if (string.Compare(DAOFactory.DatabaseType, "MSSQL", true) == 0)
            {
                // Returns an empty string when the requested style does not match the database, so
                // callers can emit both styles and only the right one appears. DELETE in MSSQL
                // needs the count in parentheses.
                if (!bMSSQLstyle)
                    return String.Empty;
                else
                    return bIsDeleteStatement ? "TOP (" + iCount + ")" : "TOP " + iCount;
            }
            else
            {
                if (bMSSQLstyle)
                    return String.Empty;
                else
                    return "LIMIT " + iCount;
            }
        }


        public static string BuildWhereInSQLString<T>(IEnumerable<T> TArrValue)
        {
            StringBuilder strBuilder = new StringBuilder();
            bool bValueFound = false;
            if (TArrValue != null)
            {
                strBuilder.Append('(');
                foreach (var oValue in TArrValue)
                {
                    bValueFound = true;
                    if (oValue is string)
                    {
                        // Strings are quoted and escaped; other values are added with their
                        // ToString and are not escaped.
                        strBuilder.Append("'" + EscapeString(oValue as String) + "'");
                    }
                    else
                    {
                        strBuilder.Append(oValue);
                    }
                    strBuilder.Append(',');
                }
                // Drops the trailing comma; an empty sequence returns null rather than "()", and a
                // null sequence also returns null.
                strBuilder.Length = strBuilder.Length - 1; //remove last comma
                strBuilder.Append(')');
            }
            return bValueFound ? strBuilder.ToString() : null;
        }


        public static string BuildDateTimeString(DateTime dtUTC)
        {
            // Values are clamped to the SQL Server datetime range, for example DateTime.MinValue
            // becomes 1753-01-01. Milliseconds are left out.
            if (dtUTC <= (DateTime)SqlDateTime.MinValue)
            {
                dtUTC = (DateTime)SqlDateTime.MinValue;
            }
            else if (dtUTC >= (DateTime)SqlDateTime.MaxValue)
            {
                dtUTC = (DateTime)SqlDateTime.MaxValue;
            }

            // MSSQL gets an ISO 'T' separator; other databases get a space.
            return DAOFactory.DatabaseType == "MSSQL" ?
                string.Format("'{0:0000}-{1:00}-{2:00}T", dtUTC.Year, dtUTC.Month, dtUTC.Day)
                + string.Format("{0:00}:{1:00}:{2:00}'", dtUTC.Hour, dtUTC.Minute, dtUTC.Second)
                : string.Format("'{0:0000}-{1:00}-{2:00} ", dtUTC.Year, dtUTC.Month, dtUTC.Day)
                + string.Format("{0:00}:{1:00}:{2:00}'", dtUTC.Hour, dtUTC.Minute, dtUTC.Second);
        }

        /// <summary>
        /// Simple parsing to filter eventual clear text passwords in the SQL query string
        /// </summary>
        /// <param name="strSelect"></param>
        /// <returns></returns>
        internal static string GetProfilingSelectLabel(string strSelect)
        {
            return ProfilerManager.GetProfilingSelectLabel(strSelect);
        }

        /// <summary>
        /// Method that tell whether a table exists in the database or not
        /// </summary>
        /// <returns>True if the table was found, false otherwise</returns>
        public virtual bool TableExists(string strTableName)
        {
            throw new NotImplementedException("The query is specific to a database type. Override this method.");
            // There should be no implementation of this method since it is dependant on the specific database.
            // However we create the method and throw the exception to assure that all objects that want to execute
            // it will override it (since it can exists in the DOC layer as well as the DAO.
        }

        /// <summary>
        /// Generate a signed integer
        /// 
        /// CoordinateToInt will convert decimal degrees in value range -180..180 to milli-arc seconds in range -648000000...648000000.
        /// One decimal degree (latitude/longitude) equals to 0.0001 meter. Desired precision is 8 decimal degrees.
        /// As degrees are divided into 60 minutes with 60 seconds from the decimal come an extra 3 digits of precision.
        /// Translations show the example of decimal degrees being transformed into milli arc seconds (i.e. 1000th of an
        /// arcsecond). The integer range of 4 bytes has the length of 2^31 --- used as the mantissa.
        /// The example DB schema contains Int(11), which is inefficient. If we need Int(11), we could use the extra bit
        /// for one digit of precision for extra global precision. The DB mapping should unsigned where Int is used.
        /// </summary>
        /// <param name="dblCoordinateValue">GPS decimal coordinate degrees. They are from 0.001m or to 640,000,000.</param>
        /// <returns>An integer value with scaling y = round(x*3,600,000,000,000) &amp; 0x7FFFFFFF.</returns>
        protected int CoordinateToInt(double dblCoordinateValue)
        {
            return DAODataConversion.CoordinateToInt(dblCoordinateValue);
        }

        /// <summary>
        /// IntToCoordinates will convert milli-arc seconds in value range -648000000...648000000 to decimal degrees in range -180..180.
        /// One decimal degree (latitude/longitude) equals to 0.0001 meter. Desired precision is 8 decimal degrees.
        /// As degrees are divided into 60 minutes with 60 seconds from the decimal come an extra 3 digits of precision.
        /// Translations show the example to be transformed into decimal degrees being transformed from milli arc seconds (i.e. 1000th of an
        /// arcsecond). The integer range of 4 bytes has the length of 2^31 --- used as the mantissa.
        /// The example DB schema contains Int(11), which is inefficient. If we need Int(11), we could use the extra bit
        /// for one digit of precision for extra global precision. The DB mapping should unsigned where Int is used.
        /// </summary>
        /// <param name="iCoordinateValue">Converts from milli arcsec to 1 deg i.e. coordinates.</param>
        /// <returns></returns>
        protected double IntToCoordinate(int iCoordinateValue)
        {
            return DAODataConversion.IntToCoordinate(iCoordinateValue);
        }



        #endregion

        #region IDispose implementation

        public virtual void Dispose()
        {
            if (_pMode == PoolingMode.SharedBatch)
            {
                // In SharedBatch mode every table row this DAO loaded is detached from the shared
                // batch on dispose; a DataSet popped by DisablePooling is not handed back here.
                foreach (string strTable in _dicPoolOriginal.Keys)
                {
                    SharedBatch.GetSingleton().DetachRowFromDataSet(_SharedBatchKey(strTable), strTable, _dicPoolOriginal[strTable]);
                }
            }
        }

        #endregion

        #region Implementation - Dataset Pooling

        private static DateTime _dtLastDebugTable1 = DateTime.MinValue;
        private static DateTime _dtLastDebugTable2 = DateTime.MinValue;

        /// <summary>
        /// The object can test if it holds any 
        /// </summary>
        public virtual bool ResolveRelationsOnDisablePooling
        { get {return false; } }

        /// <summary>
        /// Prepares removal of the pooled base row. In SingleRow mode (and for SharedBatch
        /// rows not loaded from the database) pooling is disabled and true is returned, so
        /// the caller removes the row itself. For loaded SharedBatch rows the removal is
        /// deferred until the transaction is done and false is returned.
        /// </summary>
        /// <returns>true if the caller must remove the row from the DataSet</returns>
        protected bool PooledRemove()
        {
            bool bRemoveFromDataSet = true;
            if (_pMode == PoolingMode.SingleRow)
            {
                DisablePooling();
            }
            else if (_pMode == PoolingMode.SharedBatch)
            {
                // A row loaded from the database is removed later at transaction end; a row never
                // loaded falls back to the normal DataSet path.
                if (_dicPoolOriginal[BaseTableName].Count > 0)
                {
                    bRemoveFromDataSet = false;
                    _bPooledRemove = true;
                }
                else
                {
                    DisablePooling();
                }
            }
            return bRemoveFromDataSet;
        }

        /// <summary>
        /// Turns off dataset pooling for the DAO object and doing any necessary TO-DO after  it
        /// Popped context will not be freed until Dispose() is called manually on the object/or ServiceBase.Cleanup() is called
        /// If the dataset pop was from another object, that object will also need be disposed as well
        /// </summary>
        public void DisablePooling()
        {
            if (_bUseDatasetPool)
            {
                // The popped DataSet is kept and never pushed back; the object owns it from here
                // on.
                _PopDataSet();
                // Wet the beds
                foreach (DataTable table in _DataSet.Tables)
                {
                    string strTableName = table.TableName;
                    if (_pMode == PoolingMode.SharedBatch)
                    {
                        SharedBatch.GetSingleton().DetachRowFromDataSet(_SharedBatchKey(strTableName), strTableName, _dicPoolOriginal[strTableName]);
                    }
                    // bForce writes the loaded original values into the DataSet even when nothing
                    // changed, so later reads find the row.
                    _PreparePooledUpdate(table.TableName, true);
                }
                // Detached new rows are attached parent first, with their key values copied into
                // child rows along each relation, so inserts keep their links.
                if(ResolveRelationsOnDisablePooling && _ds.Relations.Count > 0 && NewDataRows.Count>0)
                {
                    foreach (string strTable in NewDataRows.Keys)
                    {
                        DataRow dataRow = (DataRow)NewDataRows[strTable];
                        _ds.Tables[strTable].Rows.Add(dataRow);
                        foreach (DataRelation dataRelation in _ds.Relations)
                        {
                            if (dataRelation.ParentTable.TableName == strTable &&
                                NewDataRows.Contains(dataRelation.ChildTable.TableName))
                            {
                                for (int k = 0; k < dataRelation.ChildColumns.Length; k++)
                                {
                                    ((DataRow)NewDataRows[dataRelation.ChildTable.TableName])
                                        [dataRelation.ChildColumns[k].ColumnName] =
                                            dataRow[dataRelation.ParentColumns[k]];
                                }
                            }
                        }
                    }
                    NewDataRows.Clear();
                }
                // add "extra" rows after relations
                foreach (DataTable table in _DataSet.Tables)
                {
                    if (_dicExtraRows != null && _dicExtraRows.ContainsKey(table.TableName))
                    {
                        foreach (List<Object> listRow in _dicExtraRows[table.TableName])
                        {
                            DataRow row = table.NewRow();
                            int colIndex = 0;
                            foreach(Object field in listRow)
                            {
                                // Extra rows are rebuilt by column position, which assumes the
                                // schema has the same column order as when they were saved.
                                row[colIndex ++] = field;
                            }
                            table.Rows.Add(row);
                            row.AcceptChanges();
                        }
                    }
                }
                // The pooled update order is moved into the table map that non-pooled Update uses.
                foreach (int i in _dictUpdateOrderNames.Keys)
                {
                    _dictUpdateOrderTables.Add(i, _DataSet.Tables[_dictUpdateOrderNames[i]]);
                }

                // DO NOT free dicts like _dicPoolOriginal and _dicPoolModified
                // object can continue use indefinetly
                _bUseDatasetPool = false;
                _pMode = PoolingMode.None;
                // Marked as called so the non-pooled path does not run OnDataSetCreated again on a
                // DataSet that already went through it.
                _bLegacyOnDataSetCreatedCalled = true;
            }
        }
        protected bool PoolingEnabled
        {
            get { return _bUseDatasetPool; }
        }

        protected PoolingMode ActivePoolingMode
        {
            get { return _pMode; }
        }

        public virtual void LoadByDataRow(DataRow row)
        {
            if (_bUseDatasetPool)
            {
                string strTableName = _strBaseTableName;
                // Column 0 of the row is taken as the base key value.
                _oFirstBaseValue = row[0];
                // Reloading throws away unsaved changes and earlier extra rows.
                _dicPoolModified[strTableName].Clear();
                if (_dicExtraRows != null && _ExtraRows.ContainsKey(strTableName))
                    _ExtraRows[strTableName].Clear();
                Dictionary<string, Object> rowtarget = _dicPoolOriginal[strTableName];
                rowtarget.Clear(); // Faster than allocating a new Dictionary
                foreach (DataColumn col in row.Table.Columns)
                {
                    rowtarget[col.ColumnName] = row[col.ColumnName];
                }
            }
            else
            {
                BaseTable.Rows.Clear();
                BaseTable.ImportRow(row);
            }
        }

        public virtual void LoadByDict(string strTableName, Dictionary<string, object> dicRow)
        {
            if (_bUseDatasetPool)
            {
                _oFirstBaseValue = null;
                _dicPoolModified[strTableName].Clear();
                if (_dicExtraRows != null && _ExtraRows.ContainsKey(strTableName))
                    _ExtraRows[strTableName].Clear();
                Dictionary<string, Object> rowtarget = _dicPoolOriginal[strTableName];
                rowtarget.Clear(); // Faster than allocating a new Dictionary
                foreach (string strField in dicRow.Keys)
                {
                    // The first key in enumeration order becomes the first value, which depends on
                    // how the caller built the dictionary.
                    if (_oFirstBaseValue == null)
                        _oFirstBaseValue = dicRow[strField];
                    rowtarget[strField] = dicRow[strField];
                }
            }
            else
            {
                throw new NotImplementedException("Not implemented in legacy mode");
            }
        }
        
        public virtual void LoadByDict(Dictionary<string, object> dicRow)
        {
            LoadByDict(_strBaseTableName, dicRow);
        }

        public virtual void Reset()
        {
            if (_bUseDatasetPool)
            {
                //do not Clear() because otherwise original field names are not stored in SharedBatchMode
                foreach (Dictionary<string, object> dict in _dicPoolOriginal.Values)
                    dict.Clear();
                foreach (Dictionary<string, object> dict in _dicPoolModified.Values)
                    dict.Clear();
                _oFirstBaseValue = null;
            }
            else
            {
                if (_ds != null)
                {
                    foreach (DataRelation r in _ds.Relations)
                        r.ChildTable.Clear();
                    foreach (DataTable t in _ds.Tables)
                        t.Clear();
                }
            }
            if (_listNewDataRows != null)
                _listNewDataRows.Clear();
            _bRemoved = false;
            _dtLastQueryTimeStamp = DateTime.MinValue;
            _daoConn = null;
        }

        private void _PopDataSet()
        {
            if(!_bUseDatasetPool)
                throw new InvalidOperationException("Can only be called if DAO is pooled");
            // In pooled mode a DataSet held outside any Pop means an earlier Push was skipped;
            // failing here keeps two owners from sharing one pooled DataSet.
            if (_ds != null && _iPopCallDepth == 0)
                throw new ArgumentException("DataSet should BE null here!");
            if (_ds == null)
            {
                // Pooled DataSets are keyed by the '+'-joined table list built in AddTable, so
                // only DAOs with the same tables in the same order share DataSets.
                _ds = DataSetPool.GetSingleton().PopDataset(_strPoolKey);
                if (_ds == null)
                {
                    _ds = new DataSet();
                    ProfilerManager.Profile("DAO", this.GetType().ToString());
                    ProfilerManager.EndProfile("DAO");
                    // Add the tables we added to the DAO to the newly created DataSet
                    foreach (string strTableName in _dicPoolOriginal.Keys)
                    {
                        _AddTable(strTableName);
                    }
                    // A new pooled DataSet gets its tables in the order of _dicPoolOriginal and
                    // then goes through OnDataSetCreated, the same hook the non-pooled path uses.
                    OnDataSetCreated(_ds);
                }
            }
            // Pops nest, for example Fill called from inside Update; only the outermost Push
            // returns the DataSet to the pool.
            _iPopCallDepth ++;
        }


        private void _PushDataSet()
        {
            if (_ds == null)
                throw new ArgumentException("DataSet should NOT be null here!");
            if (!_bUseDatasetPool)
                throw new InvalidOperationException("Can only be called if DAO is pooled");
            _iPopCallDepth--;
            // Only when the depth goes back to zero is the DataSet returned under the pool key and
            // dropped here; it must not be used after that.
            if (_iPopCallDepth == 0)
            {
                DataSetPool.GetSingleton().PushDataset(_ds, _strPoolKey);
                _ds = null;
            }    
        }

        private bool _DoSharedBatchUpdate(string strTableName)
        {
            if (_pMode != PoolingMode.SharedBatch)
                throw new InvalidOperationException("Can only be called in SharedBatch mode.");

            if(_strPoolKey == null)
                throw new ArgumentException("_strPoolKey should NOT be null here");
            /*
                _dicPoolModified must be cleared in TransactionDone event (done in Transaction class)
             * */
            return _dicPoolOriginal[strTableName].Count > 0;//TableExists
        }

        private bool _PreparePooledUpdate(string strTableName, bool bForce)
        {
            if (_strPoolKey == null)
                throw new ArgumentException("_strPoolKey should NOT be null here");
            if (!_bUseDatasetPool)
                throw new InvalidOperationException("Can only be called if DAO is pooled");
            Dictionary<String, Object> dicModified = _dicPoolModified[strTableName];
            bool bChanged = (dicModified.Count > 0);
            if (bChanged || bForce)
            {
                DataTable table = _ds.Tables[strTableName];
                DataRow row = null;
                // A loaded row is rebuilt from the originals and then accepted, so only the fields
                // set afterwards show as modified, which lets the UPDATE match the stored row.
                if (_dicPoolOriginal[strTableName].Count > 0) //CASE original row data present
                {
                    bool bNewRow = true;
                    if (table.Rows.Count == 0)
                    {
                        row = table.NewRow();
                    }
                    else if (table.Rows.Count == 1)
                    {
                        row = table.Rows[0];
                        bNewRow = false;
                    }
                    else
                    {
                        // A pooled table is expected to hold at most one row.
                        throw new InvalidOperationException("Pooled DataSet Table should not be able to have more than one row");
                    }
                    Dictionary<String, Object> original = _dicPoolOriginal[strTableName];
                    foreach (string strField in original.Keys)
                    {
                        if(table.Columns.Contains(strField))
                            row[strField] = original[strField];
                    }
                    if(bNewRow)
                        table.Rows.Add(row);
                    row.AcceptChanges();
                    // SetModified is called even when the changed values match the originals, so
                    // an UPDATE is still sent.
                    if (dicModified.Count > 0)
                        row.SetModified();
                }
                else if (dicModified.Count > 0) //CASE original row data absent
                {
                    // A row with no loaded data becomes a detached new row, which Update adds and
                    // inserts.
                    row = _DerivedDataRow(strTableName);
                }
                foreach (string strField in dicModified.Keys)
                {
                    if (table.Columns.Contains(strField))
                        row[strField] = dicModified[strField];

                }
                // With bForce, true is returned even when nothing changed.
                bChanged = true;
                //dicModified.Clear() is done when transaction confirms successfuly commit
            }
            return bChanged;
        }

        private string _SharedBatchKey(string strTableName)
        {
            // A row that was never loaded from the database has no original values to hash, so it
            // gets a null key and is not placed in any shard.
            if (_dicPoolOriginal[strTableName].Count == 0) //row not loaded from datbase
                return null;
            else
            {
                // The shard count is read from DAOFactory once and kept in a static shared by all
                // instances; -1 means not read yet, and 0 or less means one key per table.
                if(_iSharedBatchShards == -1)
                    _iSharedBatchShards = DAOFactory.Shards;
                if (_iSharedBatchShards > 0)
                {
                    int iSharedKey = 0; 
                    // _PrimaryKeys can build and cache the table schema as a side effect; every
                    // primary-key column must be present in the original values, or the indexer
                    // throws KeyNotFoundException.
                    string[] strPrimKeys =  _PrimaryKeys(strTableName);
                    for (int i = 0; i < strPrimKeys.Length; i++)
                    {
                        // Each primary-key hash is reduced modulo the shard count before summing,
                        // so the running sum stays small; GetHashCode can be negative, so terms
                        // may be negative too. Example: with 4 shards and hashes 10 and -7, the
                        // terms are 2 and -3, the sum is -1, and the key becomes table name + "1".
                        iSharedKey += _dicPoolOriginal[strTableName][strPrimKeys[i]].GetHashCode() % _iSharedBatchShards;
                    }
                    // The final modulo keeps the result inside the shard range and Math.Abs turns
                    // a negative remainder positive, so the suffix is always between 0 and
                    // shards-1.
                    iSharedKey = Math.Abs(iSharedKey % _iSharedBatchShards); //prefer using only positive numbers
                    return strTableName + iSharedKey.ToString();
                }
                else
                {
                    return strTableName;
                }
            }
        }
        private void _CompletePooledUpdate(string strTableName)
        {
            if (!_bUseDatasetPool)
                throw new InvalidOperationException("Can only be called if DAO is pooled");

            Dictionary<String, Object> modified = _dicPoolModified[strTableName];
            Dictionary<String, Object> original = _dicPoolOriginal[strTableName];
            //replace origin value with submitted value since database was alterered)
            foreach (string strField in modified.Keys)
            {
                // After the database write, submitted values become the new originals, so a second
                // Update with no changes sends nothing.
                original[strField] = modified[strField];
            }
            modified.Clear();
        }

        private void _PreparePooledFill(string strTableName)
        {
            if(_strPoolKey == null)
                throw new ArgumentException("_strPoolKey should NOT be null here");
            if (!_bUseDatasetPool)
                throw new InvalidOperationException("Can only be called if DAO is pooled");
        }

        private void _CompletePooledFill(bool bSuccess, string strTableName)
        {
            if(!_bUseDatasetPool)
                throw new InvalidOperationException("Can only be called if DAO is pooled");
            if(_ds == null)
                throw new ArgumentException("DataSet should NOT be null here!");
            if(_strPoolKey == null)
                throw new ArgumentException("_strPoolKey should NOT be null here");
            if (bSuccess)
            {
                if (strTableName == _strBaseTableName)
                    _oFirstBaseValue = null;
                DataTable table = _ds.Tables[strTableName];
                _dicPoolModified[strTableName].Clear();
                Dictionary<string, Object> dicRow = _dicPoolOriginal[strTableName];
                // Only the first row goes into the pooled dictionaries; more rows are kept as raw
                // value lists and do not show in IsMultipleRows through the pooled getters.
                if (table.Rows.Count > 0) //MAIN
                {
                    DataRow row = table.Rows[0];
                    if(strTableName == _strBaseTableName)
                        _oFirstBaseValue = row[0];
                    foreach (DataColumn col in table.Columns)
                    {
                        dicRow[col.ColumnName] = row[col.ColumnName];
                    }
                    if (_dicExtraRows != null && _ExtraRows.ContainsKey(strTableName))
                            _ExtraRows[strTableName].Clear();
                    if (table.Rows.Count > 1)
                    {
                        // save "extra" rows in another structure
                        if (!_ExtraRows.ContainsKey(strTableName))
                        {
                            _ExtraRows.Add(strTableName, new List<List<Object>>());
                        }

                        int iColCount = table.Columns.Count;
                        for (int r = 1; r < table.Rows.Count; r++)
                        {
                            row = table.Rows[r];
                            List<Object> listRow = new List<Object>();
                            _ExtraRows[strTableName].Add(listRow);
                            for (int c = 0; c < iColCount; c++)
                                listRow.Add(row[c]);
                        }
                    }
                }
                else
                {
                    // An empty result clears the originals, so IsBaseNew and IsBaseEmpty become
                    // true.
                    dicRow.Clear();
                }
            }
        }
        /// <summary>
        /// Lazy initialization of secondary datastructure
        /// </summary>
        private Dictionary<string, List<List<Object>>> _ExtraRows
        {
            get
            {
                if (_dicExtraRows == null)
                    _dicExtraRows = new Dictionary<string, List<List<object>>>();
                return _dicExtraRows;
            }
        }
        private Object _GetPooledValue(string strTableName, string strFieldName)
        {
            Object oVal = null;
            if (_dicPoolModified[strTableName].TryGetValue(strFieldName, out oVal))
            { }// nothing to do
            else if (_dicPoolOriginal[strTableName].TryGetValue(strFieldName, out oVal))
            { }// nothing to do

            // A field that was never loaded or set reads as DBNull, so the typed getters give
            // their default: 0, false, null or MinValue.
            return oVal == null?System.DBNull.Value:oVal; //debatably with System.DBNull.Value
        }

        private void _SetPoolValued(String strTableName, String strFieldName, Object oValue)
        {
            // Writes only to the pending set; the originals change only after a successful update
            // or commit.
            _dicPoolModified[strTableName][strFieldName] = oValue;
        }

        #endregion
    }
}
