/*
 * Manages per-thread database round trips on top of a set of connection pools, and reads database
 * settings lazily from AppSettings. A thread calls StartRoundTrip, then ResolveConnection and
 * ReleaseConnection in matching pairs, then EndRoundTrip. ResolveConnection reuses the round
 * trip's connector or a thread transaction's connector. Otherwise _GetFromPool takes one from the
 * round trip's pool: it reuses an idle connector, creates a new one within the pool's limit, or
 * queues the thread in a FIFO of WaitThread entries until a connector is handed over or the wait
 * times out. Lock counts on each DAOConnector decide when it goes back to its pool. A marker file
 * with a recursive count can block round trips from taking new connections. AutoRoundTrip wraps
 * the start and end of a round trip in a using block.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Threading;
using System.Runtime.CompilerServices;

using Privitix.Configuration;
using Privitix.Threading;
using Privitix.Profiling;

namespace Privitix.DAO {
  /// <summary>
  /// Every member is static; the round-trip state is marked ThreadStatic, so each thread sees only
  /// its own round trip while the pools and settings are shared by all threads.
  /// </summary>
  public abstract class DAOFactory {
    private static NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Timeout passed to TimedLock.Lock each time a pool's LockConn is taken in this class.
    /// </summary>
    private const int LOCK_TIMEOUT = 1000;
    //
    // Start of utility part
    //
    public static int MaxConnections {
      get { 
        // Zero means the setting has not been read yet, so the value is cached after the first
        // get. A configured "0" parses to 0, which makes every later get read AppSettings again.
        // int.Parse throws FormatException on non-numeric text and leaves the field at zero.
        if(_iMaxConnections == 0) {
          String strCount =
            ConfigurationManager.AppSettings["MaxDatabaseConnections"];
          if(strCount == null) {
            _iMaxConnections = 5;
          }
          else {
            _iMaxConnections = int.Parse(strCount);
          }
          
          _nlog.Info("MaxConnections = {0}", _iMaxConnections);
        }
        
        return _iMaxConnections;
      }
      set { 
        // The setter overrides the configured value. Setting 0 makes the next get reload it from
        // AppSettings.
        _iMaxConnections = value;
        _nlog.Info("MaxConnections = {0}", _iMaxConnections);
      }
    }
    
    /// <summary>
    /// Same lazy pattern as MaxConnections. This limit is applied to the Rpc pool in _GetFromPool,
    /// and its default is 5.
    /// </summary>
    public static int MaxRpcConnections {
      get { 
        if(_iMaxRpcConnections == 0) {
          String strCount =
            ConfigurationManager.AppSettings["MaxRpcDatabaseConnections"];
          if(strCount == null) {
            _iMaxRpcConnections = 5;
          }
          else {
            _iMaxRpcConnections = int.Parse(strCount);
          }
          
          _nlog.Info("MaxRpcConnections = {0}", _iMaxRpcConnections);
        }
        
        return _iMaxRpcConnections;
      }
      set { 
        _iMaxRpcConnections = value;
        _nlog.Info("MaxRpcConnections = {0}", _iMaxRpcConnections);
      }
    }
    
    /// <summary>
    /// Same lazy pattern for the SharedBatch pool limit, with a default of 2.
    /// </summary>
    public static int MaxBatchConnections {
      get { 
        if(_iMaxBatchConnections == 0) {
          String strCount =
            ConfigurationManager.AppSettings["MaxBatchDatabaseConnections"];
          if(strCount == null) {
            _iMaxBatchConnections = 2;
          }
          else {
            _iMaxBatchConnections = int.Parse(strCount);
          }
          
          _nlog.Info("MaxBatchConnections = {0}", _iMaxBatchConnections);
        }
        
        return _iMaxBatchConnections;
      }
      set { 
        _iMaxBatchConnections = value;
        _nlog.Info("MaxBatchConnections = {0}", _iMaxBatchConnections);
      }
    }
    
    public static int Shards {
      get { 
        if(_iShards == 0) {
          String strCount =
            ConfigurationManager.AppSettings["Shards"];
          // Three keys are tried in order: Shards, then SharedBatchShards, then
          // MaxDatabaseConnections. The last is read as raw text, so MaxConnections' default of 5
          // does not apply here. TryParse leaves 0 on null or bad text, and that becomes 2.
          // Example: only MaxDatabaseConnections="8" is set, so Shards is 8.
          if(strCount == null)
            strCount = ConfigurationManager.AppSettings["SharedBatchShards"];
          if(strCount == null)
            strCount = ConfigurationManager.AppSettings["MaxDatabaseConnections"];
          
          int.TryParse(strCount, out _iShards);
          
          if(_iShards == 0)
            _iShards = 2;
        }
        
        return _iShards;
      }
      set { 
        _iShards = value;
      }
    }
    
    public static bool UseSharedBatch {
      get { 
        // A separate checked flag is needed because false is a valid parsed result. A missing,
        // empty or unparsable setting gives true. There is no setter, so the first read decides
        // the value for the process.
        if(_bIsUseSharedBatchChecked == false) {
          String str =
            ConfigurationManager.AppSettings["UseSharedBatch"];
          if(!String.IsNullOrEmpty(str) && bool.TryParse(str, out _bUseSharedBatch)) {
          }
          else {
            _bUseSharedBatch = true;
          }
          
          _bIsUseSharedBatchChecked = true;
          _nlog.Info("SharedBatchUpdate = {0}", _bUseSharedBatch);
        }
        
        return _bUseSharedBatch;
      }
    }
    
    /// <summary>
    /// Total milliseconds _GetFromPool may spend waiting for a connector, measured from the start
    /// of the call, before it throws ConnectionException. Defaults to 5000.
    /// </summary>
    public static Int32 BusyTimeInterval {
      get { 
        return _iBusyInterval;
      }
      set { 
        _iBusyInterval = value;
      }
    }
    
    public static bool DataBaseVeryBusy {
      get { 
        // True when any thread had to wait for a pool connector within the last second, because
        // _GetFromPool stamps _dtLastResolveFailure each time a thread goes to wait. The initial
        // DateTime(0) keeps this false until the first wait.
        if(DateTime.UtcNow - _dtLastResolveFailure <
          new TimeSpan(0, 0, 1)) {
          return true;
        }
        else {
          return false;
        }
      }
    }
    
    public static string DatabaseType {
      get {
        // Cached once found; while the setting is missing, every get throws. _CreateDbConnector
        // compares this value with "MSSQL" ignoring case, but GetNativeError compares it with
        // exact case.
        if(_strDatabaseType == null) {
          _strDatabaseType =
            ConfigurationManager.AppSettings["DatabaseType"];
          if(_strDatabaseType == null)
            throw new ConfigurationErrorsException(
              "Unable to read DatabaseType setting from App.config.");
        }
        return _strDatabaseType;
      }
    }
    
    static string _strDatabaseServerVersion;
    static readonly object _oDatabaseVersionLock = new Object();
    
    public static string DatabaseServerVersion {
      get {
        // Double-checked: the outer test skips the lock once the version is known, and the inner
        // test makes sure only one thread opens a connection to ask for it.
        if(_strDatabaseServerVersion == null) {
          using(TimedLock loc = TimedLock.Lock(
            _oDatabaseVersionLock, "Resolving DBVersion")) {
            if(_strDatabaseServerVersion == null) {
              DAOConnector daoConn = null;
              try {
                // A fresh connector outside any pool, so this query is not counted against pool
                // limits.
                daoConn = _CreateDbConnector();
                daoConn.Connection.Open();
                _strDatabaseServerVersion =
                  daoConn.Connection.ServerVersion;
              }
              finally {
                if(daoConn != null) {
                  daoConn.Connection.Close();
                }
                if(_strDatabaseServerVersion == null) {
                  _strDatabaseServerVersion = "0.0.0.0";
                }
              }
            }
          }
        }
        return _strDatabaseServerVersion;
      }
    }
    
    /// <summary>
    /// Returns the ConnStr connection string and throws ConfigurationErrorsException when that
    /// entry is absent.
    /// </summary>
    static string _ConnectionString() {
      ConnectionStringSettings connStr =
        ConfigurationManager.ConnectionStrings["ConnStr"];
      if(connStr == null) {
        throw new ConfigurationErrorsException(
          "Unable to read ConnectionStrings from Web/App.config.");
      }
      return connStr.ConnectionString;
    }
    
    /// <summary>
    /// Builds a new connector on every call. If DbConnector names a type, it is created through
    /// BOBase.CreateObject with the connection string as its only argument. When that setting is
    /// absent or the result is null, DatabaseType decides: MSSQL (any case) gets MSSQLConnector,
    /// and every other value gets MySQLOdbcConnector.
    /// </summary>
    static DAOConnector _CreateDbConnector() {
      DAOConnector daoConn = null;
      string strConfigConnectorName =
        ConfigurationManager.AppSettings["DbConnector"];
      string strConnectionString =
        DAOFactory._ConnectionString();
      if(strConfigConnectorName != null) {
        daoConn = (DAOConnector)
          BOBase.CreateObject(strConfigConnectorName,
            new object[] { strConnectionString });
      }
      if(daoConn == null) {
        if(String.Compare(DatabaseType, "MSSQL", true) == 0) {
          daoConn = new MSSQLConnector(strConnectionString);
        }
        else {
          daoConn = new MySQLOdbcConnector(strConnectionString);
        }
      }
      
      _nlog.Info("Created DB connector - {0}", daoConn);
      
      return daoConn;
    }
    
    /// <summary>
    /// Tests reachability by opening and closing a separate connector. Any exception inside the
    /// try, including one from _CreateDbConnector, is logged, stored in LastException and reported
    /// as false. A missing ConnStr still throws, because it is checked before the try.
    /// </summary>
    public static bool DatabaseOnline {
      get {
        bool bDatabaseOnline = false;
        ConnectionStringSettings connStr =
          ConfigurationManager.ConnectionStrings["ConnStr"];
        if(connStr == null) {
          throw new ConfigurationErrorsException(
            "Unable to read ConnectionStrings from Web/App.config.");
        }
        string strConnectionString = connStr.ConnectionString;
        try {
          DAOConnector daoConn = _CreateDbConnector();
          daoConn.Connection.Open();
          bDatabaseOnline = true;
          daoConn.Connection.Close();
        }
        catch(Exception exc) {
          _nlog.ErrorException("Could not create DB Connector", exc);
          LastException = exc;
        }
        return bDatabaseOnline;
      }
    }
    
    /// <summary>
    /// Shared by all threads and set only by DatabaseOnline on failure; a later success does not
    /// clear it.
    /// </summary>
    static Exception _lastException = null;
    public static Exception LastException {
      get {
        return _lastException;
      }
      set {
        _lastException = value;
      }
    }
    
    public static int CommandTimeout {
      get {
        // -1 marks "not loaded" because 0 is a possible parsed value. A missing setting and
        // non-numeric text both give 120; non-numeric text is also logged as an error.
        if(_iCommandTimeout == -1) {
          String str =
            ConfigurationManager.AppSettings["CommandTimeout"];
          if(str == null) {
            _iCommandTimeout = 120;
          }
          else {
            if(!int.TryParse(str, out _iCommandTimeout)) {
              _nlog.Error(
                "Could not parse CommandTimeout setting {0}. Uses default 120 seconds",
                str);
              _iCommandTimeout = 120;
            }
          }
        }
        return _iCommandTimeout;
      }
    }
    
    //
    // Round trip management and connection management
    //
    
    [ThreadStaticAttribute()]
    private static DAORoundTrip _daoRT = null;
    
    /// <summary>
    /// Per-thread permission that BlockRoundTrip exposes inverted. It starts false, so while
    /// BlockEnabled is on, a thread is blocked until it sets BlockRoundTrip to false.
    /// </summary>
    [ThreadStaticAttribute()]
    private static bool _bAllowRoundTrip = false;
    
    /// <summary>
    /// Per-thread flag, cleared by every StartRoundTrip and EndRoundTrip, and only honoured while
    /// UseSharedBatch is true.
    /// </summary>
    [ThreadStaticAttribute()]
    private static bool _bSharedBatchEnabled = false;
    
    public static bool IsService = false;
    
    /// <summary>
    /// Shared by all threads; _GetFromPool stamps it whenever a thread must wait, and
    /// DataBaseVeryBusy reads it.
    /// </summary>
    private static DateTime _dtLastResolveFailure = new DateTime(0);
    private static Int32 _iBusyInterval = 5000;
    private static string _strDatabaseType = null;
    private static int _iMaxConnections = 0;
    private static int _iMaxRpcConnections = 0;
    private static int _iMaxBatchConnections = 0;
    private static int _iShards = 0;
    private static bool _bUseSharedBatch = true;
    private static bool _bIsUseSharedBatchChecked = false;
    private static int _iCommandTimeout = -1;
    
    /// <summary>
    /// Selects a pool and its size rule in _GetFromPool. Default is limited by MaxConnections, Rpc
    /// by MaxRpcConnections, SharedBatch by MaxBatchConnections, and Local and Startup by 2;
    /// Critical and Queue have no limit. DAOPool builds DefaultPoolCount Default pools and one pool
    /// for each other value.
    /// </summary>
    public enum PoolID {
      Default = 0,
      Local = 1,
      Startup = 2,
      Queue = 3,
      Critical = 4,
      Rpc = 5,
      SharedBatch = 6
    }
    
    public static void StartRoundTrip() {
      StartRoundTrip(PoolID.Default);    
    }
    
    /// <summary>
    /// A round trip already on this thread is ended first, which releases its connector and resets
    /// this thread's BlockRoundTrip permission, before the new DAORoundTrip is created for poolID.
    /// </summary>
    public static void StartRoundTrip(PoolID poolID) {
      int iThreadID = Thread.CurrentThread.ManagedThreadId;
      
      _bSharedBatchEnabled = false;
      
      if(_daoRT != null) {
        _nlog.Error("Thread already have a RoundTrip assigned.");
        // I cannot throw an exception - will end into infinite loop
        DAOFactory.EndRoundTrip("Thread already have a RoundTrip assigned");
      }
      
      _daoRT = new DAORoundTrip(poolID);
    }
    
    public static bool HasRoundTrip {
      get { return _daoRT != null; }
    }

    /// <summary>
    /// Does nothing when UseSharedBatch is false, so IsSharedBatchEnabled stays false in that case.
    /// </summary>
    public static void SetSharedBatchEnabled() {
      if(!UseSharedBatch)
        return;
      
      _bSharedBatchEnabled = true;
    }
    
    public static void SetSharedBatchEnabled(bool bEnable) {
      if(!UseSharedBatch)
        return;
      
      _bSharedBatchEnabled = bEnable;
    }
    
    /// <summary>
    /// Combines the process-wide UseSharedBatch switch with this thread's flag.
    /// </summary>
    public static bool IsSharedBatchEnabled {
      get { 
        if(!UseSharedBatch)
          return false;
        else
          return _bSharedBatchEnabled;
      }
    }
    
    /// <summary>
    /// Reports Default when the thread has no round trip.
    /// </summary>
    public static PoolID RoundTripPoolID {
      get { 
        return
          _daoRT != null ? _daoRT.PoolID : PoolID.Default;
      }
    }
    
    public static void EndRoundTrip(string strLabel) {
      EndRoundTrip(strLabel, -1);
    }
    
    /// <summary>
    /// Closes the "Message" profile, then releases the round trip's connector in a way that depends
    /// on its lock count, clears the thread's round trip and resets its BlockRoundTrip permission.
    /// </summary>
    public static void EndRoundTrip(string strLabel, int iMinLogCount) {
      ProfilerManager.EndProfile("Message");
      
      int iThreadID = Thread.CurrentThread.ManagedThreadId;
      
      _bSharedBatchEnabled = false;

      DAORoundTrip daoRT = _daoRT;
      DAOConnector daoConn = null;
      if(daoRT != null) {
        daoConn = daoRT.DAOConnector;
        // LegacyRoundTrip is cleared before any release, so ReleaseConnection's one-lock-left
        // branch does not call EndRoundTrip again from inside this call.
        daoRT.LegacyRoundTrip = false;
      }
      
      if(daoConn == null) {
        // Do nothing
      }
      else if(daoConn.LockCount <= 0) {
        // A count of zero or less: the connector is disposed, then passed to ReleaseConnection.
        // There it is removed from ConnInUse and, when IsDisposed reports true, closed instead of
        // pooled.
        _nlog.Error("Thread has lock on DAO connector unexpected {0} Disposes connection", daoConn.LockCount);
        try {
          daoConn.Dispose();
        } catch(Exception) {}
        ReleaseConnection(daoConn);
      }
      else if(daoConn.LockCount > 1) {
        // More than one lock means some ResolveConnection calls had no matching release. Releasing
        // until zero lets the last ReleaseConnection return the connector to the pool. Example:
        // count 3 takes three releases.
        _nlog.Error("Thread has lock on DAO connector. Count {0}. Will try to clean up...", daoConn.LockCount);
        // Forcefully release lock count to zero
        while(daoConn.LockCount > 0)
          ReleaseConnection(daoConn);
      }
      else {
        // The normal case: only the round trip's extra lock from ResolveConnection is left. One
        // release brings the count to zero and returns the connector to its pool or hands it to a
        // waiting thread.
        ReleaseConnection(daoConn);
      }
      
      // Cleared only after releasing, because ReleaseConnection finds the pool through _daoRT.
      _daoRT = null;
      
      // Sets this thread's permission back to false, so while BlockEnabled is on the thread must
      // be allowed again before it can take a new pool connector.
      BlockRoundTrip = true;
      
      _nlog.Info("RoundTrip End {0}", strLabel);
    }
    
    /// <summary>
    /// Only the "method" key is recognised, and it is ignored when the thread has no round trip. A
    /// non-string value throws InvalidCastException. _GetFromPool copies the method onto connectors
    /// and uses it for the per-method limit.
    /// </summary>
    public static void SetRoundTripAttribute(string strKey, object oValue) {
      if(strKey == "method" && _daoRT != null)
        _daoRT.Method = (string) oValue;
    }
    
    //
    // Block
    //
    public delegate void BlockEnabledHandler();
    
    public static event BlockEnabledHandler OnBlockEnabled;
    public static event BlockEnabledHandler OnBlockDisabled;
    
    /// <summary>
    /// The marker file is named BlockEnabled and sits in the executing assembly's directory.
    /// CodeBase is a file URI, so the file: prefix left after GetDirectoryName is stripped.
    /// </summary>
    private static string _BlockEnabledFileName {
      get {
        string strAssemblyLocation =
          Assembly.GetExecutingAssembly().GetName().CodeBase;
        string strDirectory =
          Path.GetDirectoryName(strAssemblyLocation).Replace("file:\\", "").Replace("file:", "");
        return strDirectory + "\\BlockEnabled";
      }
    }
    /// <summary>
    /// Taken only as a writer lock here; it guards the block flag, its count and the marker file.
    /// </summary>
    private static ReaderWriterLock _rwBlockRoundTrip = new ReaderWriterLock();
    
    private static bool _bCheckedBlockEnabled = false;
    private static bool _bBlockEnabled = false;
    
    public static bool BlockEnabled {
      get {
        // Double-checked under the writer lock, and the file is looked at only once per process.
        // After that only the setter changes the cached value, so a file created or deleted by
        // another process later is not noticed.
        if(_bCheckedBlockEnabled == false) {
          using(TimedReaderWriterLock.WriterLock(
            _rwBlockRoundTrip, "DAOFactory.get_BlockEnabled")) {
            if(_bCheckedBlockEnabled == false) {
              _bBlockEnabled =
                File.Exists(DAOFactory._BlockEnabledFileName);
              _bCheckedBlockEnabled = true;
            }
          }
        }
        
        return _bBlockEnabled;
      }
      // Reference-counted. Each true adds one holder, and only the false that drops the count to
      // zero deletes the file and raises OnBlockDisabled. Example: with no file, true gives 1 and
      // raises OnBlockEnabled; true again gives 2; false gives 1 and stays blocked; false gives 0
      // and unblocks.
      set {
        string strState = null;
        using(TimedReaderWriterLock.WriterLock(
          _rwBlockRoundTrip, "DAOFactory.set_BlockEnabled")) {
          if(value) {
            if(!File.Exists(DAOFactory._BlockEnabledFileName)) {
              File.Create(DAOFactory._BlockEnabledFileName).Close();
              // Set reference count to 1 instead and raise event
              _iRecursiveBlockCount = 1;
              if(OnBlockEnabled != null) {
                try {
                  // Handler exceptions are swallowed so the file and the count stay consistent.
                  // The event runs while the writer lock is held.
                  OnBlockEnabled();
                }
                catch {}
              }
            }
            else {
              // A file that is present with a zero count counts as one earlier holder, so this
              // enable makes two. Two disables are then needed to remove the file.
              if(_iRecursiveBlockCount == 0) {
                _iRecursiveBlockCount = 2;
              }
              else {
                _iRecursiveBlockCount++;
              }
            }
            _bBlockEnabled = true;
            strState = String.Format("BlockEnabled ON {0}",
              _iRecursiveBlockCount);
          }
          else {
            // When the file is absent, disabling changes neither the count nor _bBlockEnabled;
            // only the log line is written.
            if(File.Exists(DAOFactory._BlockEnabledFileName)) {
              if(--_iRecursiveBlockCount <= 0) {
                File.Delete(DAOFactory._BlockEnabledFileName);
                // Set reference count to 0 and raise event
                _iRecursiveBlockCount = 0;
                _bBlockEnabled = false;
                if(OnBlockDisabled != null){
                  try {
                    OnBlockDisabled();
                  }
                  catch {}
                }
              }
            }
            strState = String.Format("BlockEnabled OFF {0}",
              _iRecursiveBlockCount);
          }
          // After any set, the cached value is used and the getter no longer checks the file.
          _bCheckedBlockEnabled = true;
        }
        // Logged after the writer lock is released.
        if(strState != null) _nlog.Info(strState);
      }
    }
    
    static int _iRecursiveBlockCount = 0;
    
    /// <summary>
    /// True only while blocking is enabled and this thread has not been allowed. Setting false
    /// allows the thread. ResolveConnection throws BlockException when this is true and a pool
    /// connector is needed.
    /// </summary>
    public static bool BlockRoundTrip {
      get {
        if(BlockEnabled == true)
          return !_bAllowRoundTrip;
        else
          return false;
      }
      set {
        _bAllowRoundTrip = !value;
      }
    }
    
    /// <summary>
    /// Shared by all threads; limits the pool dump in ResolveConnection to once a minute.
    /// </summary>
    static DateTime _dtLastLog = new DateTime(0);
    
    /// <summary>
    /// With no round trip, ResolveConnection starts a legacy one and leaves the connector with two
    /// locks. This release drops the count to one, which ends the legacy round trip; that in turn
    /// drops the count to zero and pools the connector.
    /// </summary>
    public static void EnsureConnection() {
      DAOConnector daoConn = ResolveConnection();
      
      ReleaseConnection(daoConn);
    }
    
    /// <summary>
    /// Looks for a connector in this order: the round trip's, the thread transaction's, then the
    /// round trip's pool. If the thread has no round trip, one is started and marked legacy;
    /// ReleaseConnection ends it when only its own lock is left.
    /// </summary>
    public static DAOConnector ResolveConnection() {
      DAOConnector daoConn = null;
      int iThreadID = Thread.CurrentThread.ManagedThreadId;
      
      if(_daoRT == null) {
        DAOFactory.StartRoundTrip();
        _daoRT.LegacyRoundTrip = true;
      }
      DAORoundTrip daoRTCur = _daoRT;
      if(daoConn == null) {
        daoConn = daoRTCur.DAOConnector;
      }
      
      if(daoConn == null) {
        // Check for a transaction.
        Transaction trans = Transaction.GetThreadTransaction();
        daoConn = trans != null ? trans.DAOConnector : null;
      }
      
      if(daoConn == null) {
        // No connector could be found, grab one from our pool.
        if(BlockRoundTrip) {
          throw new BlockException(
            "RoundTrip is denied database access.");
        }
        try {
          daoConn = _GetFromPool(daoRTCur.Pool);
        } catch (ConnectionException) {
          // On ConnectionException, at most once a minute, logs every in-use connector of every
          // pool with per-pool counts. The exception is then rethrown unchanged.
          if(DateTime.UtcNow - _dtLastLog > new TimeSpan(0, 1, 0)) {
            _dtLastLog = DateTime.UtcNow;
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n");
            foreach(DAOPool item in DAOPool.AllPools) {
              using(TimedLock lockConn = TimedLock.Lock(
                item.LockConn, DAOFactory.LOCK_TIMEOUT,
                "DAOFactory.m_GetFromPool(read.LockConn)")) {
                foreach(DAOConnector daoConn2 in item.ConnInUse.Values) {
                  sb.Append(daoConn2);
                  sb.Append("\r\n");
                }
                sb.Append(string.Format(
                  "Connections in use {0}, {1}\r\n",
                  item.ConnInUse.Count, item.PoolID));
              }
            }
            _nlog.Error(sb);
          }
          throw;
        }
      }
      
      // A failed reopen is only logged; the connector is still locked and returned.
      if(daoConn.Connection.State == System.Data.ConnectionState.Closed) {
        try {
          daoConn.QueryString = "Connection Re-Open";
          daoConn.Connection.Open();
        }
        catch(Exception exc) {
          _nlog.ErrorException("Unable to connect to the database. Please check that the database server is running and that the connection string in the Web/App.config is valid.",
            exc);
        }
      }
      
      if(daoConn != null) {
        daoConn.EnsureMarsOperation();
      }
      
      if(daoConn != null){
        // One lock per call, to be matched by one ReleaseConnection. The first resolve in a round
        // trip adds a second lock and stores the connector on the round trip, so it outlives the
        // caller's release until EndRoundTrip. Example: first resolve gives 2, release gives 1,
        // the next resolve returns the same connector at 2.
        daoConn.Lock();
        // Keep the connection on the round trip with an extra lock
        if(daoRTCur.DAOConnector == null){
          daoConn.Lock();
          daoRTCur.DAOConnector = daoConn;
        }
        daoConn.QueryString = "Connection Resolved";
      }
      
      return daoConn;
    }
    
    /// <summary>
    /// Drops one lock; at zero the connector goes back to the pool or to a waiting thread. Throws
    /// InvalidOperationException when one lock or fewer is left and the thread has no round trip,
    /// because the pool is found through _daoRT.
    /// </summary>
    public static void ReleaseConnection(DAOConnector daoConn) {
      if(daoConn != null) {
        daoConn.Unlock();
        DAORoundTrip daoRT = _daoRT;
        if (daoConn.LockCount <= 1 && daoRT == null){
          throw new InvalidOperationException("StartRoundTrip() not called, or EndRoundTrip() was called too early in round trip");
        }
        if(daoConn.LockCount <= 0) {
          daoConn.QueryString = "Returning to Pool...";

          DAOPool daoPool = daoRT.Pool;
          string strErrorLog = null;
          
          bool bRelease = false;
          WaitThread evWait = null;
          
          using(TimedLock lockConn = TimedLock.Lock(daoPool.LockConn, DAOFactory.LOCK_TIMEOUT,
            "DAOFactory.ReleaseConnection(write.LockConn)")) {
            // The first waiter in the FIFO gets the connector directly. It is put in ConnInUse
            // under the waiter's thread id and the waiter's event is set after LockConn is
            // released; the waiter then finds it through TryGetValue in _GetFromPool.
            if(daoPool.WaitFifo.Count > 0)
              evWait = daoPool.WaitFifo[0];
            if(evWait != null)
              daoPool.WaitFifo.Remove(evWait);
            
            // ConnInUse is keyed by the owning thread's id, so the entry is removed by ThreadID
            // before that id is cleared.
            daoPool.ConnInUse.Remove(daoConn.ThreadID);
            daoConn.ThreadID = 0;
            if(!daoConn.IsDisposed) {
              if(evWait != null) {
                // There is a waiting thread, connection is not released, but handed
                // over to the thread 
                daoPool.ConnInUse[evWait.ThreadID] = daoConn;
                daoConn.QueryString = "Hand over to ThreadID " + evWait.ThreadID;
              }
              else {
                // Inserted at the front, and _GetFromPool takes index 0, so the most recently
                // returned connector is reused first.
                daoPool.ConnPooled.Insert(0, daoConn);
                daoConn.QueryString = "Returned to Pool";
              }
              // A negative count means more releases than resolves. The count is reset and the
              // connector stays pooled or handed over, then the exception propagates.
              if(daoConn.LockCount < 0) {
                strErrorLog = "Connection released more times than it was resolved";
                daoConn.ResetLockCount();
                throw new InvalidOperationException("Connection released more times than it was resolved");
              }
            }
            else {
              // A disposed connector is not pooled; it is closed after LockConn is released. A
              // waiter removed above is still signalled; finding nothing in ConnInUse, it loops in
              // _GetFromPool and may create a connector.
              strErrorLog = "Connection Disposed";
              bRelease = true;
            }
          }
          
          // Set outside LockConn so the woken thread can take the lock at once.
          if(evWait != null)
            evWait.Event.Set();
          
            
          if(bRelease == true) {
            try {
              daoConn.QueryString = "Close";
              daoConn.Connection.Close();
            }
            catch(Exception) {
            }
          }
          
          if(strErrorLog != null) _nlog.Error(strErrorLog);
        }
        else if(daoConn.LockCount == 1) {
          if(daoRT.LegacyRoundTrip)
            EndRoundTrip("Legacy RoundTrip");
        }
      }
    }
    
    /// <summary>
    /// 0 when the thread has no round trip or its round trip holds no connector.
    /// </summary>
    public static int ConnectionLockCountForThread {
      get {
        return _daoRT != null && _daoRT.DAOConnector != null ?
          _daoRT.DAOConnector.LockCount : 0;
      }
    }
    
    static DateTime _dtLastResolveLog = new DateTime(0);
    
    /// <summary>
    /// Loops until it has a connector. Under LockConn it reuses one already registered for this
    /// thread (including one handed over), takes an idle one, or reserves a creation slot in
    /// PendingAdd if the pool's limit allows. Creation runs outside the lock. A per-method check
    /// may give the connector up. With nothing in hand, the thread joins WaitFifo and waits for the
    /// rest of BusyTimeInterval; on timeout it throws ConnectionException unless a connector was
    /// handed over in the meantime.
    /// </summary>
    private static DAOConnector _GetFromPool(DAOPool daoPool) {
      DAOConnector daoConn = null;
      WaitThread waitThread = null;
      DateTime dtStart = DateTime.UtcNow;
      int iThreadID = Thread.CurrentThread.ManagedThreadId;
      
      List<DAOConnector> currPool = daoPool.ConnPooled;
      Dictionary<int, DAOConnector> inUsePool = daoPool.ConnInUse;
      
      string strMethod = null;
      bool bDoCreateOneMore = false;
      bool bWaiting = false;
      
      try {
        while(daoConn == null) {
          using(TimedLock lockConn = TimedLock.Lock(daoPool.LockConn, DAOFactory.LOCK_TIMEOUT,
            "DAOFactory.m_GetFromPool(write.LockConn)")) {

            if(daoPool.ConnInUse.TryGetValue(iThreadID, out daoConn)) {
            }
            else if(currPool.Count > 0) {
              daoConn = currPool[0];
              currPool.RemoveAt(0);
              inUsePool[iThreadID] = daoConn;
            }
            else {
              // No connection exists - create one, if possible
              int iPoolCount = inUsePool.Count + currPool.Count + daoPool.PendingAdd;
              if(daoPool.PoolID == DAOFactory.PoolID.Critical) {
                // Let us always have a Critical pool ready
                bDoCreateOneMore = true;
              }
              else if(daoPool.PoolID == DAOFactory.PoolID.Default) {
                if(iPoolCount < DAOFactory.MaxConnections)
                  bDoCreateOneMore = true;
              }
              else if(daoPool.PoolID == DAOFactory.PoolID.Rpc) {
                if(iPoolCount < DAOFactory.MaxRpcConnections)
                  bDoCreateOneMore = true;
              }
              else if(daoPool.PoolID == DAOFactory.PoolID.Local) {
                if(iPoolCount < 2)
                  bDoCreateOneMore = true;
              }
              else if(daoPool.PoolID == DAOFactory.PoolID.SharedBatch) {
                if(iPoolCount < DAOFactory.MaxBatchConnections)
                  bDoCreateOneMore = true;
              }
              else if (daoPool.PoolID == DAOFactory.PoolID.Queue) {
                // always create queue connections, they will be created and removed on the fly
                bDoCreateOneMore = true;
              }
              else if(daoPool.PoolID == DAOFactory.PoolID.Startup) {
                // Used by the service's start or stop and by its licence check
                if(iPoolCount < 2)
                  bDoCreateOneMore = true;
              }
              
              if(bDoCreateOneMore) {
                // Reserve a slot by marking it pending
                daoPool.PendingAdd++;
              }
            }
            // Stamps the connector with its owner, the time and the round trip's method; the
            // per-method check and the pool dump read these.
            if(daoConn != null) {
              daoConn.ThreadID = iThreadID;
              daoConn.ResolveTimeStamp = DateTime.UtcNow;
              daoConn.Method = _daoRT.Method;
            }
          }
          
          if(bDoCreateOneMore) {
            // Create a connection
            daoConn = _CreateDbConnector();
            daoConn.ThreadID = iThreadID;
            daoConn.ResolveTimeStamp = DateTime.UtcNow;
            daoConn.Method = _daoRT.Method;
            
            using(TimedLock lockConn = TimedLock.Lock(daoPool.LockConn, DAOFactory.LOCK_TIMEOUT,
              "DAOFactory.m_GetFromPool(bDoCreateOneMore)")) {
              // Lock the connection by setting the DAO connection object
              inUsePool[iThreadID] = daoConn;
              daoPool.PendingAdd--;
              bDoCreateOneMore = false;
            }
          }
          
          // Check for too many connections with same method in the list
          if(daoConn != null && _daoRT.Method != null) {
            strMethod = _daoRT.Method;
            WaitThread evHandOver = null;
            using(TimedLock lockConn = TimedLock.Lock(daoPool.LockConn, DAOFactory.LOCK_TIMEOUT,
              "DAOFactory.m_GetFromPool(Method check)")) {
              int iSameMethodCount = 0;
              foreach(DAOConnector conn in inUsePool.Values) {
                if(conn.Method == strMethod &&
                  ++iSameMethodCount >= 3) {
                  inUsePool.Remove(iThreadID);
                  // Just in case we are at the front of the Wait queue,
                  // place it at the end instead.
                  if(waitThread != null) {
                    daoPool.WaitFifo.Remove(waitThread);
                    daoPool.WaitFifo.Add(waitThread);
                  }
                  // Hand the connector over to the first other waiting thread, if any
                  if(daoPool.WaitFifo.Count > 0 && daoPool.WaitFifo[0] != waitThread) {
                    evHandOver = daoPool.WaitFifo[0];
                    daoPool.WaitFifo.Remove(evHandOver);
                    daoConn.ThreadID = 0;
                    inUsePool[evHandOver.ThreadID] = daoConn;
                    daoConn.QueryString = "Hand over to ThreadID " + evHandOver.ThreadID;
                  }
                  else {
                    currPool.Insert(0, daoConn);
                  }
                  daoConn = null;
                  break;
                }
              }
            }
            if(evHandOver != null)
              evHandOver.Event.Set();
          }
          
          if(daoConn == null) {
            // Wait on an event
            _dtLastResolveFailure = DateTime.UtcNow;
            if(waitThread == null) {
              waitThread = new WaitThread();
              waitThread.Event = new ManualResetEvent(false);
              waitThread.ThreadID = iThreadID;
              if(bWaiting) ProfilerManager.EndProfile("Waiting");
              ProfilerManager.Profile("Waiting", string.Format(
                "Waiting for a free connection in pool {0}",
                daoPool.PoolID));
              bWaiting = true;
              using(TimedLock lockConn = TimedLock.Lock(daoPool.LockConn,
                DAOFactory.LOCK_TIMEOUT,
                "DAOFactory.m_GetFromPool(evWait.fifo.add)")) {
                daoPool.WaitFifo.Add(waitThread);
              }
            }
            // The time left is BusyTimeInterval minus the time since the call began, so all
            // wake-ups share one budget. Example: 5000 with 3200 elapsed waits 1800; at 5000 or
            // more it waits 0 and goes straight to the timeout path.
            int iMillisecondsTimeout =
              DAOFactory.BusyTimeInterval -
              (int)(DateTime.UtcNow - dtStart).TotalMilliseconds;
            iMillisecondsTimeout = iMillisecondsTimeout < 0 ? 0 : iMillisecondsTimeout;
            waitThread.Event.Reset();
            bool bHandedOver = false;
            if(iMillisecondsTimeout == 0 ||
              !waitThread.Event.WaitOne(iMillisecondsTimeout, false)) {
              // Still an error, a connection was not released.
              using (TimedLock lockConn = TimedLock.Lock(daoPool.LockConn,
                DAOFactory.LOCK_TIMEOUT,
                "DAOFactory.m_GetFromPool(evWait.fifo.remove)")) {
                
                // The FIFO entry is removed under the lock, then ConnInUse is checked, because a
                // releaser may have handed over a connector between the timeout and taking the
                // lock. When that happened, the next loop pass picks it up through TryGetValue.
                daoPool.WaitFifo.Remove(waitThread);
                
                // There could be a connection already, even if Wait failed
                if(daoPool.ConnInUse.ContainsKey(iThreadID))
                  bHandedOver = true;
              }
              waitThread = null;
              if(!bHandedOver) {
                if(strMethod == null)
                  throw new ConnectionException(
                    string.Format(
                      "Waiting for a free connection timed out in pool {0}",
                      daoPool.PoolID)
                  );
                else
                  throw new ConnectionException(
                    string.Format(
                      "Waiting for a free connection timed out for method {0}.",
                      strMethod));
              }
            }
            else {
              // Signalled: the signaller has already removed the FIFO entry. The loop runs again
              // and finds the handed-over connector, or tries again if none was placed.
              waitThread = null;
            }
          }
        }
      }
      finally {
        // On any exit, this undoes a creation reservation left by a failed create, removes a FIFO
        // entry left by an exception, and closes the "Waiting" profile.
        if(bDoCreateOneMore) {
          daoPool.PendingAdd--;
        }
        if(waitThread != null) {
          using(TimedLock lockConn = TimedLock.Lock(daoPool.LockConn,
            DAOFactory.LOCK_TIMEOUT,
            "DAOFactory.m_GetFromPool(evWait, finally)")) {
            
            daoPool.WaitFifo.Remove(waitThread);
          }
        }
        if(bWaiting) ProfilerManager.EndProfile("Waiting");
      }
      
      return daoConn;
    }
    
    /// <summary>
    /// Closes and disposes every idle connector in every pool; each failure is logged and the loop
    /// continues. In-use connectors are untouched and return to the idle lists when released.
    /// </summary>
    public static void ResetConnectionPool() {
      foreach(DAOPool daoPool in DAOPool.AllPools) {
        using(TimedLock lockConn = TimedLock.Lock(
          daoPool.LockConn, DAOFactory.LOCK_TIMEOUT,
          "DAOFactory.ResetConnectionPool")) {
          while(daoPool.ConnPooled.Count > 0) {
            DAOConnector daoConn = daoPool.ConnPooled[0];
            daoPool.ConnPooled.RemoveAt(0);
            try {
              daoConn.Connection.Close();
              daoConn.Connection.Dispose();
            }
            catch(Exception exc) {
              _nlog.ErrorException("ResetConnectionPool error", exc);
            }
          }
        }
      }
    }
    
    //
    // Basic SQL Command generation support and other utilities
    //
    
    public static int GetErrorCode(Exception exception) {
      // A fresh connector is created only to use its database-specific error mapping; -1 is
      // returned when none is produced.
      int iError = -1;
      DAOConnector daoConn = _CreateDbConnector();
      
      if(daoConn != null) {
        iError = daoConn.GetErrorCode(exception);
      }
      return iError;
    }
    
    public static SqlError GetNativeError(DAOException exception) {
      // Maps a duplicate-key error inside a DAOException's ODBC or SqlClient inner exception to
      // SqlError.DuplicatedKey; anything else, including a null exception, gives Unknown.
      if(exception != null && exception.InnerException != null) {
        if(DatabaseType == "MySQL" &&
          exception.InnerException as System.Data.Odbc.OdbcException != null &&
          ((System.Data.Odbc.OdbcException) exception.InnerException).Errors.Count > 0) {
          
          // Only the first ODBC error in the collection is examined.
          int errorCode = ((System.Data.Odbc.OdbcException) exception.InnerException).Errors[0].NativeError;
          switch(errorCode) {
          case 1062: // Duplicate entry
            return SqlError.DuplicatedKey;
          }
        }else
        if(DatabaseType == "MSSQL" &&
          exception.InnerException as System.Data.SqlClient.SqlException != null) {
          
          int errorCode = ((System.Data.SqlClient.SqlException) exception.InnerException).Number;
          switch(errorCode) {
          case 2627: // Violation of UNIQUE KEY constraint
            return SqlError.DuplicatedKey;
          }
        }
      }
      return SqlError.Unknown;
    }
  }
  
  //
  // Object used internally for the WaitFifo queue
  //
  class WaitThread {
    /// <summary>
    /// Set by ReleaseConnection or by the per-method handover in _GetFromPool once a connector has
    /// been placed for this thread, or when a released connector was disposed.
    /// </summary>
    public ManualResetEvent Event;
    /// <summary>
    /// Key under which a handed-over connector is stored in the pool's ConnInUse.
    /// </summary>
    public int ThreadID;
  }
  
  //
  // Object used internally to manage connection pools
  //
  class DAOPool {
    //
    // Static
    static ReadOnlyCollection<DAOPool> _lstAllPools;
    /// <summary>
    /// Number of Default pools; DefaultPoolCount overrides the default of 1.
    /// </summary>
    static int _iDefaultPoolCount = 1;
    static List<DAOPool> _lstDefaultPools = new List<DAOPool>();
    
    /// <summary>
    /// Runs once before first use. It reads DefaultPoolCount, may change the thread pool's IO
    /// thread maximum, then builds the Default pools followed by one pool for each other PoolID
    /// value.
    /// </summary>
    static DAOPool() {
      string strDefaultPoolCount =
        ConfigurationManager.AppSettings["DefaultPoolCount"];
      if(strDefaultPoolCount != null &&
        int.TryParse(strDefaultPoolCount, out _iDefaultPoolCount)) {
      }
      int iMaxIOThreads = 0;
      string strIMax = ConfigurationManager.AppSettings["IOThreads"];
      
      // Applies only when IOThreads is present and numeric. A value of 0 derives the maximum as
      // (DefaultPoolCount × MaxConnections + MaxRpcConnections) × 3; example: 1, 5 and 5 give 30.
      // The worker maximum read into iZero is passed back unchanged.
      if(strIMax != null && int.TryParse(strIMax, out iMaxIOThreads))
      {
        int iZero = 0, iMax = 0;
        ThreadPool.GetMaxThreads(out iZero, out iMax);
        if(iMaxIOThreads == 0)
          iMax = (_iDefaultPoolCount * DAOFactory.MaxConnections + DAOFactory.MaxRpcConnections) * 3;
        else
          iMax = iMaxIOThreads;
        ThreadPool.SetMaxThreads(iZero, iMax);
        NLog.LogManager.GetCurrentClassLogger().Error("Worker Threads: {0}, IO Threads: {1}",
          iZero, iMax);
      }
      
      List<DAOPool> lstAllPools = new List<DAOPool>();
      for(int i = 0; i < _iDefaultPoolCount; i++) {
        DAOPool daoPool = new DAOPool(DAOFactory.PoolID.Default);
        lstAllPools.Add(daoPool);
        _lstDefaultPools.Add(daoPool);
      }
      // Default is skipped here because its pools were added above; each other PoolID gets exactly
      // one pool.
      foreach(DAOFactory.PoolID poolID in Enum.GetValues(
        typeof(DAOFactory.PoolID))) {
        if(poolID != DAOFactory.PoolID.Default)
          lstAllPools.Add(new DAOPool(poolID));
      }
      _lstAllPools = new ReadOnlyCollection<DAOPool>(lstAllPools);
    }
    
    public static IEnumerable<DAOPool> AllPools {
      get { return _lstAllPools; }
    }
    
    /// <summary>
    /// Thread id modulo the pool count spreads threads over the Default pools, and a given thread
    /// always maps to the same pool. Example: 2 pools and thread 7 give pool 1.
    /// </summary>
    public static DAOPool DefaultPool {
      get {
        return _lstDefaultPools[
          Thread.CurrentThread.ManagedThreadId % _iDefaultPoolCount];
      }
    }
    
    // 
    // Instance
    private List<DAOConnector> _lstConnPool = new List<DAOConnector>();
    /// <summary>
    /// Keyed by managed thread id, so a thread holds at most one connector per pool; this
    /// dictionary also carries handovers to waiting threads.
    /// </summary>
    private Dictionary<int, DAOConnector> _dicConnInUse =
      new Dictionary<int, DAOConnector>();
    private object _oLockConn = new object();
    /// <summary>
    /// Served from index 0; ReleaseConnection and the handover in _GetFromPool remove the front
    /// waiter.
    /// </summary>
    private List<WaitThread> _lstWaitFifo = new List<WaitThread>();
    private DAOFactory.PoolID _poolID = DAOFactory.PoolID.Default;
    private object _oLockFifoExclusive = new object();
    /// <summary>
    /// Connectors being created for this pool; _GetFromPool adds this to the in-use and idle counts
    /// when checking the limit.
    /// </summary>
    public int PendingAdd = 0;
    
    public DAOPool(DAOFactory.PoolID poolID) {
      _poolID = poolID;
    }
    
    public List<WaitThread> WaitFifo {
      get { return _lstWaitFifo; }
    }
    
    public List<DAOConnector> ConnPooled {
      get { return _lstConnPool; }
    }
    
    public Dictionary<int, DAOConnector> ConnInUse {
      get { return _dicConnInUse; }
    }
    
    public object LockConn {
      get { return _oLockConn; }
    }
    
    public DAOFactory.PoolID PoolID {
      get { return _poolID;}
    }
  }
  
  //
  // AutoRoundTrip
  //
  public class AutoRoundTrip : IDisposable {
    /// <summary>
    /// Label handed to EndRoundTrip for its log line.
    /// </summary>
    string _strLogLabel = null;
    
    /// <summary>
    /// Starts a round trip on construction and ends it in Dispose, so it suits a using block. The
    /// round trip state is per-thread, so Dispose must run on the constructing thread. A non-null
    /// method is stored for the per-method limit in _GetFromPool.
    /// </summary>
    public AutoRoundTrip(DAOFactory.PoolID poolID, string strMethod, string strLogLabel) {
      _strLogLabel = strLogLabel;
      DAOFactory.StartRoundTrip(poolID);
      if(strMethod != null)
        DAOFactory.SetRoundTripAttribute("method", strMethod);
    }
    
    public AutoRoundTrip() : this(DAOFactory.PoolID.Default, null, null) {
    }
    
    public AutoRoundTrip(DAOFactory.PoolID poolID) : this(poolID, null, null) {
    }
    
    public void Dispose() {
      DAOFactory.EndRoundTrip(_strLogLabel);
    }
  }
}
