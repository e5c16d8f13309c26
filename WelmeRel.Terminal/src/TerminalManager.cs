/*
 * Keeps a bounded, per-session record of the traffic on NMEA connections and republishes the
 * entries as push messages to the owner of the device. Connection events from the NMEA service
 * application create an anonymous session for each connection. The session's ID is stored on the
 * connection as a custom object. On login, that session is either promoted to a device session or
 * merged into the session the device already has. Data, report, info and error events become
 * TerminalMessageBag entries, which are appended under the session's lock and pushed through
 * TerminalMessagePushPublisher. Sessions live in three hashtables plus a short list of
 * disconnected anonymous sessions, and changes to these are guarded by one reader-writer lock.
 */
using System;
using System.Text;
using System.Collections;

using System.Threading;

using WelmeRel.Online;
using WelmeRel.Online.Net;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Service;
using Privitix.Threading;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Event;
using WelmeRel.Online.Net.Http.Push;

namespace WelmeRel.Terminal
{
    /// <summary>
    /// Terminal service plug-in
    /// Keeps a number of sessions with arbitrary length of data.
    /// Once a Session is created this service plug-in can not delete it.
    /// </summary>
    [Loadable(Installable = true, Description = "Terminal service")]
    public class TerminalManager : ServicePlugin
    {
        /// <summary>
        /// Capacity given to each TerminalSession created here; once a session holds more,
        /// m_TrashOld drops entries from the front, so a session keeps only its 100 most recent
        /// messages.
        /// </summary>
        private const int MAX_MESSAGE_COUNT = 100; // Per session 
        /// <summary>
        /// Cap for _listOldSession; adding a 26th disconnected session evicts the one that was
        /// added earliest.
        /// </summary>
        private const int MAX_OLD_SESSION_COUNT = 25; // Max disonnected session


        /// <summary>
        /// Authenticated sessions keyed by boxed long session ID; _findSession checks this table
        /// first, and it is the only table the app-filtered GetTerminalSessions scans.
        /// </summary>
        Hashtable _htAuthSession = new Hashtable();
        /// <summary>
        /// Maps a device ID to the long session ID of that device's authenticated session, so a
        /// device that logs in again is routed back to the same session; _findSessionByDeviceID
        /// treats a missing entry as 0.
        /// </summary>
        Hashtable _htDeviceSession = new Hashtable();
        /// <summary>
        /// Sessions of connections that have not logged in yet, keyed by session ID; entries leave
        /// on login or on disconnect.
        /// </summary>
        Hashtable _htNewSession = new Hashtable();
        /// <summary>
        /// Disconnected anonymous sessions in insertion order, kept so their history can still be
        /// queried; index 0 is the oldest.
        /// </summary>
        List<TerminalSession> _listOldSession = new List<TerminalSession>();
        /// <summary>
        /// Taken for writing whenever the hashtables or the old-session list change, and for
        /// reading while they are enumerated; the content of each session is guarded separately by
        /// locking the session object.
        /// </summary>
        ReaderWriterLock _rwSession = new ReaderWriterLock();

        /// <summary>
        /// Null until OnStart runs; m_PushTerminalMessage skips pushing while it is null.
        /// </summary>
        TerminalMessagePushPublisher _termMessagePublisher = null;

        static readonly NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Starts the plug-in
        /// </summary>
        protected override void OnStart()
        {
            // Get push publisher for terminal messages
            _termMessagePublisher = MessagePublisherRepository.GetPublisher<TerminalMessagePushPublisher>();

            // Terminal is a service plug-in, this means that we can access the nmeaApp object
            // to register to specific events of interest
            NmeaServiceApplication nmeaApp = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

            // As an example we register to all events regarding NMEA connections only
            nmeaApp.NewConnection += new GateApplication.NewConnectionHandler(nmeaApp_NewConnection);
            nmeaApp.NewAuthenticatedConnection += new GateApplication.NewAuthenticatedConnectionHandler(nmeaApp_NewAuthenticatedConnection);
            nmeaApp.Disconnected += new GateApplication.DisconnectedHandle(nmeaApp_Disconnected);
        }

        /// <summary>
        /// Stops the plug-in
        /// </summary>
        protected override void OnStop()
        {
            // Removing with a freshly created delegate works because delegates compare equal when
            // they wrap the same method on the same instance, so OnStop must run on the instance
            // that subscribed in OnStart.
            NmeaServiceApplication nmeaApp = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

            nmeaApp.NewConnection -= new GateApplication.NewConnectionHandler(nmeaApp_NewConnection);
            nmeaApp.NewAuthenticatedConnection -= new GateApplication.NewAuthenticatedConnectionHandler(nmeaApp_NewAuthenticatedConnection);
            nmeaApp.Disconnected -= new GateApplication.DisconnectedHandle(nmeaApp_Disconnected);
        }

