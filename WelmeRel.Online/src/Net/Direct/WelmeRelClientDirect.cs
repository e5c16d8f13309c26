using System;
using Privitix.Message;
using WelmeRel.Client;
using System.Collections.Generic;
using WelmeRel.Online.Message;
using Privitix.Directory;
using NLog;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using Privitix.Nmea.Command;
using Privitix.Profiling;
using Privitix.DAO;

namespace WelmeRel.Online.Net.Direct
{
    /// <summary>
    /// In-process client: sends commands and raw data to the server as a user or device, switching
    /// the session so each call runs as the connection's identity.
    /// </summary>
    public class WelmeRelClientDirect
    {
        #region Member variables (private)
        WelmeRelDirectConnection _connCmd = null;
        GateUser _gUser = null;
        WelmeRel.Online.Directory.Device _dev = null;
        DirectConnection _connRaw = null;
        Session _sessImperson = null;
        #endregion

        /// <summary>
        /// Executes a FRCMD command to the server and returns the response.
        /// </summary>
        /// <param name="cmd">FRCMD containing the command to send</param>
        /// <param name="response">GenericCmd containing the parsed request from the server or null if the server didn't response.</param>
        public static void Execute(FRCMD cmd, out GenericCmd response)
        {
            WelmeRelClientDirect gClient = new WelmeRelClientDirect();
            // The current session's user must be a GateUser, or the cast gives null and Connect
            // throws ArgumentNullException.
            gClient.Connect(Session.CurrentSession.User as GateUser);
            try
            {
                response = gClient.CmdToServer(cmd);
            }
            finally
            {
                // Disconnect always runs, so the command connection is disposed even when the
                // command fails.
                gClient.Disconnect();
            }
        }

        /// <summary>
        /// Executes a FRCMD command to the server without returning a result.
        /// </summary>
        /// <param name="cmd">FRCMD containing the command to send</param>
        public static void Execute(FRCMD cmd)
        {
            WelmeRelClientDirect gClient = new WelmeRelClientDirect();
            gClient.Connect(Session.CurrentSession.User as GateUser);
            try
            {
                gClient.CmdToServer(cmd);
            }
            finally
            {
                gClient.Disconnect();
            }
        }

        #region Public instance methods
        /// <summary>
        /// Connects to the server using user
        /// </summary>
        /// <param name="gUser"></param>
        public virtual void Connect(GateUser gUser)
        {
            if (gUser == null) throw new ArgumentNullException("WelmeRelClientDirect.Connect() GateUser argument may not be null");
            // Only the current user, or the system user on anyone's behalf, may connect as a given
            // user.
            if (Session.CurrentSession.UserID != gUser.ID)
            {
                // ok if the system user is the one creating authentication
                if (Session.CurrentSession.User.Username == User.SYSTEM_USERNAME)
                {
                }
                else
                {
                    throw new AuthorizationException(
                        String.Format("You cannot login as new user using {1}. Login user: {0}, CurrentSession user {2}", 
                        gUser, nameof(WelmeRelClientDirect), Session.CurrentSession.User));
                }
            }
            _gUser = gUser;

            // The caller's session is stored so _EndImpersonate can restore it after each call.
            _sessImperson = Session.CurrentSession;
        }
        /// <summary>
        /// Connects to the server using device
        /// </summary>
        /// <param name="dev"></param>
        public virtual void Connect(WelmeRel.Online.Directory.Device dev)
        {
            Connect(dev, null);
        }

