/*
 * Provides a settings snapshot type and an abstract base for socket listeners that keep their
 * address, port and enabled flag in a listener DAO, own an NmeaConnectionList and relay connection
 * events to subscribers. Start reads the cleanup interval from site settings, builds the
 * connection list, calls the subclass OnStart and then arms a periodic cleanup timer; Stop
 * reverses this, disposing the timer before OnStop and the list after it. Subclasses pass each
 * accepted connection to StartConnection, which subscribes to it, adds it to the list keyed by
 * client address, raises NewConnection and starts it. On authentication the connection is re-added
 * under its identity key, and on disconnect it is removed. Address and port can be changed only
 * while the listener is stopped.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using Privitix.Reflection;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Threading;
using Privitix.Text;

using Privitix.DAO;

using WelmeRel.Online.Directory;

using WelmeRel.Online.Net.DAO;
using WelmeRel.Online.DAO;

using NLog;

namespace WelmeRel.Online.Net
{
    #region Class NmeaListenerBag
    /// <summary>
    /// Snapshot of a listener's settings and state to pass around or display.
    /// </summary>
    public class NmeaListenerBag
    {
        /// <summary>
        /// Convenience overload that leaves Transport and ProtocolID null.
        /// </summary>
        public NmeaListenerBag(int iListenerID, bool bIsStarted, string strServerAddress, int iServerPort, int iConnections, string strDescription) : this(iListenerID, bIsStarted, strServerAddress, iServerPort, iConnections, strDescription, null, null)
        {
        }

        /// <summary>
        /// Set once by the constructor and exposed only through getters, so a bag does not change
        /// after it is built.
        /// </summary>
        private int m_iListenerID = 0;
        private bool m_bIsStarted = false;
        private string m_strServerAddress = null;
        private int m_iServerPort = 0;
        private string m_strDescription = null;
        private string m_strTransport = null;
        private string m_strProtocolID = null;
        private int m_iConnections = 0;

        public NmeaListenerBag(int iListenerID, bool bIsStarted, string strServerAddress, int iServerPort, int iConnections, string strDescription, string strTransport, string strProtocolID)
        {
            m_iListenerID = iListenerID;
            m_bIsStarted = bIsStarted;
            m_strServerAddress = strServerAddress;
            m_iServerPort = iServerPort;
            m_iConnections = iConnections;
            m_strDescription = strDescription;
            m_strTransport = strTransport;
            m_strProtocolID = strProtocolID;
        }

        public int ListenerID
        {
            get { return m_iListenerID; }
        }

        public bool IsStarted
        {
            get { return m_bIsStarted; }
        }

        public string ServerAddress
        {
            get { return m_strServerAddress; }
        }

        public int ServerPort
        {
            get { return m_iServerPort; }
        }

        public int Connections
        {
            get { return m_iConnections; }
        }

        public string Description
        {
            get { return m_strDescription; }
        }

        public string Transport
        {
            get { return m_strTransport; }
        }

        public string ProtocolID
        {
            get { return m_strProtocolID; }
        }

        public override string ToString()
        {
            // A bag with description "GPS TCP" and ID 3 prints as "GPS TCP ID 3".
            return string.Format ("{0} ID {1}", m_strDescription, m_iListenerID);
        }
    }
    #endregion

    /// <summary>
    /// Base class for loadable IP sockets server
    /// Set ServerAddress and ServerPort, then call Start().
    /// </summary>
    [BaseType(Description = "Base class for loadable WelmeRel Listeners")]
    public abstract class NmeaListener : TypeInstance
    {
        #region DAO access
        /// <summary>
        /// Casts the DAO object registered in the constructor; Enabled, ServerAddress, ServerPort
        /// and Install all read and write through it.
        /// </summary>
        private ListenerDAOSQL _DAO
        {
            get
            {
                return (ListenerDAOSQL)DaoBaseObject;
            }
        }

        #endregion

        public abstract string Transport
        {
            get;
        }

        public abstract string ProtocolID
        {
            get;
        }

        /// <summary>
        /// The getter builds a new bag on every call; ActiveConnectionCount in it is 0 before the
        /// first Start.
        /// </summary>
        public NmeaListenerBag NmeaListenerBag
        {
            get
            {
                return new NmeaListenerBag(ID, this.IsStarted, this.ServerAddress.ToString(), this.ServerPort, this.ActiveConnectionCount, Description, Transport, ProtocolID);
            }
            set
            {
                // Checked before anything is assigned, so a started listener throws and keeps its
                // current address and port; of the bag only ServerAddress and ServerPort are
                // applied.
                _CheckStarted();
                // A null or unparsable address in the bag falls back to IPAddress.Any, meaning
                // listen on all interfaces.
                IPAddress serveraddr = IPAddress.Any;
                if (value.ServerAddress != null)
                {
                    if (!IPAddress.TryParse(value.ServerAddress, out serveraddr))
                    {
                        _nlog.Error("Failed to parse server address '{0}'", value.ServerAddress);
                        serveraddr = IPAddress.Any;
                    }
                }
                
                this.ServerAddress = serveraddr;
                this.ServerPort = value.ServerPort;
            }
        }

        #region Delegates
        public delegate void NewAuthenticatedConnectionHandle(NmeaListener nmeaListener, NmeaConnection nmeaConn);
        public event NewAuthenticatedConnectionHandle NewAuthenticatedConnection;
        /// <summary>
        /// Each subscriber is invoked on its own, so one that throws is logged and the rest still
        /// run; the outer catch swallows anything else, so raising an event never throws into the
        /// caller.
        /// </summary>
        private void _TriggerNewAuthenticatedConnection(NmeaConnection nmeaConn)
        {
            if (NewAuthenticatedConnection != null)
            {
                try
                {
                    foreach (NewAuthenticatedConnectionHandle handle in NewAuthenticatedConnection.GetInvocationList())
                    {
                        try
                        {
                            handle(this, nmeaConn);
                        }
                        catch (Exception ex)
                        {
                            _nlog.ErrorException(string.Format("Delegate: {0}", handle), ex);
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        public delegate void NewConnectionHandle(NmeaListener nmeaListener, NmeaConnection nmeaConn);
        public event NewConnectionHandle NewConnection;
        /// <summary>
        /// Same per-subscriber isolation as the authenticated event, with the handler target added
        /// to the log entry.
        /// </summary>
        private void _TriggerNewConnection(NmeaConnection nmeaConn)
        {
            if (NewConnection != null)
            {
                try
                {
                    foreach (NewConnectionHandle handle in NewConnection.GetInvocationList())
                    {
                        try
                        {
                            handle(this, nmeaConn);
                        }
                        catch (Exception ex)
                        {
                            _nlog.ErrorException(string.Format("Delegate: {0}, target {1}", handle, handle.Target), ex);
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        public delegate void DisconnectedHandle(NmeaListener nmeaListener, NmeaConnection nmeaConn);
        public event DisconnectedHandle Disconnected;
        /// <summary>
        /// Raised by _nmeaConn_Disconnected before the connection is taken out of the list.
        /// </summary>
        private void _TriggerDisconnected(NmeaConnection nmeaConn)
        {
            if (Disconnected != null)
            {
                try
                {
                    foreach (DisconnectedHandle handle in Disconnected.GetInvocationList())
                    {
                        try
                        {
                            handle(this, nmeaConn);
                        }
                        catch (Exception ex)
                        {
                            _nlog.ErrorException(string.Format("Delegate: {0}, target {1}", handle, handle.Target), ex);
                        }
                    }
                }
                catch (Exception) { }
            }
        }
        #endregion

        /// <summary>
        /// Written only inside the _oStarter lock in Start and Stop; IsStarted and the
        /// CleanUpInterval setter read it without that lock.
        /// </summary>
        bool _bIsStarted = false;

        private NmeaConnectionList _connList = null;

        /// <summary>
        /// Records whether the Enabled setter has run at least once; Install reads it to decide
        /// whether to force Enabled to false.
        /// </summary>
        private bool _bEnabledSet = false;
        private object _oStarter = new object();
        
        #region AuthenticatedConnections

        /// <summary>
        /// Counts only the authenticated tables of the list; trusted and new connections are not
        /// included.
        /// </summary>
        public int AuthenticatedConnectionCount
        {
            get { return _connList.AuthenticatedCount; }
        }

        /// <summary>
        /// Counts new, authenticated and trusted connections together, and reports 0 while no list
        /// has been built.
        /// </summary>
        public int ActiveConnectionCount
        {
            get { return _connList == null ? 0 : _connList.Count; }
        }
        #endregion

        private Timer _timerConnections = null;
        /// <summary>
        /// Held in milliseconds, the unit used both for the Timer period and for the idle TimeSpan
        /// in _ConnectionsCleanUp.
        /// </summary>
        private int _iCleanUpInterval = GateConfig.CommandTimeout;

        /// <summary>
        /// Protected CTOR
        /// </summary>
        protected NmeaListener()
        {                        
            // The DAO is attached here so the settings properties work before Start and during
            // Install.
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetListenerDAO());
        }

        /// <summary>
        /// Start Listener
        /// </summary>
        public void Start()
        {            
            // The lock serializes Start and Stop; a second Start while running only logs and
            // returns.
            using (TimedLock.Lock(_oStarter))
            {
                if (_bIsStarted)
                {
                    _nlog.Info("Already started {0}", Description);
                    return;
                }
                _bIsStarted = true;
                // A value set through CleanUpInterval before Start becomes the default used when
                // the site setting is absent.
                SiteSettings _broker = new SiteSettings();
                _broker.LoadByNamespace(Settings.WelmeRelServerNamespace);
                // The setting is stored in seconds while the interval is kept in milliseconds; the
                // current value, divided by 1000, is the default.
                _iCleanUpInterval = (int)_broker.GetValue("CleanUpInterval", null, typeof(int), _iCleanUpInterval / 1000) * 1000;

                // Listener types under this namespace key connections by their last 8 characters
                // only.
                if (this.GetType().ToString().StartsWith("WelmeRel.CydaTro"))
                    _connList = new NmeaConnectionList(8);
                else
                    _connList = new NmeaConnectionList();

                // Called with the start lock held and _connList already built, so connections the
                // subclass accepts from here can be added at once.
                OnStart();
                // Set after OnStart, while _bIsStarted is already true, so the setter arms the
                // cleanup timer.
                CleanUpInterval = _iCleanUpInterval;
            }
        }

        /// <summary>
        /// Stop Listener
        /// </summary>
        public void Stop()
        {            
            using (TimedLock.Lock(_oStarter))
            {
                if (_bIsStarted)
                {
                    _bIsStarted = false;
                    // The timer is stopped first, so no cleanup pass runs while the subclass and
                    // the list are being torn down.
                    if (_timerConnections != null)
                    {
                        _timerConnections.Dispose();
                        _timerConnections = null;
                    }

                    // The timer is stopped before OnStop and the list disposed after it, so
                    // cleanup cannot run against a list being torn down.
                    OnStop();
                    
                    // The disposed list stays referenced until the next Start builds a new one;
                    // adding to it in between throws ObjectDisposedException.
                    if (_connList != null)
                        _connList.Dispose();
                    
                    _nlog.Info("Stopped {0}", this);
                }
            }
        }

        /// <summary>
        /// Asks every connection in every table to shut down, without stopping the listener or
        /// emptying the list itself.
        /// </summary>
        public void ShutDown()
        {
            if (_connList != null)
                _connList.ShutDown();
        }

        public bool IsStarted
        {
            get { return _bIsStarted; }
        }        

        #region new connections

        /// <summary>
        /// The default ignores the sender and looks up the target device as for incoming traffic;
        /// subclasses can route outgoing connections differently.
        /// </summary>
        public virtual NmeaConnection GetOutgoingConnection(Device devTarget, User userSender)
        {
            return FindConnection(devTarget);            
        }

        public virtual NmeaConnection GetIncomingConnection(Device devTarget)
        {
            return FindConnection(devTarget);
        }

        public virtual NmeaConnection GetIncomingConnection(object oIdentifier)
        {
            return FindConnection(oIdentifier);
        }

        /// <summary>
        /// Searches only the authenticated and trusted tables in the device's shard, keeping each
        /// connection whose own Equals accepts the device.
        /// </summary>
        public IEnumerable<NmeaConnection> GetConnections(Device devMatch)
        {
            return _connList.AllMatchingConnections(devMatch);
        }

        public IEnumerable<NmeaConnection> GetConnections()
        {            
            // A snapshot list; new connections not yet authenticated are not included.
            return _connList.GetAllConnections();
        }


        /// <summary>
        /// Sums connections with a busy round trip across the new, authenticated and trusted
        /// tables.
        /// </summary>
        public int BusyRoundTrips
        {
            get
            {
                return _connList.BusyRoundTrips;
            }
        }
        #endregion

        /// <summary>
        /// Returns null for a null identifier or before Start. A disposed connection found in the
        /// list is removed on the spot and treated as missing.
        /// </summary>
        protected virtual NmeaConnection FindConnection(object oIdentifier)
        {
            NmeaConnection conn = null;
            if (oIdentifier != null && _connList != null)
            {

                // The list derives the key from the identifier's type; an unsupported type makes
                // it throw InvalidOperationException.
                conn = _connList.GetMatchingConnection(oIdentifier);

                // Remove old obsolete connections
                if (conn != null && conn.IsDisposed())
                {
                    // Removal is by the connection itself, so its Key matches only this
                    // connection's entry and not another one with the same key string.
                    _connList.Remove(conn);
                    conn = null;
                }                
            }
            return conn;
        }
        #region utilities

        /// <summary>
        /// Handler for new connections
        /// </summary>
        /// <param name="nmeaConn"></param>
        protected virtual void StartConnection(NmeaConnection nmeaConn)
        {
            // Handlers are attached before the connection is added and started so no
            // authentication or disconnect event is missed.
            nmeaConn.Authenticated += new NmeaConnection.AuthenticatedHandler(_nmeaConn_Authenticated);
            // Also detaches both handlers on disconnect, so a dropped connection holds no
            // reference to the listener through these events.
            nmeaConn.Disconnected += new NmeaConnection.DisconnectedHandler(_nmeaConn_Disconnected);

            // With no session yet the list keys the connection by client address in the new
            // tables; one that already has a session goes straight to the authenticated or trusted
            // tables.
            _connList.Add(nmeaConn);
            // Raised before Start so subscribers see the connection before any data arrives on it.
            _TriggerNewConnection(nmeaConn);

            try
            {
                // If Start throws, the connection is disposed and logged, and I/O errors are
                // logged at info level only.
                nmeaConn.Start();
            }
            catch (Exception e)
            {
                // The failure is reported to the connection's own error subscribers first, then
                // the connection is disposed.
                nmeaConn.TriggerConnectionError(e);               
                nmeaConn.Dispose();
                if (e is IOException)
                    _nlog.InfoException("StartConnection", e);
                else
                    _nlog.ErrorException("StartConnection", e);
                
            }
        }

        /// <summary>
        /// Returns the first IPv4 address for the host, or null when it resolves only to other
        /// families.
        /// </summary>
        protected IPAddress GetHostAddress(string strHostnameOrAddress)
        {
            // this will return the ip addresses for a given hostname
            IPAddress[] ipaddresses = Dns.GetHostAddresses(strHostnameOrAddress);
            // Dns.GetHostAddresses throws a SocketException when the name cannot be resolved, so
            // that case does not reach the null return.
            IPAddress target = null;
            foreach (IPAddress ipa in ipaddresses)
            {
                if (ipa.AddressFamily == AddressFamily.InterNetwork)
                {
                    target = ipa;
                    break;
                }
            }
            return target;
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Subclass hooks, called while the start/stop lock is held.
        /// </summary>
        protected abstract void OnStart();
        protected abstract void OnStop();

        #region Remote events

        private void _nmeaConn_Disconnected(NmeaConnection nmeaConn)
        {
            // Removing a handler that is no longer subscribed does nothing, so this is harmless
            // after _nmeaConn_Authenticated has already detached itself.
            nmeaConn.Authenticated -= new NmeaConnection.AuthenticatedHandler(_nmeaConn_Authenticated);
            nmeaConn.Disconnected -= new NmeaConnection.DisconnectedHandler(_nmeaConn_Disconnected);

            // Subscribers are told before removal, so during their handlers the connection can
            // still be found through the list.
            _TriggerDisconnected(nmeaConn);
            _connList.Remove(nmeaConn);
        }

        private void _nmeaConn_Authenticated(NmeaConnection nmeaConn)
        {
            // This second Add removes the address-keyed entry from the new table and stores the
            // connection under its identity key.
            _connList.Add(nmeaConn);
            _TriggerNewAuthenticatedConnection(nmeaConn);
            // Unsubscribed after the first authentication so later events do not re-add the
            // connection.
            nmeaConn.Authenticated -= new NmeaConnection.AuthenticatedHandler(_nmeaConn_Authenticated);
        }

        #endregion

        #endregion

        /// <summary>
        /// Loads existing settings for the type if any, then saves them. A listener whose Enabled
        /// was never set is saved as disabled.
        /// </summary>
        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
            try
            {
                // NotFoundException means no row exists yet for this type; the DAO then keeps its
                // current values and is saved as a new entry.
                _DAO.LoadByTypeID(typeInfo.ID);
            }
            catch (NotFoundException)
            {                
            }            
            
            _DAO.TypeID = typeInfo.ID;

            if (!_bEnabledSet)
            {
                // Enabled is forced to false only when nobody set it on this instance, so an
                // explicit Enabled = true before Install is kept.
                _DAO.Enabled = false;
            }
            
            _DAO.Update();
            
        }
        private static NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();

        public bool Enabled
        {
			get
			{
				return _DAO.Enabled;
			}
            set
            {
                // Marks the value as explicit so Install does not override it with false.
                _bEnabledSet = true;                
                _DAO.Enabled = value;                                                
            }
        }

		/// <summary>
		/// An unset address means any address; an unparsable one is logged, and the result of the
		/// failed parse is returned.
		/// </summary>
		public IPAddress ServerAddress
		{
			get
			{
				string serveraddr = _DAO.ServerAddress;
                IPAddress ipa = IPAddress.Any;
                if (serveraddr != null)
                {
                    if (!IPAddress.TryParse(serveraddr, out ipa))
                    {
                        _nlog.Error("Failed to parse server address '{0}'", serveraddr);
                    }
                }                    
				return ipa;
			}
			set
			{
                // Rejected while started, as the socket is already bound to the old address.
                _CheckStarted();
				_DAO.ServerAddress = value.ToString();				
			}
        }
        
		public int ServerPort
        {
            get
            {                
                return _DAO.ServerPort;
            }
            set
            {
                _CheckStarted();
                _DAO.ServerPort = value;
            }
        }

        /// <summary>
        /// Address and port can change only while stopped.
        /// </summary>
        private void _CheckStarted()
        {
            // Reads IsStarted without taking the start lock.
            if (this.IsStarted)
            {
                throw new InvalidOperationException("Cannot change properties when started");
            }
        }

        /// <summary>
        /// Setting always disposes the current timer, and a new periodic one is created only while
        /// started.
        /// </summary>
        public int CleanUpInterval
        {
            get
            {
                return _iCleanUpInterval;              
            }
            set
            {
                // Before Start the value is only stored and later serves as the default that Start
                // reads from settings.
                _iCleanUpInterval = value;
                if (_timerConnections != null)
                {
                    _timerConnections.Dispose();                
                }
                if (_bIsStarted)
                {
                    // First pass after one interval, then one each interval; with 60000 ms the
                    // list is swept every minute and connections silent for over 60 seconds are
                    // disposed.
                    _timerConnections = new Timer(new TimerCallback(_ConnectionsCleanUp), null,
                        _iCleanUpInterval, _iCleanUpInterval);
                }

            }
        }
        private void _ConnectionsCleanUp(Object obj)
        {            
            try
            {
                // Round trips are unblocked for the cleanup pass so disposing connections may
                // reach the database.
                using (AutoRoundTrip art = new AutoRoundTrip())
                {
                    // Applies to the scope of this AutoRoundTrip, which is disposed when the pass
                    // ends.
                    DAOFactory.BlockRoundTrip = false;
                    
                    int iRemoved = 0;

                    // The cleanup period doubles as the idle timeout: connections with no data for
                    // one interval are removed.
                    TimeSpan ts = new TimeSpan(0, 0, 0, 0, CleanUpInterval);
                    // The count includes connections whose Dispose threw, as counted by the list.
                    iRemoved = _connList.CleanUp(ts);
                    if (iRemoved > 0)
                        _nlog.Info("{0} connections removed. Type: {1}", iRemoved, this.GetType());
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed so the timer keeps firing on later passes.
                _nlog.ErrorException(e.GetType().ToString(), e);
            }
        }

        #region Overrides
        public override bool Equals(object obj)
        {
            bool bEquals = false;

            if (obj == null)
                return false;

            // An int compares against the listener ID.
            if (obj.GetType().Equals(typeof(int)))
            {                
                // A boxed int compares against the listener ID, so a listener with ID 5 equals 5.
                bEquals = (ID == (int)obj);
            }
            else
            {
                bEquals = base.GetType().Equals(obj);
                // Otherwise the same instance always compares equal.
                bEquals = bEquals || obj == this;
            }
            return bEquals;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