        #region Connection events
        /// <summary>
        /// Runs for each new NMEA connection before any login. The session starts with no device,
        /// username or app IDs, and no push happens here.
        /// </summary>
        private void nmeaApp_NewConnection(GateApplication service, WelmeRel.Online.Net.NmeaListener nmeaListener, NmeaConnection nmeaConn)
        {
            // Anonymous connection

            // Create session
            TerminalSession session = new TerminalSession(MAX_MESSAGE_COUNT);
            // The Connect entry carries no data bytes, so ToAsciiHex renders it as an empty
            // string.
            TerminalMessageBag tMsg = new TerminalMessageBag(DateTime.UtcNow, nmeaConn.Transport, null, "Connect", nmeaConn.ClientAddress, nmeaConn.Protocol.StringID, session.ID);
            session.AddMessage(tMsg);

            session.AddConnection(nmeaConn);
            session.ConnectionProtocol = nmeaConn.Protocol.StringID;
            session.ListenerPort = nmeaListener.ServerPort;
            session.ListenerTransport = nmeaListener.Transport;

            // Place in list of unknow sessions
            // New sessions which has not yet been associated with a gate user is placed here
            using (TimedReaderWriterLock.WriterLock(_rwSession))
            {
                // The session becomes visible to queries only here, after its first message and
                // its connection are in place.
                _htNewSession[session.ID] = session;
            }


            // Register for relevant events regarding this connection
            nmeaConn.RawDataToWelmeRelEvent += new NmeaConnection.RawDataToWelmeRelHandler(nmeaConn_RawDataToWelmeRelEvent);
            nmeaConn.RawDataToDevice += new NmeaConnection.RawDataToDeviceHandler(nmeaConn_RawDataToDevice);
            nmeaConn.ConnectionError += new NmeaConnection.ConnectionErrorHandler(nmeaConn_ConnectionError);
            nmeaConn.GateMessageProcessed += new NmeaConnection.GateMessageProcessedHandler(nmeaConn_GateMessageProcessed);
            nmeaConn.ConnectionInfo += new NmeaConnection.ConnectionInfoHandler(nmeaConn_ConnectionInfo);

            
            // Associate session with this connection
            nmeaConn.SetCustomObject("Terminal.SessionID", session.ID);
        }

        /// <summary>
        /// Decides what happens to the anonymous session of a connection that has just logged in. A
        /// device seen for the first time gets that session promoted and indexed. A device that
        /// already has a session receives the anonymous session's messages and takes over this
        /// connection, and the anonymous session is discarded. In both cases the collected messages
        /// are then pushed under the session that remains.
        /// </summary>
        private void nmeaApp_NewAuthenticatedConnection(GateApplication service, WelmeRel.Online.Net.NmeaListener nmeaListener, NmeaConnection nmeaConn)
        {

            // Session id from connection
            long lngSessionID = _getSessionID(nmeaConn);

            // Look for temporary session
            TerminalSession sessNew = _htNewSession[lngSessionID] as TerminalSession;

            // Promotion is skipped when no anonymous session exists for the ID, when
            // TrustedConnection is set, or when the user is _SYSTEM; then only the temporary entry
            // is dropped. Reaching the else branch guarantees that sessNew is not null.
            if (!(sessNew != null && !nmeaConn.TrustedConnection) || nmeaConn.GateUser.Username == "_SYSTEM")
            {
                // Ignore this event

                if (lngSessionID > 0)
                {
                    // Remove temporary session
                    using (TimedReaderWriterLock.WriterLock(_rwSession))
                    {
                        _htNewSession.Remove(lngSessionID);
                    }
                }
            }
            else
            {


                // Authenticated session to find or create 
                TerminalSession sessAuth = null;
                List<TerminalMessageBag> listMsg = null;

                // Add authenicate message
                StringBuilder sbText = new StringBuilder();
                // The login text is the username, or username/IMEI when the device reports an
                // IMEI, encoded as ASCII bytes.
                sbText.Append(nmeaConn.GateUser.Username);
                if (!string.IsNullOrEmpty(nmeaConn.Device.IMEI))
                {
                    sbText.Append("/");
                    sbText.Append(nmeaConn.Device.IMEI);
                }
                byte[] arrData = System.Text.Encoding.ASCII.GetBytes(sbText.ToString());
                var tMsg = new TerminalMessageBag(DateTime.UtcNow, nmeaConn.Transport, arrData, "Login", nmeaConn.ClientAddress, nmeaConn.Protocol.StringID, sessNew.ID);

                // Find session by device
                sessAuth = _findSessionByDeviceID(nmeaConn.Device.ID);

                // In existing empty session => add new message as ONLY message
                bool bExistingSession = false;

                // The device has no session yet, so the anonymous session itself is promoted and
                // keeps its ID.
                if (sessAuth == null)
                {
                    // New session
                    sessAuth = sessNew;

                    using (TimedLock.Lock(sessAuth))
                    {
                        sessAuth.AddMessage(tMsg);

                        // Set session properties
                        sessAuth.Device = nmeaConn.Device.ToBag();
                        sessAuth.Username = nmeaConn.GateUser.Username;
                        sessAuth.AppIDs = nmeaConn.AppIDs;

                        // LogMessage needs a username to name its logger, so the Connect and Login
                        // entries added before Username was set were not logged; this replays
                        // them.
                        sessAuth.LogAllMessages();

                        // The copy is taken under the session lock, so the later push outside the
                        // lock does not enumerate the live list.
                        listMsg = new List<TerminalMessageBag>(sessAuth.GetMessages());
                    }

                }
                else
                {
                    // Existing session => add device message as first message in existing session
                    bExistingSession = true;

                    // The two sessions are locked one after the other, never one inside the other.
                    using (TimedLock.Lock(sessNew))
                    {
                        sessNew.AddMessage(tMsg);
                        listMsg = new List<TerminalMessageBag>(sessNew.GetMessages());
                        // The anonymous session is being discarded, so it drops its reference to
                        // the connection.
                        sessNew.RemoveAllConnections();
                    }
                    // Move existing connections
                    using (TimedLock.Lock(sessAuth))
                    {
                        // Any connections the device session still held are dropped; from here on
                        // it follows only this connection.
                        sessAuth.RemoveAllConnections();
                        sessAuth.AddConnection(nmeaConn);
                        // AddMessages sorts by message ID, so the new Connect and Login entries
                        // land after the device's older history before the list is trimmed to
                        // capacity.
                        sessAuth.AddMessages(listMsg);

                        // Set AppIDs for existing
                        sessAuth.AppIDs = nmeaConn.AppIDs;

                        // Re-pointing the connection's stored session ID makes every later data
                        // event, and the disconnect, resolve to the device session instead of the
                        // discarded one.
                        nmeaConn.SetCustomObject("Terminal.SessionID", sessAuth.ID);
                    }

                }

                using (TimedReaderWriterLock.WriterLock(_rwSession))
                {
                    // An existing device session is already indexed, so only a promoted session is
                    // added; in that case its ID and lngSessionID are the same value.
                    if (!bExistingSession)
                    {
                        // Index by sessionID and deviceID
                        _htAuthSession[lngSessionID] = sessAuth;
                        _htDeviceSession[nmeaConn.Device.ID] = lngSessionID;
                    }

                    // Remove from temp list
                    _htNewSession.Remove(lngSessionID);
                }

                // Both variables are set on every path through the else branch. In the
                // existing-session case, listMsg holds only the anonymous session's entries, and
                // they are pushed with sessAuth so that its device owner is the recipient.
                if (sessAuth != null && listMsg != null)
                {
                    listMsg.ForEach(_msg => m_PushTerminalMessage(_msg, sessAuth));
                }
            }
        }


