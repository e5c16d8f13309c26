/*
 * Abstract base for a provider-specific database connection. It builds its DbConnection lazily
 * from a stored string and caches data adapters per table in two maps, one per concurrency option.
 * It also tracks lock nesting and the current query for diagnostics. Subclasses supply the
 * provider objects, the row-update event wiring and error classification. When the provider lacks
 * multiple active result sets, the open reader is kept so EnsureMarsOperation can buffer it before
 * another command runs. RetryConnect decides after an error whether to close and reopen the
 * connection so the caller can retry.
 */
#region NameSpaces

using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;


#endregion

namespace Privitix.DAO
{
	
    /// <summary>
    /// The base Dispose only sets IsDisposed and does not touch the connection.
    /// </summary>
    public abstract class DAOConnector : BOType, IDisposable
	{
        public delegate void RowUpdatedEventHandler(object sender, System.Data.Common.RowUpdatedEventArgs args);
        public delegate void RowUpdatingEventHandler(object sender, RowUpdatingEventArgs args);


        private DbConnection _dbConn = null;
        private string _strConn = null;

        private String _strQuery = null;
        private String _strMethod = null;

        /// <summary>
        /// Adapters are cached by table name and kept apart by concurrency option, so one table can
        /// have one adapter of each kind at a time.
        /// </summary>
        private System.Collections.Generic.Dictionary<String, DbDataAdapter> m_dicDataAdapterOptimistic = new System.Collections.Generic.Dictionary<String, DbDataAdapter>();
        private System.Collections.Generic.Dictionary<String, DbDataAdapter> m_dicDataAdapterLastWins = new System.Collections.Generic.Dictionary<String, DbDataAdapter>();

        private bool m_bIsDisposed = false;

        /// <summary>
        /// When false, SetExecutingReader records open readers and EnsureMarsOperation buffers
        /// them.
        /// </summary>
        public abstract bool SupportsMars { get; }

        #region Constructors

        protected DAOConnector(string strConn)
        {
            _strConn = strConn;
        }

        /// <summary>
        /// Affects only a connection created afterwards. An existing _dbConn keeps its old string
        /// until ResetConnection drops it.
        /// </summary>
        protected void SetConnectionString(string strConn)
        {
            _strConn = strConn;
        }

        #endregion

        #region Events

        public abstract void AddUpdatingEvent(DbDataAdapter adapter, RowUpdatingEventHandler funcUpdating);
        public abstract void RemoveUpdatingEvent(DbDataAdapter adapter, RowUpdatingEventHandler funcUpdating);

        public abstract void AddUpdatedEvent(DbDataAdapter adapter, RowUpdatedEventHandler funcUpdated);
        public abstract void RemoveUpdatedEvent(DbDataAdapter adapter, RowUpdatedEventHandler funcUpdated);

		#endregion

        #region Connection

        protected abstract DbConnection CreateConnection();

        /// <summary>
        /// Created on first access and then reused. The connection string is assigned before it is
        /// returned, and the connection is not opened here.
        /// </summary>
        public DbConnection Connection
        {
            get
            {
                if (_dbConn == null)
                {
                    _dbConn = CreateConnection();
                    _dbConn.ConnectionString = _strConn;
                }
                return _dbConn;
            }
        }

        /// <summary>
        /// Drops the reference without closing or disposing it. Both adapter maps are cleared so
        /// adapters are created again for the next connection.
        /// </summary>
        protected void ResetConnection()
        {
            _dbConn = null;

            m_dicDataAdapterLastWins.Clear();
            m_dicDataAdapterOptimistic.Clear();
        }

        /// <summary>
        /// Reader still open on this connection. It is only set when the provider lacks MARS.
        /// </summary>
        private IDataReader _executingReader;