        /// <summary>
        /// Connects to the server using device with a master connection (used internally).
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="masterConn"></param>
        public virtual void Connect(WelmeRel.Online.Directory.Device dev, NmeaConnection masterConn)
        {
            if (dev == null)
            {
                throw new ArgumentNullException("dev may not be null in call to WelmeRelClientDirect.Connect()");
            }
            // Connecting as a device requires owning it, unless the caller is the system user.
            if (Session.CurrentSession.UserID != dev.DeviceOwnerID)
            {
                // ok if the system user is the one creating authentication
                if (Session.CurrentSession.User.Username == User.SYSTEM_USERNAME)
                {
                }
                else
                {
                    throw new AuthorizationException(
                        String.Format("You cannot login as new device owner using {1}. Device owner: {0}, CurrentSession user {2}",
                        dev.DeviceOwner, nameof(WelmeRelClientDirect), Session.CurrentSession.User));
                }
            }
            _sessImperson = Session.CurrentSession;

            GateApplication gateApp = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

            // Get an already connect connection, or create a new one and connect
            this._connRaw = gateApp.GetOutgoingConnection(dev, TransportConst.DIRECT, null) as DirectConnection;

            // No existing connection, make ourselves the 'real' device
            if (this._connRaw == null && masterConn != null)
            {
                DirectListener listener = gateApp.GetListener(dev.ProtocolID, TransportConst.DIRECT) as DirectListener;
                if (listener != null)
                {
                    this._connRaw = listener.CreateDirectConnection();
                    listener.StartDirectConnection(this._connRaw);
                }
            }

            try
            {
                // Runs as the raw connection's session, if it has one, so login and event wiring
                // happen in that context.
                _StartImpersonate();
                if (this._connRaw != null)
                {
                    if (masterConn != null)
                    {
                        this._connRaw.MasterConnection = masterConn;
                    }
                    if (this._connRaw.Session == null)
                    {
                        // Login happens only when there is no session yet, so a connection that is
                        // already logged in keeps its identity.
                        this._connRaw.Login(dev);
                    }

                    this._connRaw.RawDataToDevice += new NmeaConnection.RawDataToDeviceHandler(_conn_RawDataToDevice);
                    this._connRaw.Disconnected += new NmeaConnection.DisconnectedHandler(_connRaw_Disconnected);
                }
                else
                {
                    throw new NotSupportedException(String.Format("Listener not found for Device '{0}' Protocol '{1}' Transport '{2}'. Is it enabled?", dev, dev.ProtocolID, TransportConst.DIRECT));
                }
            }
            finally
            {
                // Always restores the caller's session, even when the listener is missing and this
                // throws.
                _EndImpersonate();
            }
            // Set only on success, so IsConnected stays false after a failed device connect.
            this._dev = dev;
        }

        /// <summary>
        /// If the raw connection drops, this client tears itself down; the IsConnected check keeps
        /// it from running twice.
        /// </summary>
        void _connRaw_Disconnected(NmeaConnection nmeaConn)
        {
            if (IsConnected)
            {
                Disconnect();
            }
        }

        void masterConn_PooledDisconnect(NmeaConnection nmeaConn)
        {
            if (IsConnected)
            {
                Disconnect();
            }
        }

        #region Internal instance methods (private)
        private void _StartImpersonate()
        {
            // Without a raw session, the current session is left untouched.
            if (this._connRaw != null && this._connRaw.Session != null)
            {
                Session.EndSessionRoundTrip();
                Session.StartSessionRoundTrip(this._connRaw != null ? this._connRaw.Session : null);
            }
        }

        private void _EndImpersonate()
        {
            Session.EndSessionRoundTrip();
            Session.StartSessionRoundTrip(_sessImperson);
        }
        #endregion
        /// <summary>
        /// Returns true when connected to server
        /// </summary>
        public virtual bool IsConnected
        {
            get
            {
                // True after a successful Connect by user or device, even when no raw connection
                // exists.
                return (_gUser != null || _dev != null);
            }
        }
        /// <summary>
        /// Disconnect from the server
        /// </summary>
        public virtual void Disconnect()
        {
            if (_connCmd != null)
            {
                _connCmd.Dispose();
                _connCmd = null;
            }
            if (_connRaw != null)
            {
                // Handlers are detached before Dispose so a Disconnected event raised during
                // disposal does not call back into this client.
                _connRaw.RawDataToDevice -= new NmeaConnection.RawDataToDeviceHandler(_conn_RawDataToDevice);
                _connRaw.Disconnected -= new NmeaConnection.DisconnectedHandler(_connRaw_Disconnected);
                _connRaw.Dispose();
                _connRaw = null;
            }

            _gUser = null;
            _dev = null;

            _sessImperson = null;

            // The profile is ended only when a round-trip pool is active.
            if (DAOFactory.RoundTripPoolID != 0)
            {
                ProfilerManager.EndProfile("Message");
            }
        }