        /// <summary>
        /// Detaches the five handlers registered in nmeaApp_NewConnection and records a Disconnect
        /// entry on the session the connection points to. When the connection's Session is null,
        /// the session also moves from the anonymous table into the bounded old-session list,
        /// unless _DeleteOnDisconnect was flagged.
        /// </summary>
        private void nmeaApp_Disconnected(GateApplication service, NmeaListener nmeaListern, NmeaConnection nmeaConn)
        {
            // Unregister events
            nmeaConn.RawDataToWelmeRelEvent -= new NmeaConnection.RawDataToWelmeRelHandler(nmeaConn_RawDataToWelmeRelEvent);
            nmeaConn.RawDataToDevice -= new NmeaConnection.RawDataToDeviceHandler(nmeaConn_RawDataToDevice);
            nmeaConn.ConnectionError -= new NmeaConnection.ConnectionErrorHandler(nmeaConn_ConnectionError);
            nmeaConn.GateMessageProcessed -= new NmeaConnection.GateMessageProcessedHandler(nmeaConn_GateMessageProcessed);
            nmeaConn.ConnectionInfo -= new NmeaConnection.ConnectionInfoHandler(nmeaConn_ConnectionInfo);

            // Disconnect from session
            TerminalSession session = _findSession(nmeaConn);
            if (session != null)
            {
                // Add disconnect message
                TerminalMessageBag tMsg = new TerminalMessageBag(DateTime.UtcNow, nmeaConn.Transport, null, "Disconnect", nmeaConn.ClientAddress, nmeaConn.Protocol.StringID, session.ID);
                // The Disconnect entry is pushed before it is added to the session, and outside
                // the session lock.
                m_PushTerminalMessage(tMsg, session);
                using (TimedLock.Lock(session))
                {
                    session.AddMessage(tMsg);
                    session.RemoveConnection(nmeaConn);
                }
            }

            // The removal below uses the session's own ID, so a session found in _htAuthSession is
            // not taken out of that table here.
            if (nmeaConn.Session == null && session != null)
            {
                // Can only remove temporary/unknow sessions
                using (TimedReaderWriterLock.WriterLock(_rwSession))
                {
                    
                    _htNewSession.Remove(session.ID);

                    // Also test to remove.
                    if (nmeaConn.GetCustomObject("Terminal._DeleteOnDisconnect") == null)
                    {
                        // Example: with 25 sessions already kept, this add makes 26, which exceeds
                        // MAX_OLD_SESSION_COUNT, so index 0 is dropped and 25 remain.
                        _listOldSession.Add(session);
                        if (_listOldSession.Count > MAX_OLD_SESSION_COUNT)
                        {
                            _listOldSession.RemoveAt(0);
                        }
                    }
                }
            }


        }

        #endregion

        /// <summary>
        /// Handles free-form notices. The exact text _DeleteOnDisconnect sets a flag that
        /// nmeaApp_Disconnected reads to avoid keeping the session in the old list. Any other text
        /// is recorded as an Info entry, and a null argument is ignored.
        /// </summary>
        private void nmeaConn_ConnectionInfo(NmeaConnection nmeaConn, object oSender, object oArgument)
        {
            if (oArgument == null)
            {
                return;
            }

            if (oArgument.ToString() == "_DeleteOnDisconnect")
            {
                nmeaConn.SetCustomObject("Terminal._DeleteOnDisconnect",true);

            }
            else
            {
                // Encoding.ASCII replaces characters outside ASCII with '?', so such text is
                // stored with those characters lost.
                byte[] arrData = System.Text.Encoding.ASCII.GetBytes(oArgument.ToString());

                m_WriteData(nmeaConn, arrData, "Info");
            }


        }

