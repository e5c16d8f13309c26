/*
 * Base class for one device or client link: it authenticates the peer, passes incoming bytes or
 * provider messages to protocol translation, and routes the resulting gate messages through
 * recorder rules, database updates and per-application rule chains. Login by IMEI, MSISDN,
 * username and password, GateUser or Device creates the Session and attaches a ConnCore. Every
 * connection of one gate user shares that core through a static registry with a reference count,
 * and the core's lock serializes login and message routing for that user. Incoming data goes
 * DeviceToProtocol, then the protocol filters, then Protocol.TranslateFromDevice; gate messages
 * then reach RouteGateMessage, UpdateGateMessage and DispatchMessageToApplications, which require
 * a session and the _DeviceLogin flag. A one-shot kill timer started in the constructor disposes a
 * connection that does not log in in time, and Dispose is deferred while a DeviceToProtocol pass
 * is running.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using Privitix.Threading;
using Privitix.Directory;
using Privitix.DAO;
using WelmeRel.Online.Message;
using WelmeRel.Online.Directory;
using Privitix.Nmea;
using Privitix.Geo;
using Privitix.Profiling;
using Privitix.Localization;
using Privitix.Message;
using WelmeRel.Tracks;
using WelmeRel.Online.Scripting;
using Privitix.Functional.Linq;
using WelmeRel.Online.Net.Http.Push;
using WelmeRel.Online.Directory.Net;
using WelmeRel.Online.Event;
using System.Threading;
using NLog;
using WelmeRel.Online.Net.Direct;
using System.Text;

namespace WelmeRel.Online.Net
{
    /// <summary>
    /// Base class/handler for all incoming connections to WelmeRel
    /// </summary>
    public abstract class NmeaConnection : IDisposable
    {
        /// <summary>
        /// One logger shared by every connection instance; each event raiser below writes to it
        /// when a subscriber throws.
        /// </summary>
        private static Logger _nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// An AuthenticatedHandler
        /// </summary>
        public delegate void AuthenticatedHandler(NmeaConnection nmeaConn);
        
        /// <summary>
        /// An LoginFailedHandler
        /// </summary>
        public delegate void LoginFailedHandler(NmeaConnection nmeaConn, string strDomain, string strUsername, string strPassword);

        /// <summary>
        /// Signature of Disconnected, raised once by the thread that owns Dispose.
        /// </summary>
        public delegate void DisconnectedHandler(NmeaConnection nmeaConn);
        
        /// <summary>
        /// A PooledDisconnectHandler
        /// </summary>
        public delegate void PooledDisconnectHandler(NmeaConnection nmeaConn);
        
        /// <summary>
        /// A NmeaDataToWelmeRelHandler
        /// </summary>
        public delegate void RawDataToWelmeRelHandler(NmeaConnection nmeaConn, byte[] data);
        
        /// <summary>
        /// Signature of NmeaDataToWelmeRelEvent, raised only from RouteSentence and only for
        /// sentences that pass the FRWDT de-duplication.
        /// </summary>
        public delegate void NmeaDataToWelmeRelHandler(NmeaConnection nmeaConn, Sentence nmeaSentence);
        
        /// <summary>
        /// A NmeaDataToConnectionHandler
        /// </summary>
        public delegate void RawDataToDeviceHandler(NmeaConnection nmeaConn, byte[] arrData);
        
        /// <summary>
        /// A ConnectionErrorHandler
        /// </summary>
        public delegate void ConnectionErrorHandler(NmeaConnection nmeaConn, Exception ex);
        
        /// <summary>
        /// A GateMessageProcessedHandler
        /// </summary>
        public delegate void GateMessageProcessedHandler(NmeaConnection nmeaConn, GateMessage gMsg);
        
        /// <summary>
        /// A GateMessageDispatchedHandler
        /// </summary>
        public delegate void GateMessageDispatchedHandler(NmeaConnection nmeaConn, GateMessage gMsg);
        
        /// <summary>
        /// A GateMessageFilterHandler
        /// </summary>
        public delegate void GateMessageFilterHandler(NmeaConnection nmeaConn, GateMessageWriter gMsg);
        
        /// <summary>
        /// A ConnectionInfoHandler
        /// </summary>
        public delegate void ConnectionInfoHandler(NmeaConnection nmeaConn, object oSender, object oArgument);
        
        /// <summary>
        /// A EventsEvaluatedHandler
        /// </summary>
        public delegate void EventsEvaluatedHandler(NmeaConnection nmeaConn, EvaluatedEventsContext evaluatedEventsContext);
        
        /// <summary>
        /// Cache of application IDs built on the first read of AppIDs from _Applications; nothing
        /// in this class clears it, so later application changes are not reflected.
        /// </summary>
        private List<int> _listAppIDs = null;
        /// <summary>
        /// Starts at construction time and is refreshed by _KeepAlive and by login, so LastDataUTC
        /// is meaningful even before any data arrives.
        /// </summary>
        private DateTime _dtLastDataUtc = DateTime.UtcNow;

        /// <summary>
        /// True only while the unauthenticated branch of DoLogin runs; a nested DoLogin call in
        /// that window throws InvalidOperationException.
        /// </summary>
        private bool _bLoginPending = false;
        /// <summary>
        /// Null until a login succeeds; Session, GateUser, Device, AppIDs, _Applications and _Core
        /// all check it and either return null or throw.
        /// </summary>
        private Session _session = null;
        /// <summary>
        /// Set by the outgoing constructor, Login(Device), DoLogin, or lazily by the Device getter
        /// once a session exists.
        /// </summary>
        private Device _device = null;
        /// <summary>
        /// One-shot timer that disposes the connection when it fires; replaced by each
        /// TimeoutBeforeKill assignment and disposed by Dispose.
        /// </summary>
        private Timer _timerKill = null;
        /// <summary>
        /// Maps a source username to its NmeaConnInterval; every stored interval is disposed in
        /// Dispose.
        /// </summary>
        private ListDictionary _lstConnInterval = new ListDictionary();
        private Protocol _protocol = null;
        /// <summary>
        /// Becomes true when the first FRWDT sentence passes through RouteSentence; afterwards
        /// RouteSentence drops FRWDT sentences and SendFRWDT sends nothing.
        /// </summary>
        private bool _bFrwdtReceived = false;
        /// <summary>
        /// Marks a connection opened from this side; it changes login rules for sms and email
        /// transports and makes login refresh only the local timestamp.
        /// </summary>
        private bool _bOutgoing = false;
        private User _userSender = null;
        /// <summary>
        /// Set true at the end of a successful login; RouteGateMessage, UpdateGateMessage and
        /// DispatchMessageToApplications throw AuthorizationException while it is false.
        /// </summary>
        private bool _bDeviceLogin = false;
        /// <summary>
        /// Per-connection lock used with a 5 second wait by DeviceToProtocol, 30 seconds by
        /// LockForWriting and by RouteSentence, so these paths never run at the same time on one
        /// connection.
        /// </summary>
        private object _oLockConn = new object();
        /// <summary>
        /// Private object whose hash code ShardKey returns, giving each connection a value that
        /// stays fixed for its lifetime.
        /// </summary>
        private readonly object _shardKey = new object();

        /// <summary>
        /// The event for successfull device login
        /// </summary>
        public event AuthenticatedHandler Authenticated;
        
        /// <summary>
        /// Each event raiser follows this shape: it takes the invocation list and calls every
        /// subscriber in turn, so a throwing subscriber can be named in the log before the
        /// exception propagates.
        /// </summary>
        private void _TriggerLoginFailed(string strDomain, string strUsername, string strPassword)
        {
            if (LoginFailed != null)
            {
                // The list is copied into an array, so subscribers that add or remove handlers
                // during the call do not change who is called in this pass.
                Delegate[] lInvks = LoginFailed.GetInvocationList();
                foreach (LoginFailedHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this, strDomain, strUsername, strPassword);
                    }
                    catch (Exception)
                    {
                        // GateUser is null before login, so failures during login are logged with
                        // an empty user.
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        // The rethrow stops the loop: subscribers after the failing one are not
                        // called, and the exception reaches the caller of the raiser.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The event when an unauthenticated connection fails to login
        /// </summary>
        public event LoginFailedHandler LoginFailed;

        /// <summary>
        /// Raised by Login(Device) and by DoLogin once the session exists; in DoLogin this happens
        /// before the _DeviceLogin check, so a subscriber can see a connection that is then
        /// rejected.
        /// </summary>
        private void _TriggerAuthenticated()
        {
            if (Authenticated != null)
            {
                Delegate[] lInvks = Authenticated.GetInvocationList();
                foreach (AuthenticatedHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this);
                    }
                    catch (Exception)
                    {
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs on disconnect
        /// </summary>
        public event DisconnectedHandler Disconnected;

        /// <summary>
        /// Called from Dispose after DoDispose and before the event fields are set to null, so
        /// subscribers are notified once and then released.
        /// </summary>
        private void _TriggerDisconnected()
        {
            if (Disconnected != null)
            {
                Delegate[] lInvks = Disconnected.GetInvocationList();
                foreach (DisconnectedHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this);
                    }
                    catch (Exception)
                    {
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs on disconnect. Used by object pools.
        /// </summary>
        public event PooledDisconnectHandler PooledDisconnect;

        /// <summary>
        /// Protected so subclasses decide when pools are told; PooledDisconnect is not among the
        /// events Dispose sets to null.
        /// </summary>
        protected void TriggerPooledDisconnect()
        {
            if (PooledDisconnect != null)
            {
                Delegate[] lInvks = PooledDisconnect.GetInvocationList();
                foreach (PooledDisconnectHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this);
                    }
                    catch (Exception)
                    {
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when WelmeRel receives a protocol specific message
        /// </summary>
        public event RawDataToWelmeRelHandler RawDataToWelmeRelEvent;

        /// <summary>
        /// Handle RawDataToWelmeRel events
        /// </summary>
        /// <param name="arrData"></param>
        protected virtual void TriggerRawDataToWelmeRelEvent(byte[] arrData)
        {
            // Raised by both DeviceToProtocol overloads with the raw bytes before any protocol
            // filter or translation runs; virtual so subclasses can change that notification.
            if (RawDataToWelmeRelEvent != null)
            {
                Delegate[] lInvks = RawDataToWelmeRelEvent.GetInvocationList();
                foreach (RawDataToWelmeRelHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this, arrData);
                    }
                    catch (Exception)
                    {
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when an Nmea sentence is routed to the target user
        /// </summary>
        public event NmeaDataToWelmeRelHandler NmeaDataToWelmeRelEvent;

        /// <param name="nmeaSentence"></param>
        private void _TriggerNmeaDataToWelmeRelEvent(Sentence nmeaSentence)
        {
            // The sentence is passed unchanged; the caller holds _oLockConn while this runs.
            if (NmeaDataToWelmeRelEvent != null)
            {
                Delegate[] lInvks = NmeaDataToWelmeRelEvent.GetInvocationList();
                foreach (NmeaDataToWelmeRelHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this, nmeaSentence);
                    }
                    catch (Exception)
                    {
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when data s to be sent to the device
        /// </summary>
        public event RawDataToDeviceHandler RawDataToDevice;

        /// <param name="arrData"></param>
        protected virtual void TriggerRawDataToDevice(byte[] arrData)
        {
            // ProtocolToDevice raises this only after DoProtocolToDevice returned normally, so
            // subscribers see only data that was handed to the transport.
            if (RawDataToDevice != null)
            {
                Delegate[] lInvks = RawDataToDevice.GetInvocationList();
                foreach (RawDataToDeviceHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this, arrData);
                    }
                    catch (Exception)
                    {
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs on error on the connection
        /// </summary>
        public event ConnectionErrorHandler ConnectionError;

        /// <param name="ex"></param>
        public virtual void TriggerConnectionError(Exception ex)
        {
            // Public virtual entry point; the private method holds the logic, so internal error
            // paths keep their behaviour when a subclass overrides this one.
            this._TriggerConnectionError(ex);
        }

        /// <summary>
        /// A null exception is ignored, and with no subscriber nothing happens at all, not even
        /// profiling.
        /// </summary>
        private void _TriggerConnectionError(Exception ex)
        {
            if (ex != null)
            {
                if (ConnectionError != null)
                {
                    // Profile followed at once by EndProfile records one zero-length "Error" entry
                    // labelled with the exception message.
                    ProfilerManager.Profile("Error", ex.Message);
                    ProfilerManager.EndProfile("Error");

                    Delegate[] lInvks = ConnectionError.GetInvocationList();
                    foreach (ConnectionErrorHandler d in lInvks)
                    {
                        try
                        {
                            d.Invoke(this, ex);
                        }
                        catch (Exception)
                        {
                            _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Occurs after a GateMessage is processed
        /// </summary>
        public event GateMessageProcessedHandler GateMessageProcessed;

        /// <summary>
        /// Handlers receive a GateMessage converted from the writer, not the writer itself;
        /// RouteGateMessage raises this after UpdateGateMessage has run.
        /// </summary>
        private void _TriggerGateMessageProcessed(GateMessageWriter gMsgWriter)
        {
            GateMessage gMsg = gMsgWriter.ToGateMessage();
            if (gMsgWriter != null && GateMessageProcessed != null)
            {
                GateMessage gMsgProcessed = gMsgWriter.ToGateMessage();

                Delegate[] lInvks = GateMessageProcessed.GetInvocationList();
                foreach (GateMessageProcessedHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this, gMsgProcessed);
                    }
                    catch (Exception)
                    {
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs after messages are sent to all Applications
        /// </summary>
        public event GateMessageDispatchedHandler GateMessageDispatched;

        /// <summary>
        /// Raised by DispatchMessageToApplications once for each application that passes the
        /// _DeviceLogin check, before that application's rules run.
        /// </summary>
        private void _TriggerGateMessageDispatched(GateMessageWriter gMsgWriter)
        {
            GateMessage gMsg = gMsgWriter.ToGateMessage();
            if (gMsgWriter != null && GateMessageDispatched != null)
            {
                GateMessage gMsgDispatched = gMsgWriter.ToGateMessage();

                Delegate[] lInvks = GateMessageDispatched.GetInvocationList();
                foreach (GateMessageDispatchedHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this, gMsgDispatched);
                    }
                    catch (Exception)
                    {
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs after a GateMessage has be filtered
        /// </summary>
        public event GateMessageFilterHandler GateMessageFiltered;

        /// <param name="gMsg"></param>
        private void _TriggerGateMessageFiltered(GateMessageWriter gMsg)
        {
            // Receives the writer after the recorder rules and OnAfterFilterMessage have run, and
            // before UpdateGateMessage.
            if (GateMessageFiltered != null)
            {
                Delegate[] lInvks = GateMessageFiltered.GetInvocationList();
                foreach (GateMessageFilterHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this, gMsg);
                    }
                    catch (Exception)
                    {
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Occurs before a GateMessage is filtered
        /// </summary>
        public event GateMessageFilterHandler GateMessageFilter;

        /// <param name="gMsg"></param>
        private void _TriggerGateMessageFilter(GateMessageWriter gMsg)
        {
            // Receives the writer before the recorder rules; RouteGateMessage checks
            // IgnoreGateMessage right after this, so handlers here can cancel the rest of the
            // routing for the message.
            if (GateMessageFilter != null)
            {
                Delegate[] lInvks = GateMessageFilter.GetInvocationList();
                foreach (GateMessageFilterHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this, gMsg);
                    }
                    catch (Exception)
                    {
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when connection want to report info
        /// </summary>
        public event ConnectionInfoHandler ConnectionInfo;

        /// <summary>
        /// Informational channel used across the class for plain-text diagnostics; the sender may
        /// be the connection or its ConnCore.
        /// </summary>
        public virtual void TriggerConnectionInfo(object oSender, object oArgument)
        {
            if (ConnectionInfo != null)
            {
                Delegate[] lInvks = ConnectionInfo.GetInvocationList();
                foreach (ConnectionInfoHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this, oSender, oArgument);
                    }
                    catch (Exception)
                    {
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the event handler has finished evaluating Event Rules
        /// </summary>
        public event EventsEvaluatedHandler EventsEvaluated;

        /// <param name="evaluatedEventsContext"></param>
        private void _TriggerEventsEvaluated(EvaluatedEventsContext evaluatedEventsContext)
        {
            // Raised for live messages that produced at least one event, and by RunRule whenever a
            // matching evaluator is found.
            if (EventsEvaluated != null)
            {
                Delegate[] lInvks = EventsEvaluated.GetInvocationList();
                foreach (EventsEvaluatedHandler d in lInvks)
                {
                    try
                    {
                        d.Invoke(this, evaluatedEventsContext);
                    }
                    catch (Exception)
                    {
                        _nlog.Error("Delegate: {0}, target {1}, user {2}", d, d.Target, GateUser);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Add a protocol filter
        /// </summary>
        /// <param name="pFilter"></param>
        public void AddProtocolFilter(IProtocolFilter pFilter)
        {
            // A null filter is ignored; the list is created on first use and keeps insertion
            // order, which is the order _ProcessProtocolFilters asks the filters.
            if (pFilter != null)
            {
                if (_lstProtocolFilter == null)
                {
                    _lstProtocolFilter = new List<IProtocolFilter>();
                }
                _lstProtocolFilter.Add(pFilter);
            }
        }

        /// <summary>
        /// Null until the first AddProtocolFilter; Dispose clears it but leaves the list object in
        /// place.
        /// </summary>
        private List<IProtocolFilter> _lstProtocolFilter = null;

        /// <summary>
        /// Each thread has its own slot, so RouteGateMessage calls running in parallel for
        /// different users fill separate push bags; it starts null on every thread.
        /// </summary>
        [ThreadStatic]
        static UserDynamicDataPushBag _UserDynamicData; // thread specific storage
        /// <summary>
        /// Struct-like class with stuff that multiple NmeaConnection instances can share
        /// </summary>
        class ConnCore
        {
            /// <summary>
            /// Registry of shared cores keyed by gate user ID; Get adds entries and Dispose removes
            /// one when its reference count drops to zero.
            /// </summary>
            private static Hashtable _htConnCore = new Hashtable();
            /// <summary>
            /// Created on first access of CurrentRecords for the core's GateUser and disposed with
            /// the core.
            /// </summary>
            private CurrentMessageRecords _currentRecords;
            /// <summary>
            /// Registry key of this core, used by Dispose to remove it from _htConnCore.
            /// </summary>
            private int _iUserID = 0;
            private GateUser _gUser = null;
            /// <summary>
            /// Number of connections holding this core; raised in Get and lowered in Dispose under
            /// _oLockCore.
            /// </summary>
            private int _iReferences = 0;
            /// <summary>
            /// Set when the last reference goes away; Get on a core found in that state throws, and
            /// Dispose returns at once.
            /// </summary>
            private bool _bDisposed = false;
            /// <summary>
            /// Serializes login, routing, RunRule and KeepAlive for every connection of the same
            /// gate user.
            /// </summary>
            private object _oLockCore = new object();
            private RecorderRuleChain _chainRecRules = null;
            /// <summary>
            /// Track point of the last message not flagged for saving, kept so it can be added to
            /// the life track when the next message is recorded for a direction change.
            /// </summary>
            private TrackPoint _prevTP = null;
            /// <summary>
            /// Cached value of the "AlwaysUpdateCurrentRecordsIfNewer" site setting, valid once
            /// _isAlwaysUpdateCurrentRecordsChecked is true.
            /// </summary>
            private bool _alwaysUpdateCurrentRecordsWhenNewer = false;
            private bool _isAlwaysUpdateCurrentRecordsChecked = false;
            private ApplicationRuleChain _chainAppRules = null;
            private IList<MessageFieldDictionaryScript> _fieldScriptsForRouteMessageChild = null;

            /// <summary>
            /// Private so cores are only made by Get, which registers them.
            /// </summary>
            private ConnCore(int iUserID)
            {
                this._iUserID = iUserID;
            }

            /// <summary>
            /// Looks up without a lock first and, on a miss, takes the registry lock, looks again
            /// and creates, so two connections of one user never create two cores; the reference
            /// count is then raised under the core's own lock.
            /// </summary>
            public static NmeaConnection.ConnCore Get(int iGateUserID, NmeaConnection conn)
            {
                NmeaConnection.ConnCore tc = (NmeaConnection.ConnCore)_htConnCore[iGateUserID];

                if (tc == null)
                {
                    using (TimedLock lck = TimedLock.Lock(_htConnCore, "ConnCore.Get()"))
                    {
                        tc = (NmeaConnection.ConnCore)_htConnCore[iGateUserID];
                        if (tc == null)
                        {
                            tc = new NmeaConnection.ConnCore(iGateUserID);
                            _htConnCore[iGateUserID] = tc;
                        }
                    }
                }

                int iKeepShared = 0;
                using (TimedLock lck = TimedLock.Lock(tc._oLockCore, "ConnCore.Get()"))
                {
                    // A core removed by another connection's Dispose between lookup and lock ends
                    // up here; the caller's login fails and the next attempt creates a fresh core.
                    if (tc._bDisposed) throw new InvalidOperationException("ConnCore was Disposed by other connection. (Waiting for device re-connect)");
                    tc._iReferences++;
                    // Only a second or later user of the core is reported, e.g. the second
                    // connection of user 42 raises the count to 2 and reports "Reuses Shared
                    // Connection Core 2".
                    if (tc._iReferences > 1) iKeepShared = tc._iReferences;
                }
                if (iKeepShared != 0) conn.TriggerConnectionInfo(conn, String.Format("Reuses Shared Connection Core {0}", iKeepShared));

                return tc;
            }


            /// <summary>
            /// Reads without a lock and returns 0 when no core is registered for the user.
            /// </summary>
            public static int ReferenceCount(int iUserID)
            {
                NmeaConnection.ConnCore tc = (NmeaConnection.ConnCore)_htConnCore[iUserID];
                if (tc == null) return 0;
                return tc._iReferences;
            }

            /// <summary>
            /// The GateUser object shared by every connection of this user; login code replaces
            /// per-connection users with it when it is already set.
            /// </summary>
            public virtual GateUser GateUser
            {
                get
                {
                    return _gUser;
                }
                set
                {
                    _gUser = value;
                }
            }

            /// <summary>
            /// Writes device activity at most once per 10 seconds per user: with the last activity
            /// 8 seconds ago nothing changes, with 11 seconds the activity time and transport are
            /// set.
            /// </summary>
            internal void KeepAlive(bool bUpdateDB, string strTransport)
            {
                using (TimedLock lck = TimedLock.Lock(_oLockCore, "ConnCore.KeepAlive"))
                {
                    DateTime dtPrev = GateUser.DeviceActivity;
                    if ((DateTime.UtcNow - dtPrev).TotalSeconds > 10) // No updates necessary if not more than 10 seconds since last
                    {
                        GateUser.DeviceActivity = DateTime.UtcNow;
                        GateUser.LastTransport = strTransport;
                        // Only with bUpdateDB is the user saved and a push bag carrying the new
                        // activity time queued; otherwise the change stays in memory.
                        if (bUpdateDB)
                        {
                            GateUser.Update();

                            UserDynamicDataPushPublisher _PushPublisherUserDynamicData = WelmeRel.Online.Net.Http.Push.MessagePublisherRepository.GetPublisher<UserDynamicDataPushPublisher>();
                            if (_PushPublisherUserDynamicData != null)
                            {
                                UserDynamicDataPushBag push;
                                _PushPublisherUserDynamicData.EnqueueMessage(push = new UserDynamicDataPushBag(GateUser.ID) { DeviceActivity = GateUser.DeviceActivity });
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Shuts down the current records only; reference count and registry entry are left
            /// alone.
            /// </summary>
            public void ShutDown()
            {
                if (_currentRecords != null) _currentRecords.ShutDown();
            }

            /// <summary>
            /// Checks _bDisposed once without and once with the lock, lowering the count only when
            /// the core is still live; e.g. two references become one and "Keeps Shared Connection
            /// Core 1" is reported.
            /// </summary>
            public void Dispose(NmeaConnection conn)
            {
                if (_bDisposed) return;
                int iKeep = 0;
                using (TimedLock lckCore = TimedLock.Lock(_oLockCore, "ConnCore.Dispose()"))
                {
                    if (_bDisposed) return;
                    _iReferences--;
                    if (_iReferences == 0)
                    {
                        // The registry lock is taken inside the core lock here, while Get releases
                        // the registry lock before taking the core lock, so the two never wait on
                        // each other in opposite order.
                        using (TimedLock lck = TimedLock.Lock(_htConnCore, "ConnCore.Dispose()"))
                        {
                            _htConnCore.Remove(this._iUserID);
                        }
                        _bDisposed = true;
                    }
                    else
                    {
                        iKeep = _iReferences;
                    }
                }
                // Rule chain, records and user are disposed outside the core lock, once and only
                // by the call that dropped the count to zero.
                if (_bDisposed)
                {
                    if (_chainAppRules != null) _chainAppRules.Dispose();
                    if (_currentRecords != null) _currentRecords.Dispose();
                    if (_gUser != null) _gUser.Dispose();
                }
                if (iKeep != 0) conn.TriggerConnectionInfo(conn, String.Format("Keeps Shared Connection Core {0}", iKeep));
            }

            /// <summary>
            /// Created on first use with the current GateUser ID, so GateUser must be set before
            /// the first read.
            /// </summary>
            internal CurrentMessageRecords CurrentRecords
            {
                get
                {
                    if (_currentRecords == null)
                    {
                        _currentRecords = new CurrentMessageRecords(GateUser.ID);
                    }
                    return _currentRecords;
                }
            }

            /// <summary>
            /// Waits at most 5 seconds and throws LockTimeoutException on failure; every successful
            /// call must be paired with Unlock on the same thread.
            /// </summary>
            internal void Lock()
            {
                if (!Monitor.TryEnter(_oLockCore, TimeSpan.FromMilliseconds(5000)))
                {
                    throw new LockTimeoutException("ConnCore.Lock()");
                }
            }

            internal void Unlock()
            {
                Monitor.Exit(_oLockCore);
            }

            /// <summary>
            /// Main routing pipeline, run under the core lock and inside one transaction: mark
            /// history, hide, filter event, recorder rules, update, processed event, application
            /// dispatch and route scripts, then the push bag is published after commit.
            /// </summary>
            public void RouteGateMessage(NmeaConnection conn, GateMessageWriter gMsg)
            {
                ProfilerManager.Profile("Message", "RouteMessage " + conn.Protocol.StringID);

                // A message with a far-future or invalid timestamp skips the whole pipeline, but
                // the KeepAlive at the end still runs.
                if (conn._CanProcess(gMsg.TrackPoint))
                {
                    using (TimedLock lck = TimedLock.Lock(_oLockCore, "ConnCore.RouteGateMessage"))
                    {
                        // A new bag per message on this thread; recorder rules and scripts further
                        // down can reach it through NmeaConnection.UserDynamicData.
                        NmeaConnection.UserDynamicData = new UserDynamicDataPushBag(conn.GateUser.ID);
                        bool _bScriptConnection = (conn is ScriptDirectConnection);

                        UserDynamicDataPushPublisher _PushPublisherUserDynamicData;

                        using (AutoTransaction t = new AutoTransaction())
                        {
                            // A point older than the device's stored point is flagged historical
                            // before any filter or rule sees it.
                            if (conn._IsDeviceHistory(gMsg.TrackPoint)) gMsg.SetHistorical();
                            // With HidePosition the track point is marked invalid but the message
                            // still goes through the rest of the pipeline.
                            if (conn.Device.HidePosition)
                            {
                                conn.TriggerConnectionInfo(this, "Position Source is set to false, Device is hidden");
                                gMsg.SetTrackPointInvalid();
                            }
                            conn._TriggerGateMessageFilter(gMsg);

                            // Set even when a filter handler then asks to ignore the message, so
                            // the published bag still carries this point.
                            UserDynamicData.TrackPoint = gMsg.TrackPoint;
                            
                            if (!gMsg.IgnoreGateMessage) // If there was a filter rule with IgnoreGateMessage
                            {
                                try
                                {
                                    conn.OnBeforeFilterMessage(gMsg);
                                    // Rules are fetched by index from 0 until GetRule returns
                                    // null; RecorderChain builds the chain only once per core.
                                    int j = 0;
                                    RecorderRule rule = null;
                                    while ((rule = (RecorderRule)RecorderChain(conn).GetRule(j++)) != null)
                                    {
                                        // The chain belongs to the shared core, so each rule is
                                        // rebound to the connection that is routing this message
                                        // before it runs.
                                        rule.SetNmeaConnection(conn);
                                        rule.ProcessMessage(gMsg, conn.Device);
                                    }
                                    conn.OnAfterFilterMessage(gMsg);

                                    conn._TriggerGateMessageFiltered(gMsg);

                                    // Goes through the connection's public UpdateGateMessage,
                                    // which repeats the session and _DeviceLogin checks and then
                                    // calls back into this core.
                                    conn.UpdateGateMessage(gMsg);
                                }
                                catch (Exception exx)
                                {
                                    // These three types reach the caller unchanged; any other
                                    // failure is wrapped in CouldNotProcessGateMessage with the
                                    // original as inner exception.
                                    if (exx is ConnectionException || exx is BlockException || exx is ScriptingException) // Rethrow these as they are (serialization problems in DB connections, scripting errors)
                                        throw;

                                    throw new CouldNotProcessGateMessage(String.Format("Error processing GateMessage {0}", exx.Message), exx);
                                }

                                conn._TriggerGateMessageProcessed(gMsg);

                                // The bag collects the processed message together with the
                                // activity time, speed and transport that UpdateGateMessage just
                                // stored.
                                UserDynamicData.AddGateMessage(gMsg.ToGateMessage());
                                UserDynamicData.DeviceActivity = conn.GateUser.DeviceActivity;
                                UserDynamicData.CalculatedSpeed = conn.GateUser.CalculatedSpeed;
                                UserDynamicData.LastTransport = conn.Transport;

                                // Uses the connection's virtual method, so a subclass override
                                // takes part in core routing.
                                conn.DispatchMessageToApplications(gMsg);
                                if (!_bScriptConnection)
                                {
                                    // Only run [RouteMessageClickScript]s if the connection is not FROM a script by service run. Makes scripting WAY faster.
                                    UserDynamicDataPushBag userDynamicData = NmeaConnection.UserDynamicData;
                                    foreach (RouteMessageClickScript s in conn.RouteMessageScripts)
                                    {
                                        // Each script runs only if the session grants
                                        // "_UseClickScript" for that script's ID.
                                        if (Session.CurrentSession.CheckApplicationPrivilege("_UseClickScript", s.ID))
                                        {
                                            s.EvaluateScript(conn, null, gMsg);
                                        }
                                    }
                                    NmeaConnection.UserDynamicData = userDynamicData;
                                }
                            }
                            // Commit is reached only when no step above threw; in that case
                            // nothing below publishes the bag either.
                            t.Commit();
                        }

                        // The bag is published after the commit, so the push reflects data that
                        // was written.
                        _PushPublisherUserDynamicData = MessagePublisherRepository.GetPublisher<UserDynamicDataPushPublisher>();
                        if (_PushPublisherUserDynamicData != null)
                        {
                            _PushPublisherUserDynamicData.EnqueueMessage(UserDynamicData);
                        }
                        // Clears the thread slot so later work on the same pooled thread does not
                        // see this message's bag.
                        UserDynamicData = null;

                    }
                }
                // Runs with database update even for messages rejected by _CanProcess, so device
                // activity still advances.
                conn.KeepAlive();
                ProfilerManager.EndProfile("Message");
            }

            /// <summary>
            /// Built once per core; the rules are first bound to the connection that triggered
            /// creation and rebound per message in RouteGateMessage.
            /// </summary>
            protected virtual RecorderRuleChain RecorderChain(NmeaConnection conn)
            {
                if (_chainRecRules == null)
                {
                    _chainRecRules = new RecorderRuleChain();
                    for (int j = 0; j < _chainRecRules.RuleCount; j++)
                    {
                        ((RecorderRule)_chainRecRules.GetRule(j)).SetNmeaConnection(conn);
                    }
                }
                return _chainRecRules;
            }

            /// <summary>
            /// Stores one message: updates current records and track recorder, the user's position
            /// and speed, the device's track point, and saves the user, all in one transaction.
            /// </summary>
            public void UpdateGateMessage(NmeaConnection conn, GateMessageWriter gMsg)
            {
                // The point is non-null past _CanProcess, which throws on null, so the later
                // tp.UTC read is covered.
                TrackPoint tp = gMsg.TrackPoint;
                if (conn._CanProcess(tp))
                {
                    using (AutoTransaction t = new AutoTransaction())
                    {
                        gMsg.SetCurrentMessageRecords(CurrentRecords);
                        gMsg.Update();

                        // A held-back unsaved point is written to the life track when this message
                        // was recorded for a direction change; e.g. point A unsaved is kept, then
                        // point B recorded for Direction adds A as well.
                        if (_prevTP != null && gMsg.TrackRecorder.LastReason == TrackRecorder.AddReason.Direction)
                        {
                            conn.GateUser.LifeTrackRecorder.AddTrackPoint(_prevTP, true);
                            conn.GateUser.LifeTrackRecorder.Update();
                            _prevTP = null;
                        }
                        else
                        {
                            // Keeps this point only when the message is not flagged for saving; a
                            // saved message clears the held point.
                            _prevTP = gMsg.SaveFlag ? null : gMsg.TrackPoint;
                        }

                        // User position and speed change only when the point is not older than the
                        // user's current timestamp.
                        if (!conn._IsGateUserHistory(tp))
                        {
                            if (tp != null && tp.Valid)
                            {
                                _nlog.Info("New position {0} for {1},{2},{3},{4}", tp, conn.GateUser, conn.Device, conn.Device.ProtocolID, conn.Transport);
                                conn.GateUser.TrackPoint = tp;
                            }

                            // An explicit "Speed" record wins over the GPS ground speed; its data
                            // must be a boxed double or the cast throws.
                            GateMessageRecord speedRec = gMsg.GetRecord("Speed");
                            if (speedRec != null)
                            {
                                conn.GateUser.CalculatedSpeed = (double)speedRec.RecordData.Data;
                            }
                            else if (tp != null && tp.Valid && tp.Velocity != null)
                            {
                                conn.GateUser.CalculatedSpeed = tp.Velocity.GroundSpeed;
                            }
                        }
                        else
                        {
                            _nlog.Info("History position {0} for {1},{2},{3},{4}", tp, conn.GateUser, conn.Device, conn.Device.ProtocolID, conn.Transport);
                        }

                        // Records are merged into the current records when the message is saved
                        // and not older than the device point, or always when the site setting is
                        // on.
                        if ((gMsg.SaveFlag && !conn._IsDeviceHistory(tp)) || this.AlwaysUpdateCurrentRecordsWhenNewer)
                        {
                            foreach (GateMessageRecord rec in gMsg.Records) this.CurrentRecords.AddGateRecord(rec, tp.UTC);
                            CurrentRecords.Update();
                        }

                        // The device's stored point moves only forward in time, which is what
                        // _IsDeviceHistory compares against for the next message.
                        if (!conn._IsDeviceHistory(tp))
                        {
                            if (tp != null)
                            {
                                conn.Device.TrackPoint = tp;
                                conn.Device.Update();
                            }
                        }

                        // Refreshes activity in memory without the extra push; the user is then
                        // saved directly on the next line.
                        conn._KeepAlive(false);
                        conn.GateUser.Update();

                        t.Commit();
                    }
                }
                // Called outside the transaction and also when _CanProcess rejected the point.
                conn.KeepAlive();
            }

            /// <summary>
            /// Read from site settings once per core and then cached for the core's lifetime;
            /// defaults to false.
            /// </summary>
            public bool AlwaysUpdateCurrentRecordsWhenNewer
            {
                get
                {
                    if (!_isAlwaysUpdateCurrentRecordsChecked)
                    {
                        SiteSettings settings = SettingsManager.GetSiteSettings();
                        _alwaysUpdateCurrentRecordsWhenNewer = (bool)settings.GetValue("AlwaysUpdateCurrentRecordsIfNewer", null, typeof(bool), false);
                        _isAlwaysUpdateCurrentRecordsChecked = true;
                    }
                    return _alwaysUpdateCurrentRecordsWhenNewer;
                }
            }

            /// <summary>
            /// For each of the connection's applications the session's current application is
            /// switched, the _DeviceLogin privilege checked, and then every rule of the core's
            /// chain is run on the message.
            /// </summary>
            public void DispatchMessageToApplications(NmeaConnection conn, GateMessageWriter gateMessage)
            {
                TrackPoint tp = gateMessage.TrackPoint;
                // Rejected timestamps return here without touching any application.
                if (!conn._CanProcess(tp)) return;
                bool bHistory = conn._IsDeviceHistory(tp);
                // One handle wraps the writer for every application and rule in this dispatch and
                // is disposed when all are done.
                using (GateMessageHandle messageHandle = new GateMessageHandle(gateMessage, conn))
                {
                    foreach (Application a in conn._Applications)
                    {
                        // The session keeps the last application set here after the loop ends.
                        Session.CurrentSession.Application = a;
                        if (Session.CurrentSession.CheckApplicationPrivilege("_DeviceLogin"))
                        {
                            conn._TriggerGateMessageDispatched(gateMessage);

                            List<GateEventWriter> listEvents = new List<GateEventWriter>();

                            ApplicationRule rule = null;
                            int j = 0;

                            // A separate GateMessage is converted for each application, and all
                            // its rules see that same one.
                            GateMessage gMsg = gateMessage.ToGateMessage();
                            ApplicationRuleContext ruleContext = new ApplicationRuleContext(a, conn.GateUser, null, true, bHistory, null, conn.Device);
                            // Rules are fetched by index from 0 until GetRule returns null; j is
                            // advanced at the end of the body, not inside GetRule.
                            while ((rule = (ApplicationRule)this.ApplicationChain.GetRule(j)) != null)
                            {
                                if (!bHistory)
                                {
                                    rule.Process(ruleContext, gMsg, listEvents, messageHandle);
                                }
                                else
                                {
                                    // History points go to ProcessHistory, and this notice is
                                    // raised once per rule, not once per message.
                                    conn.TriggerConnectionInfo(this, "History position. Will not be processed by Live Event Rules.");
                                    rule.ProcessHistory(ruleContext, gMsg, listEvents, messageHandle);
                                }
                                j++;
                            }

                            if (!bHistory)
                            {
                                // Bags are taken before the writers' Update runs, so subscribers
                                // get the state as produced by the rules.
                                var evts = listEvents.Select(gateEvent => gateEvent.ToBag()).ToList();
                                listEvents.ForEach(gateEvent => gateEvent.Update());

                                // No event is raised when the rules produced nothing for this
                                // application.
                                if (evts.Count > 0)
                                {
                                    conn._TriggerEventsEvaluated(new EvaluatedEventsContext(evts, gMsg));
                                }
                            }
                        }
                        else
                        {
                            // Missing privilege is reported only for applications whose type name
                            // contains "VehicleTracker"; others are skipped without notice.
                            if (a.GetType().ToString().IndexOf("VehicleTracker") != -1)
                            {
                                conn.TriggerConnectionInfo(this, string.Format("No _DeviceLogin for {0} in {1}. Any Event Rules will be ignored.", conn.GateUser, a));
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Searches the chain for the first EventChannelMappingRule holding an evaluator with
            /// this ID for the context's application and the message's user, runs it, saves and
            /// reports the events, and returns true; false when none matches.
            /// </summary>
            public bool RunRule(NmeaConnection conn, int ruleID, ApplicationRuleContext ruleContext, GateMessage msg, List<GateEventWriter> listEvents, GateMessageHandle messageHandle)
            {
                using (TimedLock lck = TimedLock.Lock(_oLockCore, "ConnCore.RunRule"))
                {
                    ApplicationRule rule;
                    int j = 0;
                    while ((rule = (ApplicationRule)this.ApplicationChain.GetRule(j)) != null)
                    {
                        EventChannelMappingRule eventRule = rule as EventChannelMappingRule;
                        if (eventRule != null)
                        {
                            // Find returns null when the rule has no evaluator with this ID, and
                            // the search moves on to the next rule.
                            EventExpressionEvaluator expEval = eventRule.GetEventExpressionEvaluators(ruleContext.Application.ID, msg.UserID).Find(p => p.ID == ruleID);
                            if (expEval != null)
                            {
                                listEvents.AddRange(expEval.Evaluate(ruleContext, msg, messageHandle));
                                // Update is called on every writer in the list, including any the
                                // caller put there before.
                                listEvents.ForEach(gateEvent => gateEvent.Update());
                                GateEventBag[] arrBag = listEvents.Select<GateEventWriter, GateEventBag>(geWriter => geWriter.ToBag()).ToArray();
                                // Raised even when the evaluator returned no events.
                                conn._TriggerEventsEvaluated(new EvaluatedEventsContext(arrBag, msg));
                                return true;
                            }
                        }
                        j++;
                    }
                }
                return false;
            }

            /// <summary>
            /// Runs under the core lock so clearing cannot overlap RouteGateMessage or RunRule for
            /// the same user.
            /// </summary>
            public void ClearEventExpressionEvaluators()
            {
                using (TimedLock lck = TimedLock.Lock(_oLockCore, "ConnCore.ClearEventExpressionEvaluators"))
                {
                    ApplicationRule rule;
                    int j = 0;
                    while ((rule = (ApplicationRule)this.ApplicationChain.GetRule(j)) != null)
                    {
                        EventChannelMappingRule eventRule = rule as EventChannelMappingRule;
                        if (eventRule != null)
                        {
                            eventRule.ClearEventExpressionEvaluators();
                        }
                        j++;
                    }
                }
            }

            /// <summary>
            /// Created once per core and disposed when the last connection releases the core.
            /// </summary>
            protected virtual ApplicationRuleChain ApplicationChain
            {
                get
                {
                    if (_chainAppRules == null) _chainAppRules = new ApplicationRuleChain();
                    return _chainAppRules;
                }
            }

            /// <summary>
            /// Loaded once per core for its GateUser ID and kept for the core's lifetime.
            /// </summary>
            private IList<MessageFieldDictionaryScript> FieldScriptsForRouteMessageChild
            {
                get
                {
                    if (_fieldScriptsForRouteMessageChild == null)
                    {
                        _fieldScriptsForRouteMessageChild = Message.FieldScriptEvaluator.GetFieldScriptsByUser(GateUser.ID);
                    }
                    return _fieldScriptsForRouteMessageChild;
                }
            }
        }

        /// <summary>
        /// Start the connection
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Called at most once per lifetime of _protocol, from the Protocol getter on first use.
        /// </summary>
        protected abstract Protocol CreateProtocol();

        /// <summary>
        /// The Transport Protocol used, tcp/udp/sms/xml-rpc
        /// </summary>
        public abstract string Transport { get; }


        /// <summary>
        /// Assigning TimeoutBeforeKill starts the kill timer, so the countdown to disposal begins
        /// as soon as the object is constructed.
        /// </summary>
        protected NmeaConnection()
        {
            this.TimeoutBeforeKill = GateConfig.AuthenticationTimeout;
        }

        /// <summary>
        /// Outgoing connection toward a known device; the sender is exposed through Sender and the
        /// device is already set when login runs.
        /// </summary>
        protected NmeaConnection(Device devTarget, User userSender): this()
        {
            _device = devTarget;
            _bOutgoing = true;
            _userSender = userSender;
        }

        /// <summary>
        /// Base implementation returns false; subclasses may override it.
        /// </summary>
        protected virtual bool UpdateGateUserWithOlderPosition
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Used by modules that have their own decoupling of Nmea and Protocol, but want to RoundTrip the complete device > gateway > application chain 
        /// </summary>
        public virtual void StartConnectionRoundTrip()
        {
            // Before login there is no session, so no round trip is started.
            if (_session != null)
            {
                Session.StartSessionRoundTrip(this.Session);
            }
        }

        /// <summary>
        /// Used by modules that have their own decoupling of Nmea and Protocol, but want to RoundTrip the complete device > gateway > application chain 
        /// </summary>
        public virtual void EndConnectionRoundTrip()
        {
            // Always calls EndSessionRoundTrip, even when StartConnectionRoundTrip started
            // nothing.
            Session.EndSessionRoundTrip();
        }

        /// <summary>
        /// The current session
        /// </summary>
        public virtual Session Session
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _session;
            }
        }

        /// <summary>
        /// Checks if the connection has the application in its list of member of applications
        /// </summary>
        public int[] AppIDs
        {
            // Throws before login; the ID list is built once from _Applications and a new array
            // copy is returned each call.
            get
            {
                if (Session == null)
                {
                    throw new InvalidOperationException("MemberOfApplications cannot be called when connection is not authenticated");
                }

                if (_listAppIDs == null)
                {
                    _listAppIDs = new List<int>();
                    foreach (Application app in _Applications)
                    {
                        _listAppIDs.Add(app.ID);
                    }
                }

                return _listAppIDs.ToArray();
            }
        }


        /// <summary>
        /// The user doing an outgoing connections. Always null for incoming connections.
        /// </summary>
        public User Sender
        {
            get
            {
                return _userSender;
            }
        }
        /// <summary>
        /// True if this is an outgoing connection, otherwise false
        /// </summary>
        public bool Outgoing
        {
            get
            {
                return _bOutgoing;
            }
            set
            {
                _bOutgoing = value;
            }
        }

        /// <summary>
        /// True only when the physical connection has been disposed.
        /// Not only application thinking the connection is disposed (That's IsDisposing())
        /// </summary>
        bool _bDisposed = false;

        /// <summary>
        /// True as soon as .Dispose() is called on the connection. 
        /// The connection is disposed after this is true. So distinguish between "almost" and "done"
        /// Used to prevent dual disposes
        /// </summary>
        bool _bIsDisposing = false;

        /// <summary>
        /// Locks to prevent dual disposes
        /// </summary>
        object _oDisposeLock = new object();

        /// <summary>
        /// Number of DeviceToProtocol passes in progress; while it is not zero, Dispose only sets
        /// _bDelayedDispose.
        /// </summary>
        int _iRoundTripBusy = 0;
        /// <summary>
        /// Set when Dispose arrives during a pass; the finally block of DeviceToProtocol calls
        /// Dispose again, and IsDisposed and IsDisposing already report true.
        /// </summary>
        bool _bDelayedDispose = false;

        /// <summary>
        /// The protocol engine for the connection
        /// </summary>
        public Protocol Protocol
        {
            // Created lazily by CreateProtocol; Dispose sets the field to null, so a later read
            // creates a new protocol.
            get
            {
                if (_protocol == null)
                    _protocol = CreateProtocol();
                return _protocol;
            }
        }

        /// <summary>
        /// Lazily filled list of route-message click scripts for this connection's applications.
        /// </summary>
        List<RouteMessageClickScript> _listRouteMessageScripts = null;
        private List<RouteMessageClickScript> RouteMessageScripts
        {
            // Reading AppIDs throws before login, so this property can only be used on an
            // authenticated connection.
            get
            {
                if (_listRouteMessageScripts == null)
                {
                    IEnumerable<ClickScriptBag> colBags = new AppScriptReader().GetClickScriptsByType(typeof(RouteMessageClickScript).FullName, this.AppIDs, true);
                    _listRouteMessageScripts = new List<RouteMessageClickScript>();
                    foreach (ClickScriptBag bag in colBags)
                    {
                        _listRouteMessageScripts.Add((RouteMessageClickScript)ClickScript.Create(bag.ID, bag.ApplicationID));
                    }
                }
                return _listRouteMessageScripts;
            }
        }

        /// <summary>
        /// The user object for the connection
        /// </summary>
        public virtual GateUser GateUser
        {
            // Returns null without a session or core; otherwise fills the core's user from the
            // device owner when the core has none yet.
            get
            {
                if (Session == null)
                    return null;

                if (_connCore == null) return null;

                // Only given when we have a successful session
                if (_device != null && _connCore.GateUser == null)
                {
                    _connCore.GateUser = _device.DeviceOwner;
                }

                return _connCore.GateUser;
            }
        }

        /// <summary>
        /// The device of the connection. Looked up by the client application name, and created if it does not exist
        /// </summary>
        public virtual Device Device
        {
            // With a session and no device, loads the device by the protocol's client application
            // name and the user, creating and saving a new one when none is found.
            get
            {
                if (Session != null && _device == null)
                {
                    _device = new Device(this.Protocol);
                    // Trusted connections mark the device so it does not update the database.
                    _device.DoNotUpdateDatabase = TrustedConnection;
                    try
                    {
                        _device.LoadByNameAndOwner(this.Protocol.ClientApplicationName, this.GateUser);
                        _nlog.Info("Found {0}", this.Protocol.ClientApplicationName);
                    }
                    catch (DeviceNotFoundException)
                    {
                        _device.DeviceOwner = this.GateUser;
                        _device.DeviceName = this.Protocol.ClientApplicationName;
                        // Only for untrusted connections using the "WelmeRel" protocol: the new
                        // device gets a fixed device definition and, if one is mapped for the
                        // user's original application, the last mapper id found. A failure here is
                        // logged and the device is still created.
                        if (!TrustedConnection && this.Protocol.StringID == "WelmeRel")
                        {
                            try
                            {
                                DeviceDefinitionReader defReader = new DeviceDefinitionReader();
                                DeviceDefinition devDef = defReader.GetByGuid(new Guid("{E372DF53-C9D2-4123-AB38-BBB872653699}"));
                                if (devDef != null)
                                {
                                    _device.DeviceDefinition = devDef;
                                    DeviceDefinitionMapperReader mapperReader = new DeviceDefinitionMapperReader();
                                    int iMapperID = 0;
                                    foreach (DeviceDefinitionMapperBag mapperBag in mapperReader.GetByDeviceDefinitionAndApplication(devDef.ID, this.GateUser.OriginalApplicationID))
                                    {
                                        iMapperID = mapperBag.MessageFieldDictID;
                                    }
                                    if (iMapperID != 0)
                                    {
                                        _device.DeviceMessageMapperID = iMapperID;
                                    }
                                }
                            }
                            catch (Exception exDef)
                            {
                                _nlog.ErrorException(string.Format("Failed to set default Device Type and Device Mapper for auto generated WelmeRel Protocol device. User {0}", this.GateUser), exDef);
                            }
                        }
                        // The new device is saved even when setting its definition or mapper
                        // failed above.
                        _device.Update();
                        _nlog.Info("Update {0}", this.Protocol.ClientApplicationName);
                    }
                }
                return _device;
            }
        }

        /// <summary>
        /// Static view of the thread-static bag; only RouteGateMessage and code it calls on the
        /// same thread see a non-null value.
        /// </summary>
        public static UserDynamicDataPushBag UserDynamicData
        {
            get
            {
                return _UserDynamicData;
            }
            internal set
            {
                _UserDynamicData = value;
            }
        }

        /// <summary>
        /// Used by NmeaWelmeRelConnectionDeviceReader to intervene before any processing
        /// </summary>
        /// <param name="message"></param>
        protected virtual void OnBeforeFilterMessage(GateMessageWriter message)
        {
        }
        /// <summary>
        /// Hook that runs after the recorder rules and before GateMessageFiltered is raised.
        /// </summary>
        protected virtual void OnAfterFilterMessage(GateMessageWriter message)
        {
        }

        /// <summary>
        /// A point is history when it is older than the device's stored point, e.g. 10 minutes
        /// older; a null point is never history, and the device must already have a track point.
        /// </summary>
        bool _IsDeviceHistory(TrackPoint tp)
        {
            bool isHistory = false;
            if (tp != null)
            {
                if (tp.UTC < Device.TrackPoint.UTC)
                {
                    isHistory = true;
                }
            }
            return isHistory;
        }

        /// <summary>
        /// Same test against the user's timestamp; it decides whether the user's position and speed
        /// are updated.
        /// </summary>
        bool _IsGateUserHistory(TrackPoint tp)
        {
            bool isHistory = false;
            if (tp != null)
            {
                if (tp.UTC < GateUser.UtcTimeStamp)
                {
                    isHistory = true;
                }
            }
            return isHistory;
        }

        /// <summary>
        /// Null throws; a far-future or invalid timestamp is logged, reported through
        /// ConnectionInfo and makes every caller skip the message.
        /// </summary>
        bool _CanProcess(TrackPoint tp)
        {
            if (tp == null)
            {
                throw new InvalidOperationException("Null trackpoint");
            }
            if (TrackRecorder.IsFarFuture(tp.UTC))
            {
                _nlog.Info("Future position. Server time is wrong, or tracker time is wrong. {0} for {1},{2},{3},{4}", tp, GateUser, Device, Device.ProtocolID, Transport);
                TriggerConnectionInfo(this, "Future position. Most likely you have set the Windows Server date, time or time zone wrong.");
                return false;
            }
            else if (!TrackRecorder.IsValidDate(tp.UTC))
            {
                _nlog.Info("Tracker time is wrong. {0} for {1},{2},{3},{4}", tp, GateUser, Device, Device.ProtocolID, Transport);
                TriggerConnectionInfo(this, "Date is invalid. Message is ignored.");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Used by ConnectionLogEventHandler to update connection log
        /// </summary>
        /// <param name="gMsg"></param>
        public void UpdateGateMessage(GateMessageWriter gMsg)
        {
            // Checked in this order: null message, missing session, then missing _DeviceLogin;
            // only then does the shared core do the work.
            if (gMsg == null)
                throw new ArgumentNullException("UpdateGateMessage() GateMessage may not be null");

            if (Session == null)
                throw new AuthenticationException("Connection must be Authenticated");

            if (!_bDeviceLogin)
                throw new AuthorizationException(String.Format("{0} has no _DeviceLogin", GateUser));

            _connCore.UpdateGateMessage(this, gMsg);
        }

        /// <summary>
        /// Virtual so subclasses can intercept dispatch; the checks match UpdateGateMessage.
        /// </summary>
        public virtual void DispatchMessageToApplications(GateMessageWriter gateMessage)
        {
            if (gateMessage == null)
                throw new ArgumentNullException("DispatchMessageToApplications() gateMessage may not be null");

            if (Session == null)
                throw new AuthenticationException("Connection must be Authenticated");

            if (!_bDeviceLogin)
                throw new AuthorizationException(String.Format("{0} has no _DeviceLogin", GateUser));

            _connCore.DispatchMessageToApplications(this, gateMessage);
        }

        /// <summary>
        /// Used by [EventChannelMappingRule]s to evaluate themselves ASAP, not waiting for the next gateway message
        /// </summary>
        /// <param name="ruleID"></param>
        /// <param name="ruleContext"></param>
        /// <returns></returns>
        internal bool RunRule(int ruleID, ApplicationRuleContext ruleContext, GateMessage msg, GateMessageHandle messageHandle)
        {
            // A new list per call, so RunRule reports only the events of this evaluation.
            List<GateEventWriter> listEvents = new List<GateEventWriter>();
            // _Core throws AuthenticationException when the connection is not logged in.
            return _Core.RunRule(this, ruleID, ruleContext, msg, listEvents, messageHandle);
        }

        internal void ClearEventExpressionEvaluators()
        {
            // Goes through _Core, so calling this before login throws AuthenticationException.
            _Core.ClearEventExpressionEvaluators();
        }

        /// <summary>
        /// The connection level cached applications (cached for performance enhancement) 
        /// </summary>
        private List<Application> _Applications
        {
            // Loaded once per connection for the current GateUser and then cached; throws before
            // login.
            get
            {
                if (Session == null)
                {
                    throw new InvalidOperationException("m_Applications cannot be called when connection is not authenticated");
                }

                if (_lstApplications == null)
                {
                    ApplicationSearch appSearch = new ApplicationSearch();
                    appSearch.LoadApplicationsByUser(GateUser);
                    _lstApplications = new List<Application>(appSearch.Applications);
                }

                return _lstApplications;
            }
        }
        List<Application> _lstApplications = null;

        /// <summary>
        /// The last time any data has arrived from this connection on UTC time
        /// </summary>
        public DateTime LastDataUTC
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Updated on login and on every _KeepAlive call, including the in-memory refresh
                // from UpdateGateMessage.
                return _dtLastDataUtc;
            }
        }

        /// <summary>
        /// Used to prevent features meant for really connected devices. (And prevent database flooding)
        /// </summary>
        public void KeepAlive()
        {
            // Full keep-alive with database update and push, subject to the core's 10 second
            // throttle.
            _KeepAlive(true);
        }

        /// <summary>
        /// Manipulate db-update policy
        /// </summary>
        public void KeepAlive(bool bUpdateDB)
        {
            _KeepAlive(bUpdateDB);
        }

        /// <summary>
        /// The local timestamp always moves; the shared activity is touched only for an untrusted
        /// connection with a user, and GateUser is null before login.
        /// </summary>
        private void _KeepAlive(bool bUpdateDB)
        {
            _dtLastDataUtc = DateTime.UtcNow;
            if ((this.GateUser != null) && (!TrustedConnection))
                _connCore.KeepAlive(bUpdateDB, Transport);
        }

        /// <summary>
        /// If the connection is not authenticated before the specified timeout, the connection is disposed
        /// </summary>
        public virtual int TimeoutBeforeKill
        {
            // Write-only: any earlier timer is disposed; -1 leaves no timer, any other value is
            // the delay in milliseconds before a single call of _timerKillCallback.
            set
            {
                // Locks on the instance, the same lock Dispose uses when it stops the timer, so
                // the two do not race on _timerKill.
                using (TimedLock lck = TimedLock.Lock(this, "NmeaConnection.TimeoutBeforeKill"))
                {
                    if (_timerKill != null)
                    {
                        _timerKill.Dispose();
                        _timerKill = null;
                    }

                    if (value != -1)
                    {
                        // A period of -1 makes the timer fire once; login assigns -1 so an
                        // authenticated connection is not killed.
                        _timerKill = new Timer(new TimerCallback(_timerKillCallback), null, value, -1);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread; if a DeviceToProtocol pass is busy the Dispose it calls is
        /// deferred to the end of that pass.
        /// </summary>
        private void _timerKillCallback(Object state)
        {
            _nlog.Info("Stream timed out for {0}", this.ClientAddress);
            this.Dispose();
        }

        /// <summary>
        /// Address of the client
        /// </summary>
        public abstract string ClientAddress { get; }

        /// <summary>
        /// Connection Interval for the specified user
        /// </summary>
        /// <param name="strSourceUsername"></param>
        /// <param name="connInterval"></param>
        public virtual void SetConnIntervalForSource(string strSourceUsername, NmeaConnInterval connInterval)
        {
            // Replaces any earlier interval stored for the same source name; Dispose later
            // disposes every stored interval.
            if (_lstConnInterval.Contains(strSourceUsername))
            {
                _lstConnInterval.Remove(strSourceUsername);
            }
            _lstConnInterval.Add(strSourceUsername, connInterval);
        }

        /// <summary>
        /// Gets the Connection Interval for the specified user
        /// </summary>
        /// <param name="strSourceUsername"></param>
        /// <returns></returns>
        public virtual NmeaConnInterval GetConnIntervalForSource(string strSourceUsername)
        {
            // Returns null when no interval is stored for the name.
            return _lstConnInterval.Contains(strSourceUsername) ? (NmeaConnInterval)_lstConnInterval[strSourceUsername] : null;
        }

        /// <summary>
        /// Lock the connection for thread safe data writing
        /// </summary>
        public virtual void LockForWriting()
        {
            // Waits up to 30 seconds for the lock DeviceToProtocol and RouteSentence also use;
            // each successful call must be paired with UnlockForWriting on the same thread.
            if (!Monitor.TryEnter(_oLockConn, 30000))
            {
                throw new LockTimeoutException("Could not obtain a write lock on " + this);
            }
        }

        /// <summary>
        /// Unlock the connection after thread safe data writing
        /// </summary>
        public virtual void UnlockForWriting()
        {
            Monitor.Exit(_oLockConn);
        }

        #region Send and receive from/to WelmeRel and Protocol

        /// <summary>
        /// Used by backend connections to welmerel that wants to send the protocols to a device rel. WelmeRelToNmeaFeed needs
        /// </summary>
        /// <param name="arrData"></param>
        public virtual void WelmeRelToDevice(byte[] arrData)
        {
        }

        /// <summary>
        /// Sends a nmea sentence to the protocol. It should be encapsulated to a protocol sentence and be routed to the device
        /// </summary>
        /// <param name="nmeaSentence"></param>
        public void WelmeRelToProtocol(Sentence nmeaSentence)
        {
            // Takes no lock itself; the CmdBase overload wraps its calls in the write lock.
            Protocol.TranslateToDevice(nmeaSentence);
        }

        /// <summary>
        /// Sends a nmea cmd to the protocol. It should be encapsulated to protocol sentences and be routed to the device
        /// </summary>
        /// <param name="cmd"></param>
        public void WelmeRelToProtocol(CmdBase cmd)
        {
            // The write lock is held across all parts of the command, so its sentences are not
            // interleaved with other work on this connection's lock.
            LockForWriting();
            try
            {
                if (cmd != null)
                {
                    int iPart = 0;
                    Sentence nmeaSentence;
                    // Parts are requested from 0 upward until ToSentence returns null; a null
                    // command sends nothing.
                    while ((nmeaSentence = cmd.ToSentence(iPart++)) != null)
                    {
                        WelmeRelToProtocol(nmeaSentence);
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged; the finally block still releases the write lock.
                throw;
            }
            finally
            {
                UnlockForWriting();
            }
        }

        /// <summary>
        /// Sends a protocol sentence to the device
        /// </summary>
        /// <param name="msg"></param>
        public void ProtocolToDevice(ProviderMessage msg)
        {
            // A send failure is reported through ConnectionError and rethrown, and RawDataToDevice
            // is raised only when the send succeeded.
            if (msg == null)
            {
                throw new ArgumentNullException("NmeaConnection.ProtocolToDevice() msg may not be null");
            }

            try
            {
                DoProtocolToDevice(msg);
            }
            catch (Exception ex)
            {
                _TriggerConnectionError(ex);
                throw;
            }

            TriggerRawDataToDevice(msg.ToByteArray());
        }

        /// <summary>
        /// Sends a protocol sentence to the device
        /// </summary>
        /// <param name="arrData"></param>
        public void ProtocolToDevice(byte[] arrData)
        {
            // A null array is ignored without error; otherwise same behaviour as the message
            // overload.
            if (arrData != null)
            {
                try
                {
                    DoProtocolToDevice(arrData);
                }
                catch (Exception ex)
                {
                    _TriggerConnectionError(ex);
                    throw;
                }

                TriggerRawDataToDevice(arrData);
            }
        }

        public void ProtocolToDevice(string strData)
        {
            if (strData != null)
            {
                // The string is sent as UTF-8 bytes.
                byte[] arrData = UTF8Encoding.UTF8.GetBytes(strData);
                ProtocolToDevice(arrData);
            }
        }

        /// <summary>
        /// Implementation to send protocol sentences to the device
        /// </summary>
        /// <param name="msg"></param>
        protected virtual void DoProtocolToDevice(ProviderMessage msg)
        {
            // Default path sends the message's byte form; transports that handle messages directly
            // can override it.
            DoProtocolToDevice(msg.ToByteArray());
        }

        /// <summary>
        /// Implementation to send protocol sentences to the device
        /// </summary>
        /// <param name="arrData"></param>
        protected abstract void DoProtocolToDevice(byte[] arrData);

        /// <summary>
        /// Bytes of the pass in progress, exposed through ProcessedDeviceData; the byte overload
        /// clears it after a successful pass, the message overload leaves it set.
        /// </summary>
        byte[] _arrProcessedDeviceData = null;

        public byte[] ProcessedDeviceData
        {
            get
            {
                return _arrProcessedDeviceData;
            }
        }

        /// <summary>
        /// Parses data from the connection. Extracts protocol sentences and sends them to the translator
        /// </summary>
        /// <param name="arrData"></param>
        public void DeviceToProtocol(byte[] arrData)
        {
            // Runs even for null data, before the null check.
            if(!TrustedConnection) DAOFactory.SetSharedBatchEnabled(); //added to step down on servers "too many queries in transaction" warnings
            if (arrData == null) return;

            // The pass runs under the connection lock with a 5 second wait, so one connection
            // handles one packet at a time.
            using (TimedLock lck = TimedLock.Lock(_oLockConn, 5000, "Multiple threads sending data to same device connection"))
            {

                bool bParseCompleted;
                try
                {
                    // Raised inside the try so the finally block always lowers it again, even if
                    // the event below throws.
                    _iRoundTripBusy++;

                    _arrProcessedDeviceData = arrData;
                    TriggerRawDataToWelmeRelEvent(arrData);

                    // Protocol filters see the data first; when one ends parsing, protocol
                    // translation is skipped for this packet.
                    bParseCompleted = _ProcessProtocolFilters(arrData, null);

                    if (!bParseCompleted)
                    {
                        try
                        {
                            Protocol.TranslateFromDevice(arrData, 0, arrData.Length);
                        }
                        catch (Exception exc)
                        {
                            _TriggerConnectionError(exc);
                            // Expected failures such as authentication, blocking or lock timeouts,
                            // and every failure on a WelmeRelDirectConnection, are not dumped;
                            // others log the packet as ASCII and hex.
                            if (!(exc is AuthenticationException) && !(exc is AuthorizationException) && !(exc is ConnectionException) && !(exc is BlockException) && !(exc is LockTimeoutException) && !(this is WelmeRelDirectConnection)) // Recover thinks the device is OFFLINE so we do not log those exceptions
                            {
                                _nlog.Error("Ascii: {0}", Encoding.ASCII.GetString(arrData));
                                _LogBinary("Binary:", arrData);
                            }
                            throw;
                        }
                    }

                    // Hands the filter data collected in _ProcessProtocolFilters to the protocol
                    // once translation is done.
                    Protocol.FlushProtocolFilterData();

                    _arrProcessedDeviceData = null;
                }
                catch (Exception ex)
                {
                    // Unexpected exceptions mark the connection as unable to recover, which makes
                    // Dispose also dispose the other incoming connections for the device.
                    _CheckRecover(ex);
                    throw;
                }
                finally
                {
                    // A Dispose that arrived during the pass runs now; in a nested pass the
                    // counter is still above zero, so that Dispose just defers again until the
                    // outer pass ends.
                    _iRoundTripBusy--;
                    if (_bDelayedDispose) Dispose();
                }
            }
        }

        bool _bCannotRecover = false;

        /// <summary>
        /// Need to check so we can tell the other device connections that this connection cannot handle this exception itself
        /// </summary>
        /// <param name="ex"></param>
        private void _CheckRecover(Exception ex)
        {
            // Expected failure types leave the flag unchanged; any other exception sets it, and
            // nothing in this class resets it.
            if (!(ex is AuthenticationException) && !(ex is AuthorizationException) && !(ex is ConnectionException) && !(ex is BlockException))
            {
                _bCannotRecover = true;
            }
        }


        public void DeviceToProtocol(ProviderMessage msg)
        {
            if(!TrustedConnection) DAOFactory.SetSharedBatchEnabled(); //added to step down on servers "too many queries in transaction" warnings
            if (msg == null) return;
            
            using (TimedLock lck = TimedLock.Lock(_oLockConn, 5000, "Multiple threads sending data to same device connection"))
            {

                bool bParseCompleted;
                try
                {
                    _iRoundTripBusy++;
                    // The message's byte form is produced twice, once for the buffer and once for
                    // the event.
                    _arrProcessedDeviceData = msg.ToByteArray();
                    TriggerRawDataToWelmeRelEvent(msg.ToByteArray());

                    bParseCompleted = _ProcessProtocolFilters(null, msg);
                    if (!bParseCompleted)
                    {
                        try
                        {
                            Protocol.TranslateFromDevice(msg);
                        }
                        catch (Exception exc)
                        {
                            _TriggerConnectionError(exc);
                            throw;
                        }
                    }

                    Protocol.FlushProtocolFilterData();
                }
                catch (Exception ex)
                {
                    _CheckRecover(ex);
                    throw;
                }
                finally
                {
                    try
                    {
                        // After the pass the message is stamped with the device and user IDs when
                        // logged in; errors here are swallowed so they do not replace an exception
                        // already in flight.
                        if (Session != null) // Trap for AuthenticationException
                        {
                            msg.ClientDeviceID = Device.ID;
                            msg.ClientUserID = GateUser.ID;
                        }
                    }
                    catch (Exception) { }

                    _iRoundTripBusy--;
                    if (_bDelayedDispose) Dispose();
                }
            }
        }

        /// <summary>
        /// Filters are asked in insertion order; each result, even null, is added to the protocol,
        /// and the first with EndParsing stops the loop, e.g. filters A, B (EndParsing), C: C never
        /// sees the packet and true is returned.
        /// </summary>
        private bool _ProcessProtocolFilters(byte[] arrData, ProviderMessage msg)
        {
            bool bParseCompleted = false;
            if (_lstProtocolFilter != null)
            {
                foreach (IProtocolFilter pFilter in _lstProtocolFilter)
                {
                    try
                    {
                        ProtocolFilterData fData = null;
                        if (arrData != null)
                        {
                            fData = pFilter.DataFromDevice(this, arrData);
                        }
                        else if (msg != null)
                        {
                            fData = pFilter.DataFromDevice(this, msg);
                        }
                        // A null result counts as "continue parsing".
                        bParseCompleted = fData != null ? fData.EndParsing : false;
                        this.Protocol.AddProtocolFilterData(fData);
                        if (bParseCompleted)
                        {
                            break;
                        }
                    }
                    catch (Exception exP)
                    {
                        // A failing filter is reported and logged, and the loop goes on with the
                        // next filter.
                        _TriggerConnectionError(exP);
                        _nlog.ErrorException(String.Format("Protocol filter {0}", pFilter), exP);
                    }
                }
            }
            return bParseCompleted;
        }

        /// <summary>
        /// Writes each byte as two hex digits followed by a comma, e.g. bytes 10 and 255 give
        /// "Binary: 0x0A,0xFF,".
        /// </summary>
        private void _LogBinary(string strLabel, byte[] arrData)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(strLabel);
            sb.Append(" ");
            for (int i = 0; i < arrData.Length; i++)
            {
                sb.AppendFormat("0x{0:X2},", arrData[i]);
            }
            _nlog.Error(sb);
        }

        /// <summary>
        /// Sends nothing once an FRWDT has already passed through RouteSentence.
        /// </summary>
        public void SendFRWDT(string strData)
        {
            if (!_bFrwdtReceived)
                RouteSentence(new FRWDT(strData).ToSentence());
        }

        public void SendFRRDT(double dblInterval)
        {
            // Needs an authenticated connection, since it reads GateUser.Username.
            RouteSentence(new FRRDT(this.GateUser.Username, dblInterval).ToSentence());
        }

        /// <summary>
        /// someone a connection to send a nmea sentence to a user
        /// </summary>
        /// <param name="nmeaSentence"></param>
        public virtual void RouteSentence(Sentence nmeaSentence)
        {
            // Activity is refreshed before the lock is taken, so it is recorded even for a
            // suppressed sentence.
            KeepAlive();
            using (TimedLock lck = TimedLock.Lock(_oLockConn, 0))
            {
                bool bDispatchSentence = true;
                // The first FRWDT sentence is dispatched and sets the flag; every later FRWDT on
                // this connection is dropped.
                if (FRWDT.IsFRWDT(nmeaSentence))
                {
                    if (_bFrwdtReceived) bDispatchSentence = false;
                    _bFrwdtReceived = true;
                }

                if (bDispatchSentence) _TriggerNmeaDataToWelmeRelEvent(nmeaSentence);
            }
        }

        #endregion

        /// <summary>
        /// Base does nothing; transports with buffered output override it.
        /// </summary>
        public virtual void Flush()
        {
        }

        /// <summary>
        /// Hook for transport cleanup, called by the disposing thread before Disconnected is
        /// raised.
        /// </summary>
        protected virtual void DoDispose()
        {
        }

        /// <summary>
        /// Also true as soon as a deferred dispose is pending, before the physical shutdown has
        /// happened.
        /// </summary>
        public bool IsDisposed()
        {
            return _bDisposed || _bDelayedDispose;
        }

        public bool IsDisposing()
        {
            // Likewise true while a dispose is deferred.
            return _bIsDisposing || _bDelayedDispose;
        }

        /// <summary>
        /// True while at least one DeviceToProtocol pass is running.
        /// </summary>
        public bool RoundTripBusy
        {
            get
            {
                return _iRoundTripBusy != 0;
            }
        }

        /// <summary>
        /// Shut down the connection
        /// </summary>
        public void Dispose()
        {
            // During a pass only the flag is set; the pass calls Dispose again from its finally
            // block.
            if (_iRoundTripBusy != 0) // Called from module, but still in roundtrip
            {
                _nlog.Info("Delayed Dispose (RoundTrip Busy)");
                _bDelayedDispose = true;
                return;
            }

            bool bHasLocked = false;

            // Threads may make simultanous dispose calls, only one of them owns the disposing
            using (TimedLock lck = TimedLock.Lock(_oDisposeLock, "NmeaConnection.Dispose _oDisposeLock"))
            {
                // Only the first caller takes ownership; later or parallel calls find
                // _bIsDisposing set and return without doing anything.
                if (!_bDisposed && !_bIsDisposing)
                {
                    bHasLocked = true;
                    _bIsDisposing = true; // This thread ONLY owns the disposing process. But we call DoDispose outside lock...
                }
            }

            if (bHasLocked)
            {
                _nlog.Info("Disposing... {0} {1}", this, this.ClientAddress);

                try
                {
                    try // Trap ObjectDisposedException
                    {
                        // A failure to load the device is logged and disposal continues.
                        Device dev = Device; // This wakes up the device, so it is accounted for later;
                    }
                    catch (Exception exG)
                    {
                        _nlog.ErrorException("Get device error", exG);
                    }

                    DoDispose();

                    // Raised after transport cleanup, while subscribers are still attached.
                    _TriggerDisconnected();

                    // Stops the kill timer under the same lock TimeoutBeforeKill uses.
                    using (TimedLock lck = TimedLock.Lock(this, "NmeaConnection.Dispose this"))
                    {
                        if (_timerKill != null)
                        {
                            _timerKill.Dispose();
                            _timerKill = null;
                        }
                    }

                    // These eight events are set to null; LoginFailed, PooledDisconnect,
                    // GateMessageDispatched, GateMessageFilter, GateMessageFiltered and
                    // EventsEvaluated keep their subscribers.
                    Authenticated = null;
                    Disconnected = null;
                    RawDataToWelmeRelEvent = null;
                    NmeaDataToWelmeRelEvent = null;
                    RawDataToDevice = null;
                    ConnectionError = null;
                    GateMessageProcessed = null;
                    ConnectionInfo = null;


                    // Every stored interval is disposed before the map is emptied.
                    foreach (string strSource in _lstConnInterval.Keys)
                    {
                        NmeaConnInterval nmeaConnInterval = (NmeaConnInterval)_lstConnInterval[strSource];
                        if (nmeaConnInterval != null) nmeaConnInterval.Dispose();
                    }
                    _lstConnInterval.Clear();

                    if (_protocol != null)
                    {
                        _protocol.Dispose();
                        _protocol = null;
                    }

                    if (_lstProtocolFilter != null) _lstProtocolFilter.Clear();
                    // The device is disposed but the field keeps its reference, which the recovery
                    // step below still needs.
                    if (_device != null) _device.Dispose();

                    if (_connCore != null)
                    {
                        // Lowers the shared core's count; the last connection of the user disposes
                        // the core and removes it from the registry.
                        _connCore.Dispose(this);
                        _connCore = null;
                    }

                    if (_dicCustomState != null) _dicCustomState.Clear();

                    // If the is a recoverable error we request app connection cores to recreate themselves 
                    // (But only by disposing the current ones, the real recreation is next device packets)
                    if (_bCannotRecover && _device != null)
                    {
                        // If this connection is in the returned array, its own Dispose call
                        // returns early because _bIsDisposing is already set; busy ones defer.
                        NmeaConnection[] arrConn = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetIncomingConnections(_device);
                        foreach (NmeaConnection nc in arrConn)
                            nc.Dispose();
                    }
                }
                catch (Exception exG)
                {
                    // Any failure is logged and _bDisposed is still set, so a half-finished
                    // dispose is not retried.
                    _nlog.ErrorException(string.Format("Error disposing. User {0}", GateUser), exG);
                }

                _bDisposed = true;
            }
        }

        /// <summary>
        /// Only shuts down the shared core's records; the connection itself stays open.
        /// </summary>
        public void ShutDown()
        {
            if (_connCore != null) _connCore.ShutDown();
        }

        /// <summary>
        /// Checks only the finished state; a pending deferred dispose does not throw here.
        /// </summary>
        protected void CheckDisposed()
        {
            if (_bDisposed)
                throw new ObjectDisposedException(this.GetType().ToString(), "NmeaConnection is disposed");
        }

        /// <summary>
        /// Base returns false; a trusted connection skips keep-alive writes, device database
        /// updates and device auto-selection, uses the client address "void" and is granted device
        /// login at once.
        /// </summary>
        public virtual bool TrustedConnection
        {
            get
            {
                return false;
            }
        }

        public virtual void Login(string strDomain, string strUsername, string strPassword)
        {
            // Plain username and password login through the normal authentication branch of
            // DoLogin.
            DoLogin(strDomain, strUsername, strPassword, null);
        }

        public virtual void Login(DeviceTrackPoint deviceTP)
        {
            // IMEI is preferred over MSISDN; a track point with neither throws
            // AuthenticationException.
            if (deviceTP.IMEI != null)
            {
                DoLogin("imei", deviceTP.IMEI, null, null);
            }
            else if (deviceTP.MSISDN != null)
            {
                DoLogin("msisdn", deviceTP.MSISDN.ToString(), null, null);
            }
            else
            {
                throw new AuthenticationException(string.Format("No identifier found authenticating DeviceTrackPopint = {0}", deviceTP));
            }
        }

        public virtual void Login(GateUser gateUser)
        {
            // Direct login with an already loaded user, without a password check.
            DoLogin(null, null, null, gateUser);
        }

        private string _LoginClientAddress
        {
            get
            {
                return TrustedConnection ? "void" : this.ClientAddress; // Looks like a lost connection when in shared network memeory. Only for now.
            }
        }

        /// <summary>
        /// Logs in with a known device and no password check: the session is created for the device
        /// owner; on an existing session only a change of device ID is rejected.
        /// </summary>
        public virtual void Login(Device dev)
        {
            if (dev == null) throw new ArgumentNullException("Device may no be null. NmeaConnection.Login()");

            // Before login there is usually no core, so the lock is marked pending and taken by
            // the _connCore setter as soon as ConnCore.Get assigns the core.
            _LockCore();
            try
            {
                try
                {
                    if (Session != null)
                    {
                        if (dev.ID != this.Device.ID)
                        {
                            throw new ClientChangedIDException(string.Format("Client changed device ID from '{0}' to '{1}'", dev.ID, this.Device.ID));
                        }
                    }
                    else
                    {
                        ProfilerManager.Profile("Message", "Login " + this.Protocol.StringID);
                        AuthenticationManager authManager = new AuthenticationManager();
                        _device = dev;

                        // An existing core is kept; otherwise the core is looked up or created for
                        // the device owner.
                        if (_connCore == null) _connCore = ConnCore.Get(dev.DeviceOwnerID, this);
                        // Reusing the core's user makes all connections of this owner work on the
                        // same GateUser object.
                        if (_connCore.GateUser != null) dev.DeviceOwner = _connCore.GateUser;

                        _session = authManager.CreateSession(dev.DeviceOwner, this._LoginClientAddress, dev.ID);
                        _session.Transport = this.Transport;
                        // -1 cancels the kill timer now that the connection is authenticated.
                        TimeoutBeforeKill = -1;

                        // Incoming connections do a full keep-alive; outgoing ones only move the
                        // local timestamp.
                        if (!Outgoing)
                        {
                            _KeepAlive(true);
                        }
                        else
                        {
                            _dtLastDataUtc = DateTime.UtcNow;
                        }

                        _TriggerAuthenticated();

                        _bDeviceLogin = true;
                    }
                }
                catch (Exception ex)
                {
                    // Every failure, including a changed device ID, reaches the caller as
                    // AuthenticationException with the original inside.
                    throw new AuthenticationException(String.Format("Could not authenticate {0}", dev), ex);
                }
            }
            finally
            {
                // Releases the core lock only if this call actually acquired it.
                _UnlockCore();
            }
        }

        /// <summary>
        /// Without a session, identifies the user by direct GateUser, IMEI, MSISDN or username and
        /// password, creates the session, chooses a device and checks the _DeviceLogin right; with
        /// a session, only checks that the identity has not changed.
        /// </summary>
        protected virtual void DoLogin(string strDomain, string strUsername, string strPassword, GateUser gUserAuth)
        {
            _LockCore();

            try
            {
                // Guards against a second DoLogin during the unauthenticated branch, such as from
                // an Authenticated subscriber.
                if (_bLoginPending)
                {
                    throw new InvalidOperationException("Cannot call Login() while there is a pending login");
                }

                if (Session != null)
                {
                    // Each repeated login refreshes the session's source address with the current
                    // client address.
                    Session.CurrentSession.SourceAddress = this.ClientAddress;
                    // On tcp a repeated login is accepted without comparing identities.
                    if (Transport == "tcp")
                    {
                        // Nothing to check for tcp transports when already logged in
                    }
                    else
                    {
                        if (gUserAuth != null)
                        {
                            if (String.Compare(gUserAuth.Username, GateUser.Username, StringComparison.InvariantCultureIgnoreCase) != 0)
                            {
                                throw new ClientChangedIDException(String.Format("Client changed username from '{0}' to '{1}'", GateUser.Username, gUserAuth.Username));
                            }
                        }
                        else
                        {
                            if (strDomain != null && (String.Compare(strDomain, "imei", StringComparison.InvariantCultureIgnoreCase) == 0))
                            {
                                // No need to resend username if IMEI is same. (username is pruned and navtrack3 would get the wrong unique id)
                                if (String.Compare(Device.IMEI, strUsername, StringComparison.InvariantCultureIgnoreCase) != 0)
                                {
                                    throw new ClientChangedIDException(String.Format("Client changed ID from '{0}' to '{1}'", Device.IMEI, strUsername));
                                }
                            }                     
                            else if (strDomain != null && (String.Compare(strDomain, "msisdn", StringComparison.InvariantCultureIgnoreCase) == 0))
                            {
                                // No need to resend username if MSISDN is same.
                                if (String.Compare(Device.MSISDN.ToString(), strUsername, StringComparison.InvariantCultureIgnoreCase) != 0)
                                {
                                    throw new ClientChangedIDException(String.Format("Client changed MSISDN from '{0}' to '{1}'", Device.MSISDN, strUsername));
                                }
                            }                     
                            else if (String.Compare(strUsername, GateUser.Username, StringComparison.InvariantCultureIgnoreCase) != 0 || !GateUser.Credentials.CheckPassword(strPassword))
                            {
                                throw new ClientChangedIDException(String.Format("Client changed username from '{0}' to '{1}'", GateUser.Username, strUsername));
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        ProfilerManager.Profile("Message", "Login " + this.Protocol.StringID);

                        // Set before any lookup so a nested call during this login is rejected;
                        // the finally block clears it again.
                        _bLoginPending = true;

                        AuthenticationManager authManager = new AuthenticationManager();
                        Session session = null;
                        Device dev = null;

                        if (gUserAuth != null) // Direct GateUser login (SMS, internal, maybe XML-RPC 
                        {
                            // A SystemUser gets a SystemDevice; any other direct user logs in with
                            // device ID 0.
                            if(gUserAuth is SystemUser) dev = new SystemDevice(this.Protocol);
                            if (_connCore == null) _connCore = ConnCore.Get(gUserAuth.ID, this);
                            if (_connCore.GateUser != null) gUserAuth = _connCore.GateUser;
                            session = authManager.CreateSession(gUserAuth, this._LoginClientAddress, dev!=null ? dev.ID : 0);
                        }
                        else if (strDomain != null && (String.Compare(strDomain, "imei", StringComparison.InvariantCultureIgnoreCase) == 0)) // IMEI as username
                        {
                            // An empty IMEI is rejected before any database lookup.
                            if (String.IsNullOrEmpty(strUsername)) throw new AuthenticationException("Device ID null or empty");
                            dev = new Device(this.Protocol);
                            dev.LoadByIMEI(strUsername);
                            // A device without protocol is stamped with this connection's protocol
                            // and saved, so later logins find it already set.
                            if (dev.ProtocolID == null)
                            {
                                dev.ProtocolID = this.Protocol.StringID;
                                dev.Update();
                            }
                            if (_connCore == null) _connCore = ConnCore.Get(dev.DeviceOwnerID, this);
                            if (_connCore.GateUser != null) dev.DeviceOwner = _connCore.GateUser;
                            session = authManager.CreateSession(dev.DeviceOwner, this._LoginClientAddress, dev.ID);
                        }
                        else if (strDomain != null && (String.Compare(strDomain, "msisdn", StringComparison.InvariantCultureIgnoreCase) == 0)) // MSISDN as username
                        {
                            MSISDN msisdn;
                            try
                            {
                                // A value that cannot be parsed becomes an AuthenticationException
                                // with the parse error inside.
                                msisdn = MSISDN.Parse(strUsername);
                            }
                            catch (Exception exM)
                            {
                                throw new AuthenticationException(exM.Message, exM);
                            }
                            dev = new Device(this.Protocol);
                            dev.LoadByMSISDN(msisdn);
                            if (dev.ProtocolID == null)
                            {
                                dev.ProtocolID = this.Protocol.StringID;
                                dev.Update();
                            }
                            if (_connCore == null) _connCore = ConnCore.Get(dev.DeviceOwnerID, this);
                            if (_connCore.GateUser != null) dev.DeviceOwner = _connCore.GateUser;
                            session = authManager.CreateSession(dev.DeviceOwner, this._LoginClientAddress, dev.ID);
                        }
                        else // Normal username/password
                        {
                            GateUser gate = new GateUser();
                            try
                            {
                                // An unknown username is not an error here; Authenticate receives
                                // an empty GateUser and decides the outcome.
                                gate.LoadByUsername(strUsername);
                                if (_connCore == null) _connCore = ConnCore.Get(gate.ID, this);
                                if (_connCore.GateUser != null) gate = _connCore.GateUser;
                            }
                            catch (NotFoundException) { }

                            session = authManager.Authenticate(strUsername, strPassword, this._LoginClientAddress, gate, null);
                        }

                        // Handle Devices<->Users
                        if (dev == null && !TrustedConnection)
                        {
                            // Picks the user's first "WelmeRel" device, but a "WelmeRel" device
                            // without IMEI wins and ends the search, e.g. devices 5 (with IMEI)
                            // and 7 (without) give 7.
                            DeviceReader dr = new DeviceReader();
                            int iNoIMEidev = 0;
                            foreach (DeviceBag devBag in dr.GetByOwnerID(session.UserID))
                            {
                                if (devBag.ProtocolID == "WelmeRel" && iNoIMEidev == 0)
                                {
                                    iNoIMEidev = devBag.ID;
                                }
                                if (devBag.ProtocolID == "WelmeRel" && string.IsNullOrEmpty(devBag.IMEI))
                                {
                                    iNoIMEidev = devBag.ID;
                                    break;
                                }
                            }
                            // When no matching device is found, dev stays null and the Device
                            // getter later looks one up by client application name.
                            if (iNoIMEidev != 0)
                            {
                                dev = new Device(this.Protocol);
                                dev.LoadByID(iNoIMEidev);
                                dev.DeviceOwner = session.User as GateUser;
                            }                            
                        }

                        if (session != null)
                        {
                            _session = session;
                            _session.Transport = this.Transport;
                            // The core's user becomes the session's user, which the GateUser
                            // getter of every connection sharing this core returns.
                            _connCore.GateUser = (GateUser)session.User;

                            if (dev != null)
                            {
                                _device = dev;
                                _device.DoNotUpdateDatabase = TrustedConnection;
                            }

                            bool bDeviceLogin = false;
                            // Device login: trusted connections and outgoing sms or email
                            // connections get it directly; otherwise any application granting
                            // "_DeviceLogin" grants it.
                            if (TrustedConnection)
                            {
                                bDeviceLogin = true;
                            }
                            // There are cases where we allow connections without a device
                            else if (Outgoing && (this.Transport.Equals("sms")))
                            {
                                bDeviceLogin = true;
                            }
                            else if (Outgoing && (this.Transport.Equals("email")))
                            {
                                bDeviceLogin = true;
                            }
                            else  // But normally we must loop all applications
                            {
                                foreach (Application a in this._Applications)
                                {
                                    // The session keeps the last application set in this loop.
                                    Session.CurrentSession.Application = a;
                                    if (Session.CurrentSession.CheckApplicationPrivilege("_DeviceLogin"))
                                    {
                                        bDeviceLogin = true;
                                        break;
                                    }
                                }
                            }
                            _nlog.Info("User authenticated: {0} @ {1} Auth: {2}", this.GateUser, ClientAddress, strUsername);
                            // Raised before the right is final, so a subscriber may see a
                            // connection that the next lines reject.
                            _TriggerAuthenticated();
                            // Without the privilege, a "WelmeRel" login is still allowed when an
                            // enabled proxy message provider is owned by this user.
                            if (!bDeviceLogin && this.Protocol.StringID == "WelmeRel") // Proxy ask to login with its own username
                            {
                                List<MessageProvider> lMp = new List<MessageProvider>(NmeaServiceApplication.GetNmeaServiceApplicationSingleton().ProviderManager.GetMessageProvidersByType(typeof(ProxyMessageProvider)));
                                foreach (MessageProvider mp in lMp)
                                {
                                    ProxyMessageProvider pro = (ProxyMessageProvider)mp;
                                    // OwnerID must be positive and equal to this user's ID for the
                                    // proxy provider to grant login.
                                    if (pro.Enabled && pro.OwnerID>0 && pro.OwnerID == GateUser.ID)
                                    {
                                        bDeviceLogin = true;
                                        break;
                                    }
                                }
                            }

                            if (!bDeviceLogin)
                            {
                                // Thrown after _session and _device are assigned; _bDeviceLogin
                                // stays false, so the routing entry points reject this connection.
                                throw new AuthorizationException(string.Format("User {0} has no _DeviceLogin privilege", GateUser));
                            }

                            // Cancels the kill timer only once device login has been granted.
                            TimeoutBeforeKill = -1;

                            if (!Outgoing)
                            {
                                _KeepAlive(true);
                            }
                            else
                            {
                                _dtLastDataUtc = DateTime.UtcNow;
                            }
                        }

                        _bLoginPending = false;
                        // Only reached without exception; from here the routing methods accept
                        // messages.
                        _bDeviceLogin = true;
                    }
                    catch (Exception ex)
                    {
                        // Expected login failures are logged at Info level, anything else at Error
                        // level with its type name.
                        if (!(ex is AuthenticationException || ex is AuthorizationException || ex is DeviceNotFoundException || ex as BlockException != null)) _nlog.ErrorException(ex.GetType().ToString(), ex);
                        else _nlog.InfoException(ex.GetType().ToString(), ex);
                        // LoginFailed is raised with the credentials supplied, including the
                        // password, and only for these three failure types.
                        if (ex is AuthenticationException || ex is AuthorizationException || ex is DeviceNotFoundException) // Device not found is a failed login as well
                        {
                            _TriggerLoginFailed(strDomain, strUsername, strPassword);
                            ProfilerManager.Profile("Message", "Failed");
                        }

                        // PluginDevice not found
                        if (ex is DeviceNotFoundException)
                        {
                            // A missing device reaches the caller as AuthenticationException, like
                            // any other failed login.
                            throw new AuthenticationException(ex.Message, ex);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        _bLoginPending = false;
                    }
                }

            }
            finally
            {
                // Releases the core lock if this call took it, either directly or through the
                // pending lock in the _connCore setter.
                _UnlockCore();
            }
        }

        /// <summary>
        /// Gets the CurrentMessageRecords object
        /// </summary>
        internal virtual CurrentMessageRecords CurrentRecords
        {
            get
            {
                // Throws AuthenticationException before login; after login returns the records
                // shared by all connections of this user.
                return _Core.CurrentRecords;
            }
        }

        /// <summary>
        /// Used by the WelmeRelConnectionDeviceReader that routes the gateMessage to destination user, and to other applications via agent Applications
        /// </summary>
        /// <param name="gMsg"></param>
        public virtual void RouteGateMessage(GateMessageWriter gMsg)
        {
            // Checked in this order: null message, missing session, missing _DeviceLogin; the
            // shared core then runs the pipeline.
            if (gMsg == null)
                throw new ArgumentNullException("RouteGateMessage() GateMessage may not be null");

            if (Session == null)
                throw new AuthenticationException("Connection must be Authenticated");

            if (this._bDeviceLogin == false)
                throw new AuthorizationException(String.Format("{0} has no _DeviceLogin", GateUser));

            _connCore.RouteGateMessage(this, gMsg);
        }

        /// <summary>
        /// Number of connections sharing the core for this user ID; 0 when there is none.
        /// </summary>
        public static int ReferenceCount(int iUserID)
        {
            return ConnCore.ReferenceCount(iUserID);
        }

        /// <summary>
        /// With no core yet only the pending flag is set; the _connCore setter takes the lock as
        /// soon as a core is assigned.
        /// </summary>
        void _LockCore()
        {
            if (_connCore == null)
                _pendingCoreLock = true;
            else
            {
                _pendingCoreLock = false;
                _connCore.Lock();
                _isLockOwner = true;
            }
        }

        bool _pendingCoreLock = false;
        bool _isLockOwner = false;
        
        /// <summary>
        /// Releases only a lock this connection took, so a login that never obtained a core does
        /// not call Monitor.Exit.
        /// </summary>
        void _UnlockCore()
        {
            _pendingCoreLock = false;
            if (_isLockOwner && _connCore!=null)
            {
                _connCore.Unlock();
            }
            _isLockOwner = false;
        }


        /// <summary>
        /// Assigning a core while a lock is pending takes the core lock right away; assigning null,
        /// as Dispose does, takes none.
        /// </summary>
        NmeaConnection.ConnCore _connCore
        {
            get
            {
                return __connCore;
            }
            set
            {
                __connCore = value;
                if (__connCore != null)
                {
                    if (_pendingCoreLock)
                    {
                        _pendingCoreLock = false;
                        __connCore.Lock();
                        _isLockOwner = true;
                    }
                }
            }
        }

        /// <summary>
        /// Access path that requires a session and throws AuthenticationException without one,
        /// unlike the raw _connCore.
        /// </summary>
        private NmeaConnection.ConnCore _Core
        {
            get
            {
                if (Session == null)
                    throw new AuthenticationException("Connection must be Authenticated");
                return _connCore;
            }
        }

        /// <summary>
        /// Backing field; all writes go through _connCore so the pending-lock handling is not
        /// skipped.
        /// </summary>
        private NmeaConnection.ConnCore __connCore = null;



        #region Custom Dictionary

        /// <summary>
        /// Per-connection storage for arbitrary objects, created on first set and cleared by
        /// Dispose.
        /// </summary>
        Dictionary<string, object> _dicCustomState = null;

        /// <summary>
        /// Overwrites any value already stored under the key.
        /// </summary>
        public void SetCustomObject(string strKey, object oValue)
        {
            if (_dicCustomState == null) _dicCustomState = new Dictionary<string, object>();
            _dicCustomState[strKey] = oValue;
        }
        /// <summary>
        /// Returns null when nothing is stored; with bRemove the key is removed after reading, and
        /// a missing key is simply ignored.
        /// </summary>
        public object GetCustomObject(string strKey, bool bRemove)
        {
            object oValue = null;
            if (_dicCustomState != null)
            {
                _dicCustomState.TryGetValue(strKey, out oValue);
                if (bRemove) _dicCustomState.Remove(strKey);
            }
            return oValue;
        }
        public object GetCustomObject(string strKey)
        {
            return GetCustomObject(strKey, false);
        }
        public void RemoveCustomObject(string strKey)
        {
            if (_dicCustomState != null)
                _dicCustomState.Remove(strKey);
        }

        public override string ToString()
        {
            if(GateUser==null) return base.ToString();
            return GateUser.ToString() + "@NmeaConnection";
        }

        /// <summary>
        /// A Device is compared with this connection's device, a string with the client address,
        /// and anything else by reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            if (obj==null)
                return false;

            if (typeof(Device) == obj.GetType())
            {
                Device dev = (Device)obj;
                // Reading this.Device on an authenticated connection without a device can load or
                // create one as a side effect.
                result = dev.Equals(this.Device);
            }
            else if (typeof(String) == obj.GetType())
            {
                result = obj.Equals(this.ClientAddress);
            }
            else
            {
                result = base.Equals(obj);
            }
            return result;
        }

        /// <summary>
        /// Base returns null; subclasses that need a list key override it.
        /// </summary>
        public virtual string NmeaConnectionListKey
        {
            get
            {
                return null;
            }
        }

        public override int GetHashCode()
        {
            // Keeps the default reference-based hash.
            return base.GetHashCode();
        }

        #endregion

        /// <summary>
        /// Hash of a private object created with the connection, so it stays fixed for the
        /// connection's lifetime.
        /// </summary>
        public virtual int ShardKey
        {
            get
            {
                return _shardKey.GetHashCode();
            }
        }
    }
}
