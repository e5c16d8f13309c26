using System;
using System.Net.Sockets;
using System.IO;
using System.Collections;
using Privitix.Nmea;
using Privitix.Geo;
using Privitix.DAO;
using Privitix.Directory;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Net.Tcp;
using Privitix.Profiling;
using Privitix.Message;

namespace WelmeRel.Online.Net
{
    /// <summary>
    /// Handles the protocol specific part. Works with messages (PropertyBags)
    /// </summary>
    public abstract class WelmeRelProtocol : Protocol
    {
        /// <summary>
        /// While this is true, any non-empty ID in an FRCMD or FRRET starts a caller-id login, so
        /// the IMEI and ESN checks below only run for empty IDs.
        /// </summary>
        static bool _bUseUnsafeIMEI = true;
        static NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();
            
        /// <summary>
        /// While set, every sentence except tunnel data goes to this command until it finishes or
        /// fails. An FRLIN abandons it.
        /// </summary>
        GateCmd _cmdExecuting = null;
        Version _verClient = null; //client version
        Version _verMaxServer = new Version(1, 1);  //max version
        string _strClientApplicationName = "Unknown";
        Parser _parser = new Parser();
        /// <summary>
        /// Altitude from the last valid GGA, used when parsing RMC, which carries no altitude of
        /// its own. It is 0 until a valid GGA arrives.
        /// </summary>
        double _dblAltitude = 0;
        /// <summary>
        /// Once any RMC has been seen, GGA only supplies altitude and no longer yields positions.
        /// </summary>
        bool _bRMCFound = false;
        bool _bCompactProtocol = false;
        /// <summary>
        /// Raw bytes of the last sentence received before a session existed. They are handed to
        /// UsePooledConnection at FRLIN login.
        /// </summary>
        byte[] _arrLastData = null; // last login statment: FRLIN or FRCID
        GateMessageWriter _gmWriter = null;
        ROUTE _route = null;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// 
        #region Constructor
        public WelmeRelProtocol(NmeaConnection conn) : base(conn)
        {
            _Setup();
        }
        public WelmeRelProtocol()
        {
            _Setup();
        }

        void _Setup()
        {
            // This runs from the base constructors, so an override of UseChecksum is called before
            // the subclass constructor body runs and must not depend on its fields.
            _parser.ChecksumMandatory = this.UseChecksum;
        }
        #endregion
        
        
        public static void ClearCache()
        {
        }

        public virtual Version ClientVersion
        {
            get { return _verClient; }
        }
        public override string ClientApplicationName
        {
            get { return _strClientApplicationName; }
        }

        public bool CompactProtocol
        {
            get { return _bCompactProtocol; }
        }

        /// <summary>
        /// After the first call the same writer instance is returned, reset for the new track
        /// point, so a caller must be done with it before the next call.
        /// </summary>
        public GateMessageWriter ReuseWriter(TrackPoint tp)
        {
            if (_gmWriter == null)
                _gmWriter = new GateMessageWriter(NmeaConnection.Device, tp);
            else
                _gmWriter.ReuseWriter(tp);
            return _gmWriter;
        }

