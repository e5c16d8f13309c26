namespace WelmeRel.Jalterex
{
    using System;
    using System.Text;
    using System.Timers;
    using System.Collections;
    using System.Collections.Generic;

    using NLog;

    using Privitix.Geo;
    using Privitix.Reflection;
    using Privitix.Nmea;
    using Privitix.Directory;
    using Privitix.Threading;
    using Privitix.Profiling;

    using WelmeRel.Online;
    using WelmeRel.Online.Directory;
    using WelmeRel.Online.Net;
    using WelmeRel.NmeaPipe;

    /// <summary>
    /// The Jalterex TCP protocol 
    /// http://www.jalterex.lt/index.php?action=media&id=697
    /// </summary>
    public class TelTcpProtocol : TelProtocol
    {
        /// <summary>
        /// Passed to every TryResolveSlaveClient call. Both filters start as empty arrays rather
        /// than null.
        /// </summary>
        private Dictionary<string, object> _SlaveSettings = new Dictionary<string, object>()
        {
            {"ACKFilter", new ushort[0]},
            {"FMBlackList", new ushort[0]}
        };

        /// <summary>
        /// Static, so one lock serializes Garmin queue access across all protocol instances. It
        /// guards _lstToGarmin between TunnelToDevice and _SendGarmin.
        /// </summary>
        static private object _GarminLock = new object();
        private TelTcpParser _tcpParser = null;
        private TelUdpParser _udpParser = null;
        private TelTcpParserEncrypted _tcpParserAES = null;

        /// <summary>
        /// Logged in?
        /// </summary>
        private bool _bLoggedInTCP = false;

        /// <summary>
        /// Logged in?
        /// </summary>
        private bool _bLoggedInUDP = false;

        /// <summary>
        /// True if parser is tcp, otherwize false(which is udp)
        /// </summary>
        private bool _bIsTcpParser = true;

        /// <summary>
        /// True if parser is tcp encrypted(i.e FM5400), otherwize false
        /// </summary>
        private bool _bIsTcpParserEncrypted = true;

        /// <summary>
        /// Queue messages to Garmin
        /// Do not send before the device has sent an ACK on a GPRS report
        /// </summary>
        private List<byte[]> _lstToGarmin = null;

        /// <summary>
        /// Ack is pending, meaning that we are processing a package from the device
        /// </summary>
        private bool _bAckPending = false;

        /// <summary>
        /// Time when the last FM was received
        /// </summary>
        private DateTime _dtLastFMRec = DateTime.MinValue;

        /// <summary>
        /// Check PropertyNameSpace when Session != null
        /// </summary>
        private bool _bCheckPropNS = true;

        /// <summary>
        /// Timer to disconnect a connection 2 seconds after an ACK
        /// </summary>
        private System.Threading.Timer _timer = null;

        /// <summary>
        /// The constructor of TelTcpProtocol
        /// 
        /// </summary>
        /// <param name="nmeaConn">Nmeaconnection</param>
        public TelTcpProtocol(NmeaConnection nmeaConn):base(nmeaConn)
        {
        }

        /// <summary>
        /// This method interprets received bytes from remote device
        /// and post tracking points.
        /// </summary>
        /// <param name="arrData">Data bytes array</param>
        /// <param name="iStart">Data start point</param>
        /// <param name="iLength">Data length</param>
        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            // If we have session and is not correct imei, skip to next parser
            // This means one parser per port
            if (_bLoggedInTCP || (NmeaConnection.Session==null && !TelUdpParser.IsUdpPackage(arrData)))
            {
                // Both parser flags start true, so before login each chunk goes to both the plain
                // and the encrypted TCP parser. The login in either one clears the other's flag.
                if (_bIsTcpParser)
                { 
                    _TranslateFromDeviceTCP(arrData);
                }

                if (_bIsTcpParserEncrypted)
                {
                    _TranslateFromDeviceTCPEncrypted(arrData);
                }
            }

            // A chunk with no session goes here only when its two-byte length prefix matches the
            // datagram size. The TCP branch above excludes exactly those chunks.
            if (_bLoggedInUDP || (NmeaConnection.Session==null && TelUdpParser.IsUdpPackage(arrData)))
            {
                _TranslateFromDeviceUDP(arrData);
            }
        }
        private void _TranslateFromDeviceTCPEncrypted(byte[] arrData)
        {
            TelTcpConnection tcp = NmeaConnection as TelTcpConnection;
            bool bJustRestarted = tcp!=null?tcp.IsJustRestarted: false;

            // The parser is recreated when the connection reports a restart. Any partially
            // buffered bytes from before the restart are dropped.
            if (_tcpParserAES == null | bJustRestarted) // Detect weird GSM connections
            {
                _tcpParserAES = new TelTcpParserEncrypted();
            }

            _tcpParserAES.Write(arrData);

            // Sent an ACK  
            bool bSentACK = false;

            // Set to true if data is sent to device, meaning it might need a IO element.
            bool bReceivedCodec12 = false;
            try
            {
                bool bLogin = false; 

                // Null until the parser holds enough bytes to read the IMEI, so login waits for
                // more data.
                string strIMEI = _tcpParserAES.IMEI;
 
                // We do not have any session yet, need to login
                if (NmeaConnection.Session == null && strIMEI != null)
                {
                    // If a pooled connection takes this data for the IMEI, nothing else happens on
                    // this call: no login, ACK, timer or pending command.
                    if (tcp != null && tcp.UsePooledConnection(arrData, strIMEI))
                    {
                        return;
                    }

                    NmeaConnection.Login("imei", _tcpParserAES.IMEI, null);
                    bLogin = true;
                    _bLoggedInTCP = true;
                    // From here on only the encrypted parser sees data from this connection.
                    _bIsTcpParserEncrypted = true;
                    _bIsTcpParser = false;
                }

                // There has been a successful login. Also true when time stamp contains zero bytes which might be due to a weak GSM connection/fast login/fast logout
                if (bLogin || bJustRestarted)
                {
                    // Login ACK frame. Only byte 7 differs from the NACK in the catch below, which
                    // sets it to 0x01.
                    byte[] arrPING = new byte[32];
                    arrPING[0] = 0x00;
                    arrPING[1] = 0x01;
                    arrPING[7] = 0x00;
                    NmeaConnection.ProtocolToDevice(arrPING);
                    NmeaConnection.KeepAlive();

                    bSentACK = true;
                    // Drop the buffered login bytes so they are not read as packets.
                    _tcpParserAES.Reset();
                    try
                    {
                        // While _bAckPending is true, TunnelToDevice queues Garmin data instead of
                        // sending it. The finally clears the flag even if resolving throws.
                        _bAckPending = true;
                        TryResolveSlaveClient(_SlaveSettings);
                    }
                    finally
                    {
                        _bAckPending = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure during login or restart ACK sends the NACK variant and rethrows to
                // the caller.
                byte[] arrNACK = new byte[32];
                arrNACK[0] = 0x00;
                arrNACK[1] = 0x01;
                arrNACK[7] = 0x01;
                NmeaConnection.ProtocolToDevice(arrNACK);
                throw;
            }

            /*
             *  Call BlockToDevice to buffer new packages that should not be ACK:ed before we are done 
             * processing the current package.
             */
            try
            {
                // BlockToDevice makes the connection buffer outgoing data until this packet is
                // processed. The finally below always clears it, even on exceptions.
                if (tcp != null) tcp.BlockToDevice = true; 
                _bAckPending = true;
                // Packets are only read when a GateUser exists. Otherwise the bytes stay buffered
                // in the parser until a later call.
                if (NmeaConnection.GateUser != null)
                {
                    // Reported on every chunk with a GateUser, not only at login.
                    NmeaConnection.TriggerConnectionInfo(this, String.Format("AES details for device with IMEI = {0}, IV = {1}, TestVector = {2}", _tcpParserAES.IMEI, BitConverter.ToString(_tcpParserAES.IV).Replace("-", ""), BitConverter.ToString(_tcpParserAES.TestVector).Replace("-", "")));

                    List<TelPacket> lstPackets = new List<TelPacket>();
                    TelPacket p = null;
                    while ((p = _tcpParserAES.NextPacket()) != null)
                    {
                        lstPackets.Add(p);
                    }

                    //Sort packets, but only in time order as the device is sending them reversed order
                    lstPackets.Sort(delegate(TelPacket x, TelPacket y)
                    {
                        int iRet = 0;
                        if (x.TrackPoint != null && y.TrackPoint != null)
                        {
                            iRet = x.TrackPoint.UTC.CompareTo(y.TrackPoint.UTC);
                        }
                        return iRet;
                    });

                    // Send all points from NmeaConnection
                    foreach (TelPacket tel in lstPackets)
                    {
                        // Every delivered packet sets bReceivedCodec12, whatever its codec.
                        // BlockToDevice is released after the first one.
                        ToWelmeRel(tel.TrackPoint, tel.Status);
                        bReceivedCodec12 = true;
                        if (tcp != null) tcp.BlockToDevice = false;

                    }

                    // If data is sent to device, restart and let it first send eventual map-matched points
                    if (bReceivedCodec12)
                    {
                        int iPacketCount = _tcpParserAES.PacketCount;
                        // Sent once per chunk after any packet was delivered. It uses the same
                        // layout as the login ACK.
                        byte[] arrAnswer = new byte[32];
                        arrAnswer[0] = 0x00;
                        arrAnswer[1] = 0x01;
                        arrAnswer[7] = 0x00;
                        NmeaConnection.ProtocolToDevice(arrAnswer);
                    }
                    // Ping connection if nothing was sent, will disconnect if we receive ping
                    else if (_tcpParserAES.CanBeDisconnected)
                    {
                        // Sent only when nothing was delivered and the parser reports the link can
                        // be disconnected.
                        byte[] arrAnswer = new byte[16];
                        arrAnswer[0] = 0x0C;
                        NmeaConnection.ProtocolToDevice(arrAnswer);
                    }
                }
            }
            finally
            {
                _bAckPending = false;
                if (tcp != null) tcp.BlockToDevice = false;
            }


            // Do not send queued commands, if we sent a IO element
            bool bBlock = tcp!=null?tcp.FlushBlock(): false;
            // Queued Garmin messages go out only after BlockToDevice and _bAckPending have been
            // cleared.
            _SendGarmin();

            // Slave datapoint differently regarding of device protocol
            if (SlaveClient != null && SlaveClient.IsConnected)
            {
                SlaveClient.Ping();
                SlaveClient.KeepAlive();
            }

            // If we have received codec 12, an answer is probably awaiting, otherwize processed command might send 
            // additional points which are proccessed outside TranslateFromDevice method and are sent with the next received 
            // tracking point.
            if (!bBlock && (bReceivedCodec12 | bSentACK))
            {
                // "report" when packets were delivered, "login" when only the login ACK was sent.
                // Skipped when FlushBlock reports a block.
                ProcessPendingCommand(bReceivedCodec12 ? "report" : "login");
            }

            // Disconnect automatically after 2000 ms
            if (bSentACK)
            {
                // Due time 2000 ms and period -1, so it fires once, about 2 s after each login or
                // restart ACK.
                _timer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTimerElapsed), null, 2000, -1);
            }
        }

        /// <summary>
        ///  Used for disconnecting a connection after a timeout
        /// </summary>
        /// <param name="oParameter">Not used</param>
        protected virtual void OnTimerElapsed(object oParameter)
        {
            // Runs on a thread-pool thread, where an unhandled exception would end the process.
            // Send errors are therefore logged and not rethrown.
            try
            {
                try
                {
                    byte[] arrDisconnect = new byte[16];
                    arrDisconnect[0] = 0x88;
                    NmeaConnection.ProtocolToDevice(arrDisconnect);
                }
                catch (Exception err)
                {
                    LogManager.GetCurrentClassLogger().ErrorException(String.Format("Jalterex OnTimerElapsed error: {0}", err.Message), err);
                }
            }
            finally
            {
                // Disposed in every case, so each timer fires at most once.
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void _TranslateFromDeviceTCP(byte[] arrData)
        {
            // Created once and kept across chunks, also after restarts, so partial data carries
            // over between calls.
            if (_tcpParser == null) _tcpParser = new TelTcpParser();
            _tcpParser.Write(arrData);

            bool bProcessed = false;
            bool bLogin = false;
            bool bIOPackage = false;
            bool bGarmin = false;
            string strOriginalSmsMessage = null;
            TelTcpConnection tcp = NmeaConnection as TelTcpConnection;
            try
            {
                // We do not have any session yet, need to login
                if (NmeaConnection.Session == null && _tcpParser.IMEI != null)
                {
                    // A pooled connection takes over: no login, ACK or pending command on this
                    // call.
                    if (tcp != null && tcp.UsePooledConnection(arrData, _tcpParser.IMEI))
                    {   
                        return;
                    }

                    NmeaConnection.Login("imei", _tcpParser.IMEI, null);
                    bLogin = true;
                    _bLoggedInTCP = true;
                    _bIsTcpParser = true;
                    _bIsTcpParserEncrypted = false;
                }

                // There has been a successful login. Also true if device was reset due to late response to codec 12
                bool bJustRestarted = tcp != null ? tcp.IsJustRestarted: false;
                if (bLogin | bJustRestarted)
                {
                    // A single 0x01 byte accepts the login. The NACK in the catch is a single 0x00
                    // byte.
                    byte[] arrPING = new byte[] { 0x01 };
                    NmeaConnection.ProtocolToDevice(arrPING);
                    NmeaConnection.KeepAlive();
                    // Set at login so the 4-byte count reply below is sent, and pending commands
                    // run as "login", even when no packets follow.
                    bIOPackage = true;
                    // Discard the login bytes before packets are read.
                    _tcpParser.Reset();
                    try
                    {
                        _bAckPending = true;
                        TryResolveSlaveClient(_SlaveSettings);
                    }
                    finally
                    {
                        _bAckPending = false;
                    }
                }
            }
            catch (Exception)
            {
                byte[] arrNACK = new byte[1];
                NmeaConnection.ProtocolToDevice(arrNACK);
                throw;
            }

            // Read once per protocol instance after a session exists. Later changes to the device
            // definition are not picked up.
            if (_bCheckPropNS && NmeaConnection.Session != null)
            {
                TelDeviceDefinition device = NmeaConnection.Device.DeviceDefinition as TelDeviceDefinition;
                // If the definition is not a TelDeviceDefinition, the namespace stays as it was
                // and the check is still turned off.
                if (device != null) _tcpParser.PropertyNamespace = device.PropertyNamespace;
                _bCheckPropNS = false;
            }

            /*
             *  Call BlockToDevice to buffer new packages that should not be ACK:ed before we are done 
             * processing the current package.
             */
            
            try
            {
                if (tcp != null) tcp.BlockToDevice = true; 
                _bAckPending = true;
                if (NmeaConnection.GateUser != null)
                {
                    List<TelPacket> lstPackets = new List<TelPacket>();
                    // Only FMB920 definitions switch the parser from its default decoding.
                    if (NmeaConnection.Device != null && NmeaConnection.Device.DeviceDefinition != null && NmeaConnection.Device.DeviceDefinition is FMB920DeviceDefinition)
                    {
                        _tcpParser.UsedDeviceDef = DeviceDefEnum.FMB920;
                    }

                    TelPacket p = null;
                    while ((p = _tcpParser.NextPacket()) != null)
                    {
                        lstPackets.Add(p);
                    }

                    //Sort packets, but only in time order as the device is sending them reversed order
                    lstPackets.Sort(delegate(TelPacket x, TelPacket y)
                    {
                        int iRet = 0; 
                        if (x.TrackPoint != null && y.TrackPoint != null)
                        {
                            iRet = x.TrackPoint.UTC.CompareTo(y.TrackPoint.UTC);
                        }
                       return iRet;
                    });
                    // Send all points from NmeaConnection
                    foreach (TelPacket tel in lstPackets)
                    {
                        // If the response of a command, filter away all but the command
                        if (tel is TelPacketCodec12 && ((TelPacketCodec12)tel).IsCommand)
                        {
                            // The last OriginalSMS seen in this chunk is later used as the
                            // pending-command key, replacing "report" or "login".
                            if (tel.Status.ContainsKey("OriginalSMS")) strOriginalSmsMessage = (string)tel.Status["OriginalSMS"];

                            // Assumes NmeaConnection.Device and its TrackPoint are non-null.
                            TrackPoint tp = NmeaConnection.Device.TrackPoint;
                            TrackPoint tpNow = new TrackPoint(tp.Position, 
                                                              tp.Velocity, 
                                                              tp.UTC != DateTime.MinValue ? tp.UTC : DateTime.UtcNow, 
                                                              false);

                            ToWelmeRel(tpNow, tel.Status);
                        }
                        else if (tel is TelPacketCodec10 || (tel is TelPacketCodec12 && ((TelPacketCodec12)tel).IsGarmin))
                        {
                            // Setting bGarmin makes the method return before pending commands run,
                            // unless an OriginalSMS was also seen.
                            bGarmin = true;
                            TryResolveSlaveClient(_SlaveSettings);
                            if (SlaveClient != null && SlaveClient.IsConnected)
                            {
                                if (tel is TelPacketCodec10)
                                {
                                    TelPacketCodec10 p10 = (TelPacketCodec10)tel;
                                    SlaveClient.SendData(p10.Data);
                                }
                                else if (tel is TelPacketCodec12)
                                {
                                    TelPacketCodec12 p12 = (TelPacketCodec12)tel;
                                    if (p12.ErrorCode == 0)
                                    {
                                        SlaveClient.SendData(p12.Data);
                                    }
                                    else
                                    {
                                        // Only error codes 0x01 and 0x05 have a hint. All others
                                        // are reported as "Undocumented".
                                        string strHint = "Undocumented";
                                        switch (p12.ErrorCode)
                                        {
                                            case 0x01: strHint = "Is the Garmin PND powered off?"; break;
                                            case 0x05: strHint = "Malformed Garmin data sent by server"; break;
                                        }
                                        NmeaConnection.TriggerConnectionInfo(this, String.Format("Garmin Link Error. ErrorCode: {0} Error: {1}", p12.ErrorCode, strHint));
                                    }
                                }
                            }
                            else
                            {
                                string strUserName = (NmeaConnection != null && NmeaConnection.GateUser != null) ? NmeaConnection.GateUser.Username : "-";
                                NmeaConnection.TriggerConnectionInfo(this, String.Format("Unable to resolve slave client for user '{0}'.", strUserName));
                            }
                        }
                        else if ((tel is TelPacketCodec12 && ((TelPacketCodec12)tel).IsDDD))
                        {
                            TrackPoint tp = NmeaConnection.Device.TrackPoint;
                            TrackPoint tpNow = new TrackPoint(tp.Position,
                                                              tp.Velocity,
                                                              tp.UTC != DateTime.MinValue ? tp.UTC : DateTime.UtcNow,
                                                              false);
                            ToWelmeRel(tpNow, tel.Status);
                        }
                        else if (tel is TelPacketCodec8 && NmeaConnection.Session != null && NmeaConnection.Device != null)
                        {
                            // Each 1-Wire sensor is mapped to a status name. Sensors that cannot
                            // be mapped are reported as errors and left out of the status.
                            foreach (KeyValuePair<string, double> kvp in tel.OneWire)
                            {
                                string resolvedName = NmeaConnection.Device.ResolveOneWire(kvp.Key);
                                string strError = string.Empty;
                                if (!String.IsNullOrEmpty(resolvedName))
                                {
                                    tel.Status.Add(resolvedName, kvp.Value);
                                }
                                else
                                {
                                    strError = String.Format("Sensor ID {0} username {1} was not parsed, all variables are in use.", kvp.Key, NmeaConnection.GateUser.Username);
                                }
                                if (!string.IsNullOrEmpty(strError))
                                {
                                    // To send a log message to help troubleshoot
                                    NmeaConnection.TriggerConnectionError(new DeviceNotFoundException(strError));
                                    LogManager.GetCurrentClassLogger().Error(strError);
                                }
                            }

                            ToWelmeRel(tel.TrackPoint, tel.Status);
                        }
                        else
                        {
                            // Normal tracking report
                            ToWelmeRel(tel.TrackPoint, tel.Status);
                        }

                        // bProcessed selects "report" over "login" for pending commands. Codec 12
                        // packets do not set bIOPackage, so no count reply is sent for them alone.
                        bProcessed = true;

                        // Never ack here, the device will hang otherwise
                        if (!(tel.Codec == TelCodec.Codec12) )
                            bIOPackage = true;
                    }

                    // If data is sent to device, restart and let it first send eventual map-matched points
                    if (bIOPackage)
                    {
                        if (tcp != null) tcp.BlockToDevice = false;
                        // The parser's packet count is sent big-endian. For example, 3 packets
                        // gives 00 00 00 03.
                        int iPacketCount = _tcpParser.PacketCount;
                        byte[] arrAnswer = new byte[4];
                        arrAnswer[0] = (byte)((iPacketCount >> 24) & 0x000000FF);
                        arrAnswer[1] = (byte)((iPacketCount >> 16) & 0x000000FF);
                        arrAnswer[2] = (byte)((iPacketCount >> 8) & 0x000000FF);
                        arrAnswer[3] = (byte)((iPacketCount >> 0) & 0x000000FF);
                        NmeaConnection.ProtocolToDevice(arrAnswer);
                    }
                }
            }
            finally
            {
                _bAckPending = false;
                if (tcp != null) tcp.BlockToDevice = false; 
            }


            // Do not send queued commands if we sent a IO element or something is to be sent to the device 
            bool bBlock = tcp!=null?tcp.FlushBlock(): false;
            _SendGarmin();

            // Slave datapoint differently regarding of device protocol
            if (SlaveClient != null && SlaveClient.IsConnected)
            {
                SlaveClient.Ping();
                SlaveClient.KeepAlive();
            }

            // If we have received codec 12, an answer is probably awaiting, otherwize processed command might send 
            // additional points which are proccessed outside TranslateFromDevice method and are sent with the next received 
            // tracking point.
            if (strOriginalSmsMessage != null)
            {
                // An OriginalSMS takes precedence over both the Garmin early return and the
                // FlushBlock result.
                ProcessPendingCommand(strOriginalSmsMessage);
            }
            else if(bGarmin)
            {
                // Garmin traffic never triggers pending commands here.
                return;    
            }
            else if (!bBlock && bProcessed | bIOPackage)
            {
                // The condition reads as !bBlock && (bProcessed | bIOPackage), because | binds
                // tighter than &&.
                ProcessPendingCommand(bProcessed ? "report" : "login");
            }
        }

        private void _SendGarmin()
        {
            // Initialized outside the lock. ProtocolToDevice is called while holding the static
            // lock, so sends on other connections wait.
            if (_lstToGarmin == null) _lstToGarmin = new List<byte[]>();
            using (TimedLock.Lock(_GarminLock, "Send Garmin"))
            {
                foreach (byte[] arr in _lstToGarmin)
                {
                    NmeaConnection.ProtocolToDevice(arr);
                }
                // Cleared only after every message was sent. If a send throws, the whole queue
                // stays, including messages already sent.
                _lstToGarmin.Clear();
            }
        }

        private void _TranslateFromDeviceUDP(byte[] arrData)
        {
            if (_udpParser == null) _udpParser = new TelUdpParser();

            // Each datagram replaces the parser buffer; nothing carries over from the previous
            // one.
            _udpParser.Write(arrData);
            List<TelPacket> lstPackets = new List<TelPacket>();

            // Login runs on every datagram, using whatever IMEI this datagram's header gave.
            NmeaConnection.Login("imei", _udpParser.IMEI, null);
            _bLoggedInUDP = true;

            if (_bCheckPropNS && NmeaConnection.Session != null)
            {
                TelDeviceDefinition device = NmeaConnection.Device.DeviceDefinition as TelDeviceDefinition;
                if (device != null) _udpParser.PropertyNamespace = device.PropertyNamespace;
                _bCheckPropNS = false;
            }
            try
            {
                if (NmeaConnection.Device != null && NmeaConnection.Device.DeviceDefinition != null && NmeaConnection.Device.DeviceDefinition is FMB920DeviceDefinition)
                {
                    _udpParser.UsedDeviceDef = DeviceDefEnum.FMB920;
                }

                TelPacket p = null;
                while ((p = _udpParser.NextPacket()) != null)
                {
                    lstPackets.Add(p);
                }
            }
            catch (Exception err)
            {
                // With a session, the error is reported and every packet parsed from this datagram
                // is dropped. Without one, the exception propagates.
                if (NmeaConnection.Session != null)
                {
                    NmeaConnection.TriggerConnectionError(err);
                    NmeaConnection.TriggerConnectionInfo(this, String.Format("Using first {0} packets", lstPackets.Count));
                    ProfilerManager.ProfileErrorWithFileLog("Jalterex UDP " + err.Message);
                    lstPackets.Clear();
                }
                else throw;
            }

            //Sort packets, but only in time order as the device is sending them reversed order
            lstPackets.Sort(delegate(TelPacket x, TelPacket y)
            {
                // No null check, so every UDP packet must carry a TrackPoint.
                return (x.TrackPoint.UTC.CompareTo(y.TrackPoint.UTC));
            });

            bool bProcessed = false;
            foreach (TelPacket tel in lstPackets)
            {
                ToWelmeRel(tel.TrackPoint, tel.Status);
                bProcessed = true;
            }
            // The ACK goes out after delivery and depends only on the parsed header, even when no
            // records were processed.
            byte[] arrCodec8Ack = _udpParser.GetACK();
            if (arrCodec8Ack != null)
            {
                NmeaConnection.ProtocolToDevice(arrCodec8Ack);
            }

            // Pending commands run only when at least one record was delivered.
            if (bProcessed) ProcessPendingCommand("report");
        }

        public override void TunnelToDevice(byte[] arrData)
        {
            TelTcpConnection tcp = NmeaConnection as TelTcpConnection;
            // A pooled connection does not tunnel; it disconnects the slave client instead.
            if (tcp != null && tcp.IsPooled)
            {
                if (SlaveClient != null)
                {
                    SlaveClient.Disconnect();
                }
            }
            else
            {
                if (_lstToGarmin == null) _lstToGarmin = new List<byte[]>();

                // Assumes NmeaConnection.Device is non-null.
                DeviceDefinition devDef = NmeaConnection.Device.DeviceDefinition;
                TelCodec codec = TelCodec.Codec12;
                // FM4100 devices get codec 10 frames; every other definition gets codec 12.
                if (devDef is FM4100DeviceDefinition)
                {
                    codec = TelCodec.Codec10;
                }

                TelBuilder tb = new TelBuilder(TelBuilderDirection.Out, codec, arrData);
                byte[] arrMessage = tb.ToByteArray();
                using (TimedLock.Lock(_GarminLock, "Tunnel Garmin"))
                {
                    _lstToGarmin.Add(arrMessage);
                }

                // This is an ugly solution, but we will not change it until we get a new hardware for testing, as we cannot fix
                // this in the monitor since the actual block does not happen in the monitor but in Telcel.dll.
                // This might to changed when you remove Telcel.dll as they way the block is done now is the cause of the no spec answer.
                // Currently when TranslateFromDevice is executed the monitor is waiting for the block to be fetched by this method.
                // Otherwize when it has been fetched, the current state of the monitor will block execute the GetPendingCommand method 
                // which we will take advantage of below. 
                if (!_bAckPending)
                {
                    // Sent at once only outside packet processing. Otherwise the queue is flushed
                    // by _SendGarmin after the current packet is handled.
                    _SendGarmin();
                }
            }
        }

        /// <summary>
        /// An empty array throws IndexOutOfRangeException. Data that is not ASCII is returned
        /// unchanged and unwrapped.
        /// </summary>
        public static byte[] WrapGprsCommand(byte[] arrData)
        {
            byte[] data = arrData;

            // Fix so that \r\n also can be sent from proposal commands that are typed by the user
            bool bZeroDelim = (arrData[arrData.Length - 1] == 0);
            // A trailing zero byte is left out of the ASCII check, and the data is then wrapped as
            // is, zero included.
            if (IsASCII(arrData, bZeroDelim ? arrData.Length - 1 : arrData.Length))
            {
                byte[] modifiedData = arrData;
                if (bZeroDelim)
                {
                }
                else
                {
                    // No zero delim, client always added \r\n. Server can send \r\n to codec 12 so these are just string replacenents
                    string strCommand = Encoding.ASCII.GetString(arrData);
                    // Turns the typed four-character text \r\n into CR LF. For example, the 10
                    // typed characters getver\r\n become the 8 bytes getver+CR+LF.
                    strCommand = strCommand.Replace(@"\r\n", "\r\n");

                    // add \r\n unless already in there, command might contains \r or \n which makes the command fail later
                    if (strCommand.Length < 2 || strCommand.Substring(strCommand.Length - 2, 2) != "\r\n")
                    {
                        strCommand += "\r\n";
                    }

                    modifiedData = Encoding.ASCII.GetBytes(strCommand);
                }

                TelBuilder tb = new TelBuilder(TelBuilderDirection.Command, TelCodec.Codec12, modifiedData);
                data = tb.ToByteArray();
            }
            return data;
        }
    }
}