        #region Data events
        private void nmeaConn_RawDataToWelmeRelEvent(NmeaConnection nmeaConn, Byte[] arrData)
        {

            // Data coming from the client is tagged Client, and data sent to the device is tagged
            // Server; these status labels are what ToString and the session log show.
            m_WriteData(nmeaConn, arrData, "Client");

        }

        private void nmeaConn_GateMessageProcessed(NmeaConnection nmeaConn, WelmeRel.Online.Message.GateMessage gMsg)
        {
            // Processed gate messages are stored in their WelmeRel text form as a Report entry.
            string str = gMsg.ToString("WelmeRel");
            byte[] arrData = System.Text.Encoding.ASCII.GetBytes(str);
            m_WriteData(nmeaConn, arrData, "Report");
        }

        private void nmeaConn_RawDataToDevice(NmeaConnection nmeaConn, byte[] arrData)
        {

            m_WriteData(nmeaConn, arrData, "Server");

        }

        private void nmeaConn_ConnectionError(NmeaConnection nmeaConn, Exception ex)
        {
            // Only the exception message is kept, not the stack trace.
            string str = ex.Message;
            byte[] arrData = System.Text.Encoding.ASCII.GetBytes(str);
            m_WriteData(nmeaConn, arrData, "Error");
        }
        #endregion

        #region Find session methods
        /// <summary>
        /// Shared path for per-connection events: it resolves the session through the ID stored on
        /// the connection, appends the entry under the session lock and then pushes it. If no
        /// session is found, the data is dropped without any log.
        /// </summary>
        private void m_WriteData(NmeaConnection nmeaConn, byte[] arrData, string strStatus)
        {
            // Find session associated with this connection
            TerminalSession session = _findSession(nmeaConn);
            if (session != null)
            {
                TerminalMessageBag tMsg = new TerminalMessageBag(DateTime.UtcNow,
                    nmeaConn.Transport,
                    arrData,
                    strStatus,
                    nmeaConn.ClientAddress,
                    nmeaConn.Protocol.StringID,
                    session.ID);
                using (TimedLock.Lock(session))
                {
                    session.AddMessage(tMsg);
                }

                // Pushing outside the lock keeps publisher work from blocking other writers to the
                // same session.
                m_PushTerminalMessage(tMsg, session);
            }
        }