        /// <summary>
        /// Initialize the direct client.
        /// </summary>
        public virtual void Initialize()
        {
            if (_connRaw != null) _connRaw.Initialize();
        }

        /// <summary>
        /// Event that occur when the server sends data to the client.
        /// </summary>
        public event ReceiveDataHandle ReceiveData;

        /// <summary>
        /// Delegate for 
        /// </summary>
        /// <param name="gClient"></param>
        /// <param name="arrData"></param>
        public delegate void ReceiveDataHandle(WelmeRelClientDirect gClient, Byte[] arrData);

        /// <summary>
        /// Send data to the server.
        /// </summary>
        /// <param name="arrData">The data to send</param>
        /// <exception cref="NotSupportedException">If the listener isn't configured</exception>
        /// <exception cref="InvalidOperationException">If the client isn't connected</exception>
        public virtual void SendData(Byte[] arrData)
        {
            // No raw connection means either a user-only connect or a missing listener; the
            // exception type tells them apart.
            if (_connRaw == null)
            {
                if (IsConnected)
                {
                    throw new NotSupportedException(String.Format("Listener not found for Device '{0}' Protocol '{1}' Transport '{2}'. Is it enabled?", _dev, _dev != null ? _dev.ProtocolID : "null", TransportConst.DIRECT));
                }
                else
                {
                    throw new InvalidOperationException("Not connected. Please call Conenct() first");
                }
            }

            try
            {
                _StartImpersonate();
                _connRaw.DeviceToProtocol(arrData);
            }
            finally
            {
                _EndImpersonate();
            }
        }

        private void _conn_RawDataToDevice(NmeaConnection nmeaConn, Byte[] arrData)
        {
            // The handler runs in the caller's session, not the device's; the device session is
            // restored afterwards.
            if (ReceiveData != null)
            {
                try
                {
                    _EndImpersonate();
                    
                    ReceiveData(this, arrData);
                }
                finally
                {
                    _StartImpersonate();
                }
            }
        }
        #region Link-Alive methods

        /// <summary>
        /// Link-Alive
        /// </summary>
        public virtual void KeepAlive()
        {
            // Throws NullReferenceException when connected only as a user, since there is no raw
            // connection.
            _connRaw.KeepAlive();
        }

        #endregion

        #region FRCMD handling