        /// <summary>
        /// For example: $FRCMD,GET,23423414,mtk.PacketType=153,mtk.AltitudeSea=33
        /// </summary>
        /// <param name="cmd"></param>
        public GateMessageWriter ReuseWriter(CmdBase cmd, string strMessageNamespace)
        {
            // Any failure, including one already logged per parameter, surfaces as
            // GateCmdException.
            try
            {
                MessageNamespace msgNamespace = MessageNamespace.GetMessageNamespace(strMessageNamespace);
                MessageFieldReader mfReader = MessageFieldReader.GetReader();

                //Convert the FRPOS to a Geo::TrackPoint
                FRPOS frpos = new FRPOS(cmd.ToSentence(0));
                TrackPoint tp = frpos.TrackPoint;

                _gmWriter = ReuseWriter(tp);

                //Convert parameters to message fields
                //Command code, command, data id, and frpos is always the four first parameters                
                for (int i = 10; i < cmd.ParameterCount; i++)
                {
                    // Parameters below index 10 are not read as fields. Each later one is
                    // name=value; for example, "mtk.AltitudeSea=33" gives name "mtk.AltitudeSea"
                    // and value "33".
                    string strParameter = null;
                    try
                    {
                        strParameter = cmd.GetParameter(i);
                        if (!string.IsNullOrEmpty(strParameter))
                        {                                            
                            string[] arrName_Value = strParameter.Split('=');
                            // A bare name, or a value containing '=' (e.g. "a=b=c" gives 3 parts),
                            // is skipped without error.
                            if (arrName_Value.Length != 2)
                                continue;
                            //Get the message field
                            MessageField? mfield = mfReader.FindMessageField(arrName_Value[0].Trim(), msgNamespace);
                            // Names unknown in the namespace are skipped silently. Only lookup or
                            // conversion errors abort the command.
                            if (mfield != null && mfield.HasValue)
                            {
                                WelmeRel.Online.Message.GateMessageRecord mrecord = WelmeRel.Online.Message.GateMessageRecord.NewRecord(mfield.Value, FRVAL.ToValue(arrName_Value[1].Trim(), mfield.Value.FieldType));
                                _gmWriter.AddRecord(mrecord);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged with the offending parameter, then rethrown so the outer catch
                        // wraps it.
                        _nlog.ErrorException(string.Format("Error processing {0} in {1}", strParameter, cmd), ex);
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new GateCmdException("Could not parse command", ex);
            }

            return _gmWriter;
        }

        /// <summary>
        /// Convert from NMEA to Gate Protocol.
        /// </summary>
        /// <param name="arrData"></param>
        /// <param name="iStart"></param>
        /// <param name="iLength"></param>
        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            // A copy is made only when the range is not the whole array.
            byte[] arrSlice = arrData;
            if (iStart != 0 || iLength != arrData.Length)
            {
                arrSlice = new byte[iLength];
                Array.Copy(arrData, iStart, arrSlice, 0, iLength);
            }
            _parser.Write(arrSlice);
            Sentence nmeaSentence = null;
            // Drains every complete sentence now held by the parser, possibly none.
            while ((nmeaSentence = _parser.NextSentence()) != null)
            {
                // Only sentences received before a session exists are kept; the last one is what
                // pooled-connection lookup gets in _Login.
                if (NmeaConnection.Session == null)
                {
                    _arrLastData = nmeaSentence.ToByteArray(); //store from FRLIN messages                    
                }
                
                ToWelmeRel(nmeaSentence);
                // Handling a sentence can close the connection, so the remaining sentences are not
                // processed on a disposed connection.
                if (NmeaConnection == null || NmeaConnection.IsDisposed())
                    return;
            }
        }

        /// <summary>
        /// Convert from nmea to gatemessage and place message on the queue
        /// </summary>
        /// <param name="nmeaSentence"></param>
        protected void ToWelmeRel(Sentence nmeaSentence)
        {            
            if (nmeaSentence == null)
                return;
           
            #region Tunnel
            //Tunnel data directly on the other end. No message parsing needed (for performance reasons)
            if (nmeaSentence.GetCommand() == "$FRTUN" && nmeaSentence.FieldCount > 1)
            {
                // Tunnel payload in field 1 is forwarded raw and skips all command and login
                // handling. With no connected slave it is dropped.
                TryResolveSlaveClient();
                if (SlaveClient != null && SlaveClient.IsConnected)
                {
                    // Forwarded tunnel traffic counts as activity on the connection.
                    NmeaConnection.KeepAlive();
                    SlaveClient.SendData(nmeaSentence.GetBinaryField(1));
                }
                else
                {
                    //Do nothing, we just drop the data not important if no one is using it
                }
                return;
            }
            #endregion

            #region caller id
            Sentence frlinSentence = null; // the FRLIN message used for calling station auto login  via caller-id
            if (FRCMD.IsFRCMD(nmeaSentence) || FRRET.IsFRRET(nmeaSentence))
            {
                // Field 1 of FRCMD/FRRET carries the device ID used for caller-id login.
                string strID = nmeaSentence.GetField(1);
                IMEI? imei;
                bool bLogin = false;
                if (_bUseUnsafeIMEI && !string.IsNullOrEmpty(strID))
                {
                    bLogin = true;
                }
                else if (IMEI.TryParse(strID, out imei))
                {
                    bLogin = true;
                }
                else if (ESN.IsESN(strID))
                {
                    bLogin = true;
                }


                if (bLogin)
                {
                    // Caller-id login: an FRLIN is built from the ID and processed with bFRLIN
                    // false, so no FRSES is sent back.
                    _bCompactProtocol = true;
                    frlinSentence = new FRLIN("IMEI", strID, null).ToSentence();
                    _Login(frlinSentence, false);                    
                    TryResolveSlaveClient();

                    // For FRCMD the built FRLIN is kept, so pending commands are processed only
                    // after the incoming command, at the end of this method. For FRRET it is
                    // dropped.
                    if (FRCMD.IsFRCMD(nmeaSentence))
                    { 
                        //Wait until command is pending so that we do not process pending commands automatically
                    }
                    else
                        frlinSentence = null; // no command pending
                }
            }
            #endregion

            // Login may have failed and closed the connection.
            if (NmeaConnection == null || NmeaConnection.IsDisposed())
                return;
            //Command or Return sentence
            if (!FRCMD.IsFRCMD(nmeaSentence) && _cmdExecuting == null && ProcessPendingCommand(nmeaSentence))
            {
                // A non-FRCMD sentence with no command running was consumed by pending-command
                // handling, so nothing else sees it.
                return;
            } 


            // An FRLIN during a running command disposes that command and then goes to login
            // below.
            if (FRLIN.IsFRLIN(nmeaSentence) && _cmdExecuting != null)
            {
                _cmdExecuting.Dispose(); //fail
                _cmdExecuting = null;
            }


            // While a command runs, all sentences go to it. FRCMD, ROUTE and FRRET start new ones.
            if (_cmdExecuting != null || FRCMD.IsFRCMD(nmeaSentence) || ROUTE.IsROUTE(nmeaSentence) || FRRET.IsFRRET(nmeaSentence))
            {
                _ExecuteCmd(nmeaSentence);
            }
            else
            {
                // FRLIN logs in and gets FRSES. Any other sentence is ignored until a session
                // exists.
                if (FRLIN.IsFRLIN(nmeaSentence))
                {
                    _Login(nmeaSentence, true);
                }
                else if (NmeaConnection.Session != null)
                {
                    if (FRVER.IsFRVER(nmeaSentence))
                    {
                        //Client-Server Handshake!
                        _VersionHandshake(nmeaSentence);
                    }

                    #region Nmea to WelmeRelProtocol
                    else // Send as message
                    {
                        // Sentences yielding no track point are still routed raw below.
                        TrackPoint tp = _NmeaToTrackPoint(nmeaSentence);
                        if (tp != null)
                        {
                            GateMessageWriter writer = ReuseWriter(tp);
                            AddDefaultMessageFields(writer);
                            NmeaConnection.RouteGateMessage(writer);
                        }

                        //Also route the raw data if someone else is listening (since they might not understand the message format)
                        NmeaConnection.RouteSentence(nmeaSentence);
                    }
                    #endregion
                }
            }

            // Deferred until after the incoming FRCMD, so pending commands do not run ahead of it.
            if (frlinSentence != null)
            {
                ProcessPendingCommand(frlinSentence);
            }
        }

        /// <summary>
        /// For WinSock we want to encapsulate errors
        /// </summary>
        protected virtual bool EncapsulateErrors
        {
            get { return false; }
        }
        
        /// <summary>
        /// Use a queue for reading several commands in raw format such as GetStreamSession      
        /// </summary>
        /// <param name="nmeaSentence"></param>
        void _ExecuteCmd(Sentence nmeaSentence)
        {
            try
            {
                #region Create new CMD or End current cmd
                // A new FRCMD, ROUTE or FRRET disposes a running command without committing it.
                if (FRCMD.IsFRCMD(nmeaSentence) || ROUTE.IsROUTE(nmeaSentence) || FRRET.IsFRRET(nmeaSentence))
                {
                    if (_cmdExecuting != null)
                    {
                        _cmdExecuting.Dispose();
                        _cmdExecuting = null;
                    }
                }

                if (_cmdExecuting != null)
                {
                    _cmdExecuting.ProcessData(nmeaSentence);
                }
                else
                {
                    // ROUTE only records routing for the next command and is cleared when that
                    // command finishes or fails.
                    if (ROUTE.IsROUTE(nmeaSentence)) 
                    {
                        _route = new ROUTE(nmeaSentence);
                        return;
                    }
                    else if (FRCMD.IsFRCMD(nmeaSentence))
                    {
                        FRCMD frcmd = new FRCMD(nmeaSentence);
                        // _route is null when no ROUTE preceded this command.
                        _cmdExecuting = CmdFactory.GetSingleton().CreateGateCmd(NmeaConnection, frcmd, _route);
                        if (_cmdExecuting == null)
                        {
                            // Unsupported commands get an FRERR and leave no command state.
                            FRERR frerr = new FRERR(FRERR.NotSupported, frcmd.Command + " not supported");                            
                            _SendError(frcmd.Command, frerr);
                            return;
                        }
                        else
                        {
                            // Checked after creation because anonymous access is a property of the
                            // created command.
                            if (!_cmdExecuting.PermitAnonymousAccess && NmeaConnection.Session == null)
                            {
                                throw new AuthorizationException("An anonymous user has no right to execute " + _cmdExecuting.Name);
                            }
                            _cmdExecuting.Begin();
                        }                                                
                    }
                    else if (FRRET.IsFRRET(nmeaSentence))
                    {
                        FRRET frret = new FRRET(nmeaSentence);
                        _cmdExecuting = CmdFactory.GetSingleton().CreateGateCmd(NmeaConnection, frret, _route);
                        // An FRRET the factory does not map to a command is dropped without reply.
                        if (_cmdExecuting == null)
                        {
                            return;
                        }
                        else
                        {
                            _cmdExecuting.Begin();
                        }
                    }                    
                }
                #endregion

                OutgoingCmd outcmd = _cmdExecuting as OutgoingCmd;
                if (outcmd != null)
                {
                    // The ROUTE sentence, when present, becomes sentence 0 of an outgoing command,
                    // ahead of its first data sentence.
                    if (outcmd.GetSentence(0) == null && _route != null)
                    {
                        outcmd.AddSentence(_route.ToSentence());
                    }
                    outcmd.AddSentence(nmeaSentence);
                }

                // Runs only once the command has all its data. Otherwise it waits for further
                // sentences.
                if (_cmdExecuting != null && !_cmdExecuting.MoreDataNeeded)
                {
                    if (outcmd != null)
                    {
                        #region Queue support, outgoing commands are issued from command scheduler, user commands are asynchronous
                        // Outgoing commands are queued per client device instead of committed
                        // here, and only trusted connections may queue them.
                        if (outcmd != null && !NmeaConnection.TrustedConnection) //only trusted connections can queue messages 
                        {
                            throw new AuthorizationException(string.Format("{0} can only be executed by a trusted connection", outcmd));
                        }
                           

                        CmdQueue queue = CmdQueue.GetQueue(outcmd.ClientDeviceID);
                        // Application ID comes from ROUTE, else from the session; the system user
                        // keeps 0.
                        int iApplicationID = _route != null ? _route.ApplicationID : 0;
                        if (iApplicationID == 0 && Session.CurrentSession.User.Username != Privitix.Directory.User.SYSTEM_USERNAME)
                        {
                            iApplicationID = Session.CurrentSession.ApplicationID;
                        }
                        CmdQueueItem item = new CmdQueueItem(_cmdExecuting, iApplicationID);
                        bool bImmediateExecute = false;
                        try
                        {
                            bImmediateExecute = queue.QueueItem(this, item, outcmd.QueueExecuteMode, outcmd.RequiresAck, outcmd.ClientDeviceID, outcmd.ClientUserID, NmeaConnection.GateUser.ID);
                            outcmd.CmdQueueItemID = item.ID;
                        }
                        catch (QueueBusyException)
                        {
                            // Rethrown with item and queue in the message. The handler below maps
                            // it to CannotExecute.
                            throw new QueueBusyException(string.Format("Command is already executing. ITEM {0} QUEUE {1}", item, queue));
                        }
                        catch (Exception)
                        {
                            throw;
                        }

                        // An error set on the item by the queue must reach the client now.
                        if (item.Error != null)
                        { 
                            //some commands needs to respond directly before the queue or waiting can continue
                            throw item.Error;
                        }

                        // Not run immediately: DoNotCare triggers execution of new items,
                        // ForceAsync leaves it to the scheduler, and any other mode is reported as
                        // busy.
                        if (!bImmediateExecute)
                        {
                            //Queued...(never for system user)
                            outcmd.CommitAsync();

                            if (outcmd.QueueExecuteMode == QueueExecuteMode.DoNotCare)
                            {
                                CmdQueueManager.Manager.ExecuteNewItems();
                            }
                            else if (outcmd.QueueExecuteMode == QueueExecuteMode.ForceAsync)
                            {
                                //ok
                            }
                            else
                            {
                                throw new QueueBusyException("Command is already executing. (This should not happen)");
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // Non-outgoing commands commit synchronously, profiled as Namespace.Name.
                        Privitix.Profiling.ProfilerManager.Profile("Message", _cmdExecuting.Namespace + "." + _cmdExecuting.Name);
                        _cmdExecuting.Commit();
                    }
                    NmeaConnection.KeepAlive();
                }
            }
            catch (Exception ex)
            {
                #region Handle error
                // The direct protocol gets the exception unchanged, with no FRERR, rollback or
                // connection error from here.
                if (this is WelmeRelDirectProtocol)
                    throw;                
                
                OutgoingCmd outgoingCmd = _cmdExecuting as OutgoingCmd; 
                bool bThrow = false;
                // A command already marked IsError gets no second FRERR or rollback. Without a
                // running command only the connection error below is raised.
                if (_cmdExecuting != null && !_cmdExecuting.IsError)
                {
                    string frerrcode = null;
                    // MessageQueuedException maps to Pending only for outgoing commands; otherwise
                    // it is matched against the remaining cases.
                    if (ex is MessageQueuedException && outgoingCmd != null)
                    {
                        frerrcode = FRERR.Pending;
                    }
                    else if (ex is AuthorizationException)
                    { 
                        frerrcode = FRERR.NoRights;
                    }
                    else if (ex is NotSupportedException)
                    {
                        frerrcode = FRERR.NotSupported;
                    }
                    else if (ex is AuthenticationException)
                    { 
                        frerrcode = FRERR.LoginError;
                    }
                    else if (ex is BlockException || ex is NotFoundException || ex is Privitix.Message.QueueBusyException)
                    { 
                        frerrcode = FRERR.CannotExecute;
                    }
                    else if (ex is ConnectionException || ex is GateCmdException)
                    {
                        frerrcode = FRERR.CannotExecute;
                        _nlog.ErrorException(string.Format("Could not execute {0}", _cmdExecuting), ex); 
                    }
                    else
                    {
                        //Unknown fatal error. Throw up
                        frerrcode = FRERR.CannotExecute;
                        // Unknown exceptions are the only ones rethrown after the FRERR is sent
                        // and rollback attempted.
                        if (!(NmeaConnection is WelmeRelDirectConnection)) //Direct connection will log the error itself
                        {
                            _nlog.ErrorException(string.Format("Could not execute {0}", _cmdExecuting), ex);
                        }
                        bThrow = true;                        
                    }
                    
                    FRERR frerr = new FRERR(frerrcode, ex.Message);
                    _SendError(_cmdExecuting.Name, frerr);
                    
                    // Rollback failures are only logged, under the original exception's type name.
                    try
                    {
                        _cmdExecuting.Rollback();
                        _cmdExecuting.IsError = true;
                    }
                    catch (Exception ex2)
                    {
                        _nlog.ErrorException(ex.GetType().ToString(), ex2);
                    }

                    if (bThrow)
                    {
                        // Rethrowing skips TriggerConnectionError and the command cleanup after
                        // the catch.
                        throw;
                    }
                }

                NmeaConnection.TriggerConnectionError(ex);
                #endregion
            }

            // A finished or failed command is disposed and its ROUTE forgotten, so the next
            // command starts with no routing.
            if (_cmdExecuting != null &&  (!_cmdExecuting.MoreDataNeeded || _cmdExecuting.IsError))
            {
                _cmdExecuting.Dispose();
                _cmdExecuting = null;
                _route = null;
            }
            
        }

        void _SendError(string strName, FRERR frerr)
        {
            // Errors go out as a plain FRERR by default. With EncapsulateErrors they are wrapped
            // in an FRRET named after the command and sent as sentences 0 and 1.
            if (!EncapsulateErrors)
                TranslateToDevice(frerr.ToSentence());
            else
            {
                FRRET frret = new FRRET(strName, frerr);
                TranslateToDevice(frret.ToSentence(0));
                TranslateToDevice(frret.ToSentence(1));
            }
        }

        /// <summary>
        /// Parse GGA RMC FRPOS sentences to trackpoint
        /// </summary>
        /// <param name="nmeaSentence"></param>
        Privitix.Geo.TrackPoint _NmeaToTrackPoint(Sentence nmeaSentence)
        {
            Position pos = null;
            Velocity vel = null;
            DateTime utc = DateTime.UtcNow;
            
            TrackPoint tp = null;
            if (FRPOS.IsFRPOS(nmeaSentence))
            {
                FRPOS frpos = new FRPOS(nmeaSentence);
                // FRPOS is accepted only when its username matches the logged-in gate user. Others
                // give no track point.
                if (NmeaConnection.GateUser.Username == frpos.Username)
                {
                    pos = frpos.Position;
                    vel = frpos.Velocity;
                    utc = frpos.UTC;
                }
            }
            else if (RMC.IsRMC(nmeaSentence))
            {
                RMC rmc = new RMC(nmeaSentence, _dblAltitude);
                if (rmc.Valid)
                {
                    pos = rmc.Position;
                    vel = rmc.Velocity;
                    utc = rmc.UTC;
                }

                // Set even for an invalid RMC, so from then on GGA never supplies positions.
                _bRMCFound = true;
            }
            else if (GGA.IsGGA(nmeaSentence))
            {
                // GGA carries a time of day but no date, so it is built against the current UTC
                // date.
                GGA gga = new GGA(nmeaSentence, DateTime.UtcNow);
                if (gga.Valid)
                {
                    _dblAltitude = gga.Position.Altitude;
                }
                if (!_bRMCFound)
                {
                    // GGA positions are used only until an RMC arrives, and they have no velocity.
                    pos = gga.Position;
                    utc = Parser.CheckMidnightError(gga.UTC);
                }
            }

            // A position at exactly latitude 0 and longitude 0 counts as no fix. Latitude 0 with
            // longitude 5 still yields a track point.
            if (pos != null && (pos.Longitude != 0 || pos.Latitude != 0))
            {                
                tp = new TrackPoint(pos, vel, utc);
            }

            return tp;
        }

        /// <summary>
        /// Version handshake between client and server
        /// </summary>
        void _VersionHandshake(Sentence nmeaSentence)
        {
            FRVER frver = new FRVER(nmeaSentence);
            _verClient = frver.Version;
            _strClientApplicationName = frver.ApplicationName;
            _nlog.Info("From Client: {0} for {1}", frver, this);
            
            // Verify that the client and server is using compatible versions for the database.            
            Session s = NmeaConnection.Session;
            // Device ID and device name are written back only on the first handshake of a session
            // (DeviceID 0). Later handshakes only get the reply.
            if (s != null && s.DeviceID == 0)
            {
                s.DeviceID = NmeaConnection.Device.ID;
                s.Update();

                if (NmeaConnection.Device.DeviceName != this.ClientApplicationName)
                {
                    NmeaConnection.Device.DeviceName = this.ClientApplicationName; //try to update the device name
                    NmeaConnection.Device.Update();
                }
            }
            FRVER frverServer = new FRVER(_verMaxServer, "WelmeRel Server 3.0.0.2583");
            // The reply always carries the server maximum of 1.1, whatever version the client
            // sent.
            TranslateToDevice(frverServer.ToSentence());
        }

        /// <summary>
        /// Login from a client
        /// </summary>
        void _Login(Sentence nmeaSentence, bool bFRLIN)
        {            
            Sentence nmeaReply = null;
            string strDomain = null;
            string strUsername = null;
            string strPassword = null;
            bool bHandled = true;
            Exception error = null;
            if (FRLIN.IsFRLIN(nmeaSentence))
            {
                FRLIN frlin = new FRLIN(nmeaSentence);
                strDomain = frlin.Domain;
                strUsername = frlin.Username;
                strPassword = frlin.Password;

                WelmeRelTcpConnection gtconn = this.NmeaConnection as WelmeRelTcpConnection;
                // Before any session, a TCP connection may take over a pooled one for this user,
                // keyed by the last raw pre-session sentence. In that case there is no login and
                // no reply here.
                if (NmeaConnection.Session == null && gtconn != null)
                {
                    gtconn.FRLIN = frlin;
                    if (gtconn.UsePooledConnection(_arrLastData, strUsername))
                    {
                        return; // do not do anything (test, login has already been done)
                    }
                    else
                    {
                        gtconn.FRLIN = null;
                    }

                }
                
                if (_verClient == null)
                {
                    // A client that logs in before any FRVER is treated as version 1.0.
                    _verClient = new Version(1, 0);
                }

                try
                {
                    NmeaConnection.Login(strDomain, strUsername, strPassword);
                    // An FRLIN ApplicationID is applied only on trusted connections; 0 means none
                    // given.
                    if (NmeaConnection.TrustedConnection && frlin.ApplicationID != 0)
                    {
                        Session.CurrentSession.ApplicationID = frlin.ApplicationID;
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }
            else
            {
                // Anything other than FRLIN is ignored: no login, reply or error.
                bHandled = false; //Handle FRCID
            }

            #region Error handling and for FRLIN reply with FRSES
            if (bHandled)
            {
                if (error != null)
                {
                    // The device gets an AuthError FRERR before the exception propagates to the
                    // caller.
                    FRERR frerr = new FRERR("AuthError", error.Message);
                    nmeaReply = frerr.ToSentence();
                    NmeaConnection.ProtocolToDevice(nmeaReply.ToByteArray());
                    throw error;
                }

                if (NmeaConnection.Session != null)
                {
                    // Caller-id logins (bFRLIN false) get no FRSES reply.
                    if (bFRLIN)
                    {
                        //return session                    
                        FRSES frses = new FRSES(NmeaConnection.Session.ID.ToString());
                        nmeaReply = frses.ToSentence();
                        NmeaConnection.ProtocolToDevice(nmeaReply.ToByteArray());
                    }
                }
                else
                {
                    throw new InvalidOperationException("m_NmeaLogin() this should not happen");
                }
            }
            #endregion
        }

        //Override
        protected override MessageNamespace MessageNamespace
        {
            get { return MessageNamespace.GetMessageNamespace("WelmeRelDevice"); }
        }

        public override string StringID
        {
            get { return "WelmeRel"; }
        }

        protected virtual bool UseChecksum
        {
            get { return true; }
        }

        protected virtual bool ThrowCommandErrors
        {
            get { return false; }
        }

        /// <summary>
        /// Outgoing tunnel data uses the same layout as incoming tunnel data: FRTUN with the
        /// payload as binary field 1.
        /// </summary>
        public override void TunnelToDevice(byte[] arrData)
        {
            SentenceBuilder builder = new SentenceBuilder();
            builder.SetCommand("$FRTUN");
            builder.SetBinaryField(1, arrData);

            NmeaConnection.ProtocolToDevice(builder.ToByteArray());
        }

        public override void Dispose()
        {
            base.Dispose();
            // A command still running at dispose is disposed without commit or rollback.
            if (_cmdExecuting != null)
            {
                _cmdExecuting.Dispose();
                _cmdExecuting = null;
            }
        }
        
    }
}