        /// <summary>
        /// Exceptions from the publisher are logged under the exception type name and swallowed, so
        /// a failing push never propagates into the connection event that caused it.
        /// </summary>
        private void m_PushTerminalMessage(TerminalMessageBag message, TerminalSession session)
        {
            try
            {
                if (_termMessagePublisher != null)
                {
                    _termMessagePublisher.PushTerminalMessage(message, session, this);
                }
            }
            catch (Exception ex)
            {
                _nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        /// <summary>
        /// Method to disconnect a session ex: Kick session
        /// </summary>
        /// <param name="lngTerminalSessionID"></param>
        public void DisconnectSession(long lngTerminalSessionID)
        {

            // Find session
            TerminalSession termSess = _findSession(lngTerminalSessionID) as TerminalSession;
            // An unknown ID does nothing; otherwise each connection of the session is disposed
            // while the session is locked.
            if (termSess != null)
            {
                using (TimedLock.Lock(termSess))
                {
                    termSess.DisconnectSession();
                }
            }
        }

        /// <summary>
        /// Returns null when the session is unknown or has no connection with that transport; a
        /// null or empty transport returns the last connection in the session's list.
        /// </summary>
        public NmeaConnection GetNmeaConnection(long lngTerminalSessionID, string strTransport)
        {
            NmeaConnection connTerm = null;
            TerminalSession termSess = _findSession(lngTerminalSessionID);
            if (termSess != null)
            {
                using (TimedLock.Lock(termSess))
                {
                    connTerm = termSess.GetConnection(strTransport);
                }
            }
            return connTerm;
        }

        /// <summary>
        /// Finds only authenticated sessions indexed by device, and returns a detached bag or null.
        /// </summary>
        public TerminalSessionBag GetTerminalSession(int iDeviceID)
        {
            TerminalSessionBag bag = null;

            TerminalSession sess = _findSessionByDeviceID(iDeviceID);
            if (sess != null)
            {
                bag = sess.ToBag();
            }

            return bag;
        }
        /// <summary>
        /// Called from ashx.
        /// </summary>
        /// <param name="iAppID"></param>
        /// <param name="dtLastUsed"></param>
        /// <returns></returns>
        public TerminalSessionBag[] GetTerminalSessions(int iAppID, DateTime dtLastUsed)
        {
            // Only authenticated sessions are considered. A session is returned when it was used
            // at or after dtLastUsed and lists iAppID among its AppIDs, and the result is sorted
            // oldest LastUsed first.
            List<TerminalSessionBag> list = new List<TerminalSessionBag>();

            TerminalSession session;
            using (TimedReaderWriterLock.ReaderLock(_rwSession))
            {
                // For all sessions find the ones where the session is member of the device.
                foreach (DictionaryEntry de in _htAuthSession)
                {
                    session = de.Value as TerminalSession;
                    // dtLastUsed could help us filter
                    if (session != null && session.LastUsed >= dtLastUsed)
                    {
                        // Make sure we are authorized to see the session
                        if (session.IsMemberOfApp(iAppID))
                        {
                            // Bags are built while the reader lock is held, so no session is added
                            // or removed during the scan.
                            list.Add(session.ToBag());
                        }
                    }
                }
            }

            // Acceding on last used.
            list.Sort(delegate(TerminalSessionBag x, TerminalSessionBag y)
            {
                return x.LastUsed.CompareTo(y.LastUsed);
            });

            return list.ToArray();
        }

        /// <summary>
        /// Get a list of all terminal sessions.
        /// </summary>
        /// <param name="dtLastUsed"></param>
        /// <param name="bIncludeUnknown"></param>
        /// <param name="bIncludeAuthenticated"></param>
        /// <returns></returns>
        public TerminalSessionBag[] GetTerminalSessions(DateTime dtLastUsed, bool bIncludeUnknown, bool bIncludeAuthenticated)
        {
            // Unknown sessions cover both the still-connected anonymous ones and the retained
            // disconnected ones. The same LastUsed cutoff applies to every source, and the result
            // is sorted in ascending order of LastUsed. With both flags false, an empty array is
            // returned.
            List<TerminalSessionBag> list = new List<TerminalSessionBag>();

            TerminalSession session;
            using (TimedReaderWriterLock.ReaderLock(_rwSession))
            {
                if (bIncludeUnknown)
                {
                    foreach (DictionaryEntry de in _htNewSession)
                    {
                        session = de.Value as TerminalSession;
                        if (session.LastUsed >= dtLastUsed)
                        {
                            list.Add(session.ToBag());
                        }
                    }
                    foreach (TerminalSession item in _listOldSession)
                    {
                        if (item.LastUsed >= dtLastUsed)
                        {
                            list.Add(item.ToBag());
                        }
                    }
                }

                if (bIncludeAuthenticated)
                {
                    foreach (DictionaryEntry de in _htAuthSession)
                    {
                        session = de.Value as TerminalSession;
                        if (session.LastUsed >= dtLastUsed)
                        {
                            list.Add(session.ToBag());
                        }
                    }
                }
            }

            // Acceding on last used.
            list.Sort(delegate(TerminalSessionBag x, TerminalSessionBag y)
                {
                    return x.LastUsed.CompareTo(y.LastUsed);
                });

            return list.ToArray();
        }

        /// <summary>
        /// Return all messages in the terminal session
        /// </summary>
        /// <param name="lngTerminalSessionID"></param>
        /// <returns></returns>
        public TerminalMessageBag[] GetTerminalMessages(long lngTerminalSessionID)
        {
            // Returns a copy of the session's messages taken under its lock, or null (not an empty
            // array) for an unknown session ID.
            TerminalMessageBag[] msgs = null;
            TerminalSession termSess = _findSession(lngTerminalSessionID);
            if (termSess != null)
            {
                using (TimedLock.Lock(termSess))
                {
                    msgs = termSess.GetMessages();
                }
            }

            return msgs;
        }
        #endregion


        #region Plugin install

        public override void Install(LoadableType typeInfo)
        {
            // Enabled is set before the base install runs, so the base sees it as the default.
            Enabled = true; // Set default
            base.Install(typeInfo);
        }
        #endregion

        #region Private find methods

        /// <summary>
        /// Find session based on NmeaConnection
        /// </summary>
        /// <param name="nmeaConn"></param>
        /// <returns></returns>
        private TerminalSession _findSession(NmeaConnection nmeaConn)
        {
            // Get session ID from connection
            long lngSessionID = _getSessionID(nmeaConn);
            // A connection without a stored ID yields 0, which matches no session because session
            // IDs start at 1.
            return _findSession(lngSessionID);
        }

        /// <summary>
        /// Find session based on sesionID
        /// </summary>
        /// <param name="lngSessionID"></param>
        /// <returns></returns>
        private TerminalSession _findSession(long lngSessionID)
        {
            // Find existing
            TerminalSession session = _htAuthSession[lngSessionID] as TerminalSession;

            // Find new
            if (session == null)
            {
                // Lookup order matters: an authenticated session wins over an anonymous one, and
                // the old-session list is scanned last and linearly, since it holds at most 25
                // entries.
                session = _htNewSession[lngSessionID] as TerminalSession;
            }

            // Find old
            if (session == null)
            {
                // Not in commom list, then look in small list.
                using (TimedReaderWriterLock.ReaderLock(_rwSession))
                {
                    foreach (TerminalSession item in _listOldSession)
                    {
                        if (item.ID == lngSessionID)
                        {
                            session = item;
                            break;
                        }
                    }
                }
            }

            return session;
        }

        /// <summary>
        /// Find device session based on deviceID
        /// </summary>
        /// <param name="iDeviceID"></param>
        /// <returns></returns>
        private TerminalSession _findSessionByDeviceID(int iDeviceID)
        {
            TerminalSession session = null;

            Object oSessionID = _htDeviceSession[iDeviceID];
            // The stored value is a boxed long, so the unboxing cast must be to long; a missing
            // entry becomes 0, which no session uses as its ID.
            long lngSessionID = oSessionID == null ? 0 : (long)oSessionID;

            if (lngSessionID != 0)
            {
                session = _htAuthSession[lngSessionID] as TerminalSession;
            }
            return session;
        }

        /// <summary>
        /// Get sessionID from NmeaConnection
        /// </summary>
        /// <param name="nmeaConn"></param>
        /// <returns></returns>
        private long _getSessionID(NmeaConnection nmeaConn)
        {
            Object o = nmeaConn.GetCustomObject("Terminal.SessionID");
            // Returns 0 for a connection that carries no Terminal.SessionID object.
            return o == null ? 0L : (long)o;
        }
        #endregion

    }

    /// <summary>
    /// One TerminalMessageBag.
    /// </summary>
    [Serialize("TerminalMessage")]
    public class TerminalMessageBag
    {
        private DateTime m_dtTimeStamp = DateTime.MinValue;
        private string m_strTransport = null;
        private byte[] m_arrData = null;
        private string m_strStatus = null;
        private string m_strAddress = null;
        private string m_strProtocol = null;
        /// <summary>
        /// Cached results of ToString and ToAsciiHex; keeping them is valid because no member
        /// changes the fields they are built from after construction.
        /// </summary>
        private string m_strToString = null;
        private string m_strToAsciiHex = null;
        /// <summary>
        /// Shared by all bags in the process and advanced with Interlocked.Increment, so IDs are
        /// unique and rise in creation order; TerminalSession.AddMessages relies on this to sort
        /// merged messages.
        /// </summary>
        private static long m_lngIdCounter = 0;
        private long m_lngID = 0;
        private long m_lngSessionID = 0;

        /// <summary>
        /// Leaves ID at 0 and every field at its default.
        /// </summary>
        public TerminalMessageBag()
        {
        }

        /// <summary>
        /// Creates a message tied to no session, so SessionID stays 0.
        /// </summary>
        public TerminalMessageBag(DateTime dtTimeStamp,
            string strTransport,
            byte[] arrData,
            string strStatus,
            string strAddress,
            string strProtocol)
            : this(dtTimeStamp, strTransport, arrData, strStatus, strAddress, strProtocol, 0)
        {

        }

        public TerminalMessageBag(DateTime dtTimeStamp,
            string strTransport,
            byte[] arrData,
            string strStatus,
            string strAddress,
            string strProtocol,
            long lngSessionID)
        {
            m_dtTimeStamp = dtTimeStamp;
            m_strTransport = strTransport;
            m_arrData = arrData;
            m_strStatus = strStatus;
            m_strAddress = strAddress;
            m_strProtocol = strProtocol;
            m_lngSessionID = lngSessionID;

            // Inc atomic
            m_lngID = System.Threading.Interlocked.Increment(ref m_lngIdCounter);
        }


        /// <summary>
        /// Builds a message from a row's named fields. The data text is turned back into bytes as
        /// ASCII, and a missing or unparsable SessionID leaves it at 0.
        /// </summary>
        public TerminalMessageBag(Privitix.Nmea.FRROW row)
        {
            m_dtTimeStamp = (DateTime)Privitix.Nmea.FRVAL.ToValue(row.GetField("Timestamp"), typeof(DateTime));
            m_strTransport = row.GetField("Transport");

            m_arrData = new System.Text.ASCIIEncoding().GetBytes(row.GetField("Data"));
            m_strStatus = row.GetField("Status");
            m_strAddress = row.GetField("Address");
            m_strProtocol = row.GetField("Protocol");


            long lngSessionID = 0;
            String strSessionID = row.GetField("SessionID");
            if(!String.IsNullOrEmpty(strSessionID))
            {
                if(long.TryParse(strSessionID, out lngSessionID))
                {
                    m_lngSessionID = lngSessionID;
                }
            }
           

            // Inc atomic
            m_lngID = System.Threading.Interlocked.Increment(ref m_lngIdCounter);
        }

        [Serialize("id")]
        public long ID
        {
            get { return m_lngID; }
        }

        [Serialize]
        public DateTime TimeStamp
        {
            get { return m_dtTimeStamp; }
        }

        [Serialize]
        public string Transport
        {
            get { return m_strTransport; }
        }

        /// <summary>
        /// Not serialized itself; DataString exposes the same bytes in readable form instead.
        /// </summary>
        public byte[] Data
        {
            get { return m_arrData; }
        }

        [Serialize]
        public string DataString
        {
            get { return ToAsciiHex(); }
        }

        [Serialize]
        public string Status
        {
            get { return m_strStatus; }
        }

        [Serialize]
        public string Address
        {
            get { return m_strAddress; }
        }

        [Serialize]
        public string Protocol
        {
            get { return m_strProtocol; }
        }

        [Serialize]
        public long SessionID
        {
            get { return m_lngSessionID; }
        }

        /// <summary>
        /// Built once and cached. It joins timestamp, status, data, transport, protocol and address
        /// with single spaces, and the timestamp uses the current culture's default DateTime
        /// format.
        /// </summary>
        public override string ToString()
        {
            if (m_strToString == null)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(TimeStamp);
                sb.Append(" ");
                sb.Append(Status);
                sb.Append(" ");
                sb.Append(ToAsciiHex());
                sb.Append(" ");
                sb.Append(Transport);
                sb.Append(" ");
                sb.Append(Protocol);
                sb.Append(" ");
                sb.Append(Address);
                m_strToString = sb.ToString();
            }
            return m_strToString;
        }

        /// <summary>
        /// Renders the data so that control bytes stay visible. Bytes 0x21 to 0x7E appear as
        /// themselves, and a space appears as a space only when it is neither first nor last and
        /// does not follow another space. Every other byte becomes [0xNN] in two-digit uppercase
        /// hex. Example: bytes A, 0x20, 0x20, 0x0D give A [0x20][0x0D].
        /// </summary>
        public string ToAsciiHex()
        {
            if (m_strToAsciiHex == null)
            {


                if (m_arrData != null)
                {

                    StringBuilder sb = new StringBuilder();
                    ASCIIEncoding asciiEnc = System.Text.Encoding.ASCII as ASCIIEncoding;
                    byte bPre = 0x00;
                    for (int i = 0; i < m_arrData.Length; i++)
                    {
                        byte b = m_arrData[i];

                        if (b > 0x20 && b <= 0x7e)
                        {
                            sb.Append(asciiEnc.GetString(m_arrData, i, 1));
                        }
                        else if (b == 0x20 && b != bPre && i != 0 && i != m_arrData.Length - 1)
                        {
                            sb.Append(asciiEnc.GetString(m_arrData, i, 1));
                        }
                        else
                        {
                            sb.Append("[0x");
                            sb.Append(b.ToString("X").PadLeft(2, '0'));
                            sb.Append("]");
                        }

                        bPre = b;
                    }
                    m_strToAsciiHex = sb.ToString();
                }
            }

            // Null data is cached as an empty string, so later calls skip the loop.
            if (m_strToAsciiHex == null)
                m_strToAsciiHex = String.Empty;

            return m_strToAsciiHex;
        }
    }