        /*
         * When a DataReader is executing, no other commands (SQL queries etc.) can be passed to the connection unless executing MARS (Mult Active ResultSets, 
         * see http://msdn.microsoft.com/en-us/library/ms131686.aspx).
         * When this is the case, the main DataReader must be buffered into a DataTable prior to further command execution. As we have no control over executing queries
         * this "solves" the problem. The main issue is generating the DataTable, this was solved by a MARS-buffering decorator (MarsDataReader)
         * */
        internal void SetExecutingReader(IDataReader reader)
        {
            // only for providers that do not support MARS
            if (!SupportsMars)
                _executingReader = reader;
        }

        /// <summary>
        /// Call before all any SQL-command-execution methods. Attempts to flush any executing reader to ensure further command execution in the same 
        /// connection context.
        /// </summary>
        internal void EnsureMarsOperation()
        {
            // Only a MarsDataReader can be buffered. Any other reader type stays recorded and is
            // left untouched.
            if (!SupportsMars && _executingReader is MarsDataReader)
            {
                ((MarsDataReader)_executingReader).BufferResult();
                _executingReader = null;
            }
        }

        #endregion

        #region CommandBuilder

        public abstract DbDataAdapter CreateDataAdapter();
        public abstract DbCommand CreateCommand();
        public abstract DbCommandBuilder CreateCommandBuilder();

        public abstract String SelectLastInsertedID();

        public virtual bool SupportsUpdateBatch { get { return false; } }

        #endregion

        #region Lock counter and debug info

        /// <summary>
        /// Counts nested Lock calls beyond the first while the outermost lock is held. ToString
        /// reports it as the query count.
        /// </summary>
        int _iRoundTripQueryCount = 0;

        int _iLockCount = 0;
        internal int LockCount { get { return _iLockCount; } }
        /// <summary>
        /// Nesting counter. For example, three Lock calls give LockCount 3 and a round-trip count
        /// of 2. The round-trip count returns to 0 only when matching Unlock calls bring LockCount
        /// back to 0.
        /// </summary>
        internal void Lock()
        {
            _iLockCount++;
            if (_iLockCount > 1)
                _iRoundTripQueryCount++;
        }
        internal void Unlock()
        {
            _iLockCount--;
            if (_iLockCount == 0)
                _iRoundTripQueryCount = 0;
        }

        /// <summary>
        /// Forces both counters to zero, regardless of any Lock calls still outstanding.
        /// </summary>
        internal void ResetLockCount()
        {
            _iLockCount = 0;
            _iRoundTripQueryCount = 0;
        }

        int _iThreadID = 0;
        internal int ThreadID { get { return _iThreadID; } set { _iThreadID = value; } }
        DateTime _dtResolve = DateTime.MinValue;
        internal DateTime ResolveTimeStamp { get { return _dtResolve; } set { _dtResolve = value; } }
        DateTime _dtQuery = DateTime.MinValue;
        internal DateTime QueryTimeStamp { get { return _dtQuery; } set { _dtQuery = value; } }

        /// <summary>
        /// Setting the query also stamps QueryTimeStamp with the current UTC time, which ToString
        /// uses for the duration of the ongoing query.
        /// </summary>
        internal String QueryString { get { return _strQuery; } set { _dtQuery = DateTime.UtcNow; _strQuery = value; } }

        internal String Method { get { return _strMethod; } set { _strMethod = value; } }

		#endregion

        #region DataAdapter for optimizing

        /// <summary>
        /// Options other than the two handled ones do nothing. Removing a table with no cached
        /// adapter has no effect, because Dictionary.Remove then just returns false.
        /// </summary>
        public void ReleaseDataAdapter(string strTableName, ConcurrencyOption conOption)
        {
            if (conOption == ConcurrencyOption.LastUpdateWins)
            {
                m_dicDataAdapterLastWins.Remove(strTableName);
            }
            else if (conOption == ConcurrencyOption.Optimistic)
            {
                m_dicDataAdapterOptimistic.Remove(strTableName);
            }
        }