        /// <summary>
        /// Sends a command to the current server session and gets a response.
        /// <example>
        /// To get the version and start time of WelmeRel Server the following code can be used.<br/>
        /// WelmeRelClientTCP client = new WelmeRelClientTCP();<br/>
        /// client.ConnectAnonymous("localhost", 5050); // or where ever WelmeRel may be running<br/>
        /// <br/>
        /// FRCMD req = new FRCMD("WelmeRel", "Directory", "Get");<br/>
        /// req["CMDType"] = "getwelmerelserver";<br/>
        /// FRCMD res = client.CmdToServer(req);<br/>
        /// if (res.Name == "Result") {<br/>
        /// &#160;&#160;&#160;client.SystemUserData["DIRServerProductVersion"] = res["ServerProductVersion"];<br/>
        /// &#160;&#160;&#160;client.SystemUserData["DIRServerProductStart"] = res["ServerProductStart"];<br/>
        /// }<br/>
        /// </example>
        ///  </summary>
        /// <param name="cmd">Command to send</param>
        /// <returns>The result containing raw sentences</returns>
        public virtual GenericCmd CmdToServer(FRCMD cmd)
        {
            if (cmd == null) throw new ArgumentNullException("Argument cmd may not be null. WelmeRelClientDirect.CmdToServer()");
            
            GenericCmd genRet = null;
            try
            {
                _StartImpersonate();
                // The command connection is created once per client and reused by later commands.
                if (_connCmd == null)
                {
                    // The listener is looked up by the full type name of WelmeRelDirectListener.
                    WelmeRelDirectListener listener = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetListener(typeof(WelmeRelDirectListener).ToString()) as WelmeRelDirectListener;
                    if (listener == null) throw new NotSupportedException("WelmeRelDirectListener not found");

                    _connCmd = listener.CreateDirectConnection() as WelmeRelDirectConnection;
                    if (_connCmd == null) throw new ArgumentNullException("CreateDirectConnection() returned null");

                    // A slave client passes its master and protocol ID on, so commands act for the
                    // same device.
                    if (this._connRaw != null && this._connRaw.MasterConnection != null)
                    {
                        _connCmd.MasterConnection = this._connRaw.MasterConnection;
                        _connCmd.SlaveProtocolID = this._connRaw.Protocol.StringID;
                    }
                    if (_gUser != null) _connCmd.Login(_gUser);
                    else 
                        if (_dev != null) _connCmd.Login(_dev);
                    
                    // Keeps the caller's application ID on the session the command connection
                    // created.
                    Session.CurrentSession.ApplicationID = _sessImperson.ApplicationID;
                }
                Parser nmeaParser = new Parser();
                CmdParser cmdParser = new CmdParser();

                FRERR errServer = null;
                // A handler is attached for this call only and removed once the command has been
                // sent.
                NmeaConnection.RawDataToDeviceHandler rawHandler = (NmeaConnection conn, Byte[] arrData) =>
                {
                    nmeaParser.Write(arrData);
                    Sentence sentence = null;
                    // A single write can hold several sentences, so the parser is drained until it
                    // returns null.
                    while ((sentence = nmeaParser.NextSentence()) != null)
                    {
                        if (FRERR.IsFRERR(sentence))
                        {
                            errServer = new FRERR(sentence);
                        }
                        else
                        {
                            cmdParser.WriteSentence(sentence);
                        }
                    }
                };
                _connCmd.RawDataToDevice += rawHandler;
                cmdParser.GenericCmdFound += (CmdParser cmdParserEv, GenericCmd genRetEv) =>
                {
                    genRet = genRetEv;
                };

                int i = 0;
                Sentence sentCmd = null;
                // Sends sentences 0, 1, 2 … until ToSentence returns null; responses arrive in the
                // handlers during these calls.
                try
                {
                    while ((sentCmd = cmd.ToSentence(i)) != null)
                    {
                        _connCmd.DeviceToProtocol(sentCmd.ToByteArray());
                        i++;
                    }
                }
                finally
                {
                    _connCmd.RawDataToDevice -= rawHandler;
                }
                // A server error takes priority over a missing response.
                if (errServer != null) throw new WelmeRel.Client.GateCommandException(errServer.Code, errServer.Message);
                if (genRet == null) throw new ArgumentException(String.Format("Command {0} gave no response", (object)cmd));
            }
            finally
            {
                _EndImpersonate();
            }
            
            return genRet;
        }

        #endregion

        #region Link-Alive
        /// <summary>
        /// Link-Alive
        /// </summary>
        public virtual void Ping()
        {
            if (_connRaw != null)
            {
                _connRaw.Ping();
            }
        }
        #endregion
        #region Configure
        /// <summary>
        /// Send "SET" text command to interface
        /// </summary>
        public virtual void Configure(Dictionary<string, object> settings)
        {
            if (_connRaw != null)
            {
                _connRaw.Configure(settings);
            }
        }

        #endregion
        #region WelmeRelDirectConnection
        public void RouteMessage(GateMessageWriter gateMessageWriter)
        {
            // Throws when there is no raw connection.
            _connRaw.RouteGateMessage(gateMessageWriter);
        }
        #endregion

        #endregion
    }
}