    /// <summary>
    /// Push message structure used by TerminalMessagePushPublisher
    /// </summary>
    [Serialize]
    public struct TerminalPushMessage : IPushMessage
    {
        /// <summary>
        /// Carries one terminal message addressed to a single user.
        /// </summary>
        public TerminalPushMessage(TerminalMessageBag tmsg, int iUserID, int iDeviceID)
        {
            m_iUserID = iUserID;
            m_iDeviceID = iDeviceID;
            m_tMsg = tmsg;
        }

        [Serialize]
        public TerminalMessageBag Message { get { return m_tMsg; } private set { m_tMsg = value; } }

        [Serialize("userId")]
        public int UserID { get { return m_iUserID; } private set { m_iUserID = value; } }

        [Serialize("deviceId")]
        public int DeviceID { get { return m_iDeviceID; } private set { m_iUserID = value; } }

        [Serialize("id")]
        public long ID { get { return m_iDeviceID; } }

        public Route Route
        {
            // The delivery target is the user given at construction, which
            // TerminalMessagePushPublisher sets to the device owner.
            get { return Route.CreateUserRoute(m_iUserID); }
        }
        #region Private Variables

        private int m_iUserID;
        private int m_iDeviceID;
        private TerminalMessageBag m_tMsg;
        #endregion Private Variables
    }