        /// <summary>
        /// Returns null when no adapter is cached for the table under that option, or when the
        /// option is neither LastUpdateWins nor Optimistic.
        /// </summary>
        public DbDataAdapter GetDataAdapter(string strTable, ConcurrencyOption conOption)
        {
            DbDataAdapter adapter = null;

            if (conOption == ConcurrencyOption.LastUpdateWins)
            {
                if (m_dicDataAdapterLastWins.ContainsKey(strTable))
                {
                    adapter = m_dicDataAdapterLastWins[strTable];
                }
            }
            else if (conOption == ConcurrencyOption.Optimistic)
            {
                if (m_dicDataAdapterOptimistic.ContainsKey(strTable))
                {
                    adapter = m_dicDataAdapterOptimistic[strTable];
                }
            }
            return adapter;
        }

        /// <summary>
        /// Overwrites any adapter already cached for the same table and option.
        /// </summary>
        public void AddDataAdapter(string strTable, ConcurrencyOption conOption, DbDataAdapter adapter)
        {
            if (conOption == ConcurrencyOption.LastUpdateWins)
            {
                m_dicDataAdapterLastWins[strTable] = adapter;
            }
            else if (conOption == ConcurrencyOption.Optimistic)
            {
                m_dicDataAdapterOptimistic[strTable] = adapter;
            }
        }
        #endregion
   
        #region Error handling

        /// <summary>
        /// Inside a native transaction, or when bThrow is set, the original exception is rethrown
        /// at once. Otherwise a reconnect is tried when CheckReconnect agrees or the error is an
        /// InvalidOperationException. The connection is closed if needed, reopened after 100 ms,
        /// and true is returned only if it ends up Open. Every other outcome rethrows ex, so false
        /// is never returned.
        /// </summary>
        public bool RetryConnect(Exception ex, bool bThrow)
        {
            if (Transaction.IsNativeTransactionStarted)
            {
                throw ex;
            }

            if (bThrow)
                throw ex;

            bool bReconnect = CheckReconnect(ex);

            if (ex is InvalidOperationException)
            {
                bReconnect = true;
            }

            if (bReconnect)
            {
                if (Connection.State != ConnectionState.Closed)
                    Connection.Close();

                System.Threading.Thread.Sleep(100);

                if (Connection.State == ConnectionState.Closed)
                {
                    try
                    {
                        Connection.Open();
                    }
                    catch (Exception)
                    {
                        bReconnect = false;
                    }
                }

                // The final state decides the outcome, whether or not Open threw.
                bReconnect = Connection.State == ConnectionState.Open;
            }

            if (!bReconnect)
                throw ex;

            return bReconnect;
        }

        /// <summary>
        /// The base class never treats an error as reconnectable. Subclasses override this to
        /// inspect provider errors.
        /// </summary>
        protected virtual bool CheckReconnect(Exception ex)
        {
            return false;
        }

        /// <summary>
        /// -1 means no provider-specific error code is known.
        /// </summary>
        public virtual int GetErrorCode(Exception exception)
        {
            return -1;
        }

		#endregion

        #region --  Debug timeouts  --

        /// <summary>
        /// Durations are measured from ResolveTimeStamp and QueryTimeStamp. If these were never set
        /// they hold DateTime.MinValue, so the reported seconds are very large.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("DAO ThreadID:");
            sb.Append(ThreadID);
            sb.Append(" Query Count:");
            sb.Append(_iRoundTripQueryCount);
            TimeSpan tsResolve = DateTime.UtcNow - ResolveTimeStamp;
            sb.Append(" in use ");
            sb.Append(tsResolve.TotalSeconds);
            sb.Append(" sec.");
            TimeSpan tsQuery = DateTime.UtcNow - QueryTimeStamp;
            sb.Append(" ongoing query ");
            sb.Append(tsQuery.TotalSeconds);
            sb.Append(" sec. ");
            sb.Append(QueryString);
            return sb.ToString();
        }

		#endregion
    	#region IDisposable Members

        public virtual void Dispose()
        {
            m_bIsDisposed = true;
        }

        public bool IsDisposed
        {
            get { return m_bIsDisposed; }
        }

	    #endregion
    }
}