    /// <summary>
    /// Message publisher that pushes out Terminal messages
    /// </summary>
    [Loadable(Description = "Terminal Message Push Publisher")]
    public class TerminalMessagePushPublisher : MessagePublisher
    {
        /// <summary>
        /// TerminalManager obtains its instance through MessagePublisherRepository.GetPublisher
        /// rather than calling this constructor.
        /// </summary>
        protected TerminalMessagePushPublisher()
        {
        }

        public override string Name
        {
            get { return "Message"; }
        }

        public override string Namespace
        {
            get
            {
                return "Terminal";
            }
        }

        /// <summary>
        /// Pushes the event to a specified route
        /// </summary>
        /// <param name="message"></param>
        /// specified route
        public void PushTerminalMessage(TerminalMessageBag message, TerminalSession session, TerminalManager sender)
        {
            // Messages of sessions without a device are not pushed; in TerminalManager, a session
            // gets its Device only when it is promoted at login. The owner of the device becomes
            // the recipient.
            if (message != null && session.Device.HasValue)
            {
                // Trigger event
                base.TriggerMessageAvailable(new TerminalPushMessage(message, session.Device.Value.OwnerID, session.Device.Value.ID));
            }
        }
    }

    /// <summary>
    /// One Terminal session
    /// </summary>
    public class TerminalSession
    {
        long m_lngTerminalSessionID = 0;
        /// <summary>
        /// Messages in ID order with the oldest at index 0; the list is not synchronized itself, so
        /// callers lock the session object around access.
        /// </summary>
        List<TerminalMessageBag> m_listMsg = new List<TerminalMessageBag>();
        /// <summary>
        /// Maximum number of kept messages, enforced by m_TrashOld.
        /// </summary>
        int m_iLength = 0;
        /// <summary>
        /// Null until the session is promoted at login; the publisher skips sessions without it.
        /// </summary>
        DeviceBag? m_bagDevice = null;
        string m_strUsername = null;
        int[] m_arrAppIDs = null;
        
        // The connection
        string m_strConnectionProtocol = null;
        int m_iListenerPort = 0;
        string m_strListenerTransport = null;

        // When was the last time a terminal session 
        DateTime m_dtCreated = DateTime.UtcNow;
        /// <summary>
        /// Stays MinValue until the first message, then is set to the current UTC time on every
        /// add; the query filters and sorts in TerminalManager use it.
        /// </summary>
        DateTime m_dtLastUsed = DateTime.MinValue;

        /// <summary>
        /// Shared by all sessions; Interlocked.Increment makes the first ID 1, which is why lookups
        /// treat 0 as no session.
        /// </summary>
        static long m_iIdCounter = 0;


        /// <summary>
        /// Connections currently attached; AddConnection keeps each one at most once.
        /// </summary>
        List<NmeaConnection> m_listConn = new List<NmeaConnection>();

        /// <summary>
        /// Created lazily by LogMessage once a username is known, and kept from then on even if
        /// Username changes.
        /// </summary>
        private NLog.Logger m_nlog = null;

        public TerminalSession(int iLength)
        {
            m_iLength = iLength;

            // Create ID atomic
            m_lngTerminalSessionID = System.Threading.Interlocked.Increment(ref m_iIdCounter);

        }

        public void AddConnection(NmeaConnection conn)
        {
            // Removing first means that adding an existing connection again moves it to the end
            // instead of duplicating it, which also makes it the one GetConnection prefers.
            m_listConn.Remove(conn); // Remove previous
            m_listConn.Add(conn);
        }

        public void RemoveConnection(NmeaConnection conn)
        {
            m_listConn.Remove(conn);
        }

        public void RemoveAllConnections()
        {
            m_listConn.Clear();
        }

        /// <summary>
        /// Get the connection based on transport.
        /// </summary>
        /// <param name="strTransport">TCP/UDP/TLS/TDP/SMP</param>
        /// <returns></returns>
        public NmeaConnection GetConnection(string strTransport)
        {
            NmeaConnection connRet = null;
            foreach (NmeaConnection conn in m_listConn)
            {
                // The comparison ignores case, and the loop keeps overwriting, so the last match
                // in the list wins. Example: with TCP then UDP attached, a null transport returns
                // the UDP connection.
                if (String.IsNullOrEmpty(strTransport) || String.Compare(conn.Transport, strTransport, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    connRet = conn;
                }
            }
            return connRet;
        }

        public void DisconnectSession()
        {
            NmeaConnection[] arr = m_listConn.ToArray(); // Cloan since dispose 
            // triggers disconnect and removes item from orginal
            foreach (var item in arr)
            {
                item.Dispose();
            }
        }

        public IList<NmeaConnection> GetAllConnections()
        {
            // Returns the live list, not a copy, so callers must hold the session lock while using
            // it.
            return m_listConn;
        }

        public void AddMessage(TerminalMessageBag msg)
        {
            // The message is logged before it is stored; the trim afterwards also stamps LastUsed.
            LogMessage(msg);
            m_listMsg.Add(msg);
            m_TrashOld();
        }

        public void AddMessages(List<TerminalMessageBag> messages)
        {
            foreach (var message in messages)
            {
                LogMessage(message);
                m_listMsg.Add(message);
            }
            
            // Sorting by the global message ID places merged entries among the existing ones in
            // creation order before the oldest are trimmed. Example: capacity 100, 99 stored plus
            // 2 merged gives 101, so the entry with the lowest ID is removed.
            m_listMsg.Sort((left, right) => left.ID.CompareTo(right.ID));
            m_TrashOld();
        }

        public void LogMessage(TerminalMessageBag msg)
        {
            if (Username != null)
            {
                // The logger is named Terminal.<protocol>.<username> after the first message
                // logged; messages added while Username is null are not logged at all.
                if (m_nlog == null) m_nlog = NLog.LogManager.GetLogger("Terminal." + msg.Protocol + "." + Username);

                if (m_nlog != null && m_nlog.IsInfoEnabled)
                {
                    m_nlog.Info("({0}/{1}) {2}: {3}", msg.Address, msg.Transport, msg.Status, msg.DataString);
                }
            }
            
        }

        public void LogAllMessages()
        {
            foreach (var item in m_listMsg)
            {
                LogMessage(item);
            }
        }

        public TerminalMessageBag[] GetMessages()
        {
            // Returns a snapshot array, so callers may use it after releasing the session lock.
            return m_listMsg.ToArray();
        }


        /// <summary>
        /// All new message will remove old
        /// </summary>
        void m_TrashOld()
        {
            // LastUsed moves on every add, even when nothing is trimmed.
            m_dtLastUsed = DateTime.UtcNow;
            while (m_listMsg.Count > m_iLength)
            {
                m_listMsg.RemoveAt(0);
            }
        }


        public long ID
        {
            get { return m_lngTerminalSessionID; }
        }
        public DeviceBag? Device
        {
            get { return m_bagDevice; }
            set { m_bagDevice = value; }
        }
        public string Username
        {
            get { return m_strUsername; }
            set { m_strUsername = value; }
        }
        public string ConnectionProtocol
        {
            get { return m_strConnectionProtocol; }
            set { m_strConnectionProtocol = value; }
        }
        public int ListenerPort
        {
            get { return m_iListenerPort; }
            set { m_iListenerPort = value; }
        }
        public string ListenerTransport
        {
            get { return m_strListenerTransport; }
            set { m_strListenerTransport = value; }
        }

        public DateTime Created
        {
            get { return m_dtCreated; }
        }
        public DateTime LastUsed
        {
            get { return m_dtLastUsed; }
        }

        public int[] AppIDs
        {
            get { return m_arrAppIDs; }
            set { m_arrAppIDs = value; }
        }

        public bool IsMemberOfApp(int iAppID)
        {
            bool bRet = false;

            if(m_arrAppIDs != null)
            {
                // Stops at the first match; a null AppIDs array means the session belongs to no
                // app.
                for(int i =0;!bRet && i < m_arrAppIDs.Length;i++)
                {
                    bRet = iAppID == m_arrAppIDs[i];
                }
            }

            return bRet;
        }

        public TerminalSessionBag ToBag()
        {
            // Snapshot for callers that hold no session lock; the fields are read without locking.
            return new TerminalSessionBag(
                ID,
                m_bagDevice,
                m_strUsername,
                LastUsed,
                AppIDs,
                ConnectionProtocol,
                ListenerPort,
                ListenerTransport
                );


        }


        public override string ToString()
        {
            // Shows device ID 0 for a session that has no device.
            return String.Format("Session for {0}, DeviceID {1}", m_strUsername, m_bagDevice.HasValue ? m_bagDevice.Value.ID : 0);

        }
    }
}
