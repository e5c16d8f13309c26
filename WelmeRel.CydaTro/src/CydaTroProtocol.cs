  /*
   * Turns raw bytes and SMS texts from CydaTro units into track points and status values, and
   * wraps tunnelled Garmin data so it can be sent to the unit. Incoming bytes go to a binary
   * parser, an ASCII parser and an Iridium check in turn. The first kind that is recognised
   * switches the other paths off for the rest of the connection. Acks, sync echoes and queued
   * Garmin packets go back to the unit through ProtocolToDevice. Before a session exists, the
   * first message with a unit ID can be handed, with the bytes buffered behind it, to a pooled
   * connection. Login resolves a partial IMEI to a stored device, and once a session appears a
   * filter marks report IDs 180 to 182 for saving.
   */
  using System;
  using System.Collections.Generic;
  using System.Text;
  using Privitix.Message;
  using Privitix.Geo;
  using Privitix.Directory;
  using WelmeRel.Online.Message;
  using WelmeRel.Online.Net;
  using WelmeRel.Online.Directory;
  using NLog;

  namespace WelmeRel.CydaTro
  {
    /// <summary>
    /// Driver for CydaTro units. One instance serves one connection and settles on binary, ASCII or
    /// Iridium from the first recognised message; each path turns the other two off for good.
    /// </summary>
    public class CydaTroProtocol : WelmeRel.Online.Net.Protocol
    {
      private static NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();
      /// <summary>
      /// Each parser keeps partial input between calls, so both are reset when the connection
      /// reports a restart.
      /// </summary>
      private CydaTroParser _asciiParser = new CydaTroParser();
      private CydaTroBinaryParser _binParser = new CydaTroBinaryParser();
      /// <summary>
      /// All three flags start true so that the first data is offered to every path. Each path that
      /// recognises a message clears the others, and nothing sets them back to true.
      /// </summary>
      private bool _bUseBinaryParser = true;
      private bool _bUseAsciiParser = true;
      private bool _bUseIridium = true;
      /// <summary>
      /// Wrapped Garmin packets wait here, and _SendGarmin sends them one at a time.
      /// </summary>
      private List<byte[]> _lstToGarmin = new List<byte[]>();
      /// <summary>
      /// Time of the last Garmin packet sent that has had no SNDGA response yet. MinValue means
      /// none is outstanding, so the next packet may go at once.
      /// </summary>
      private DateTime _dtLastGarminWithoutSNDGA = DateTime.MinValue;

      /// <summary>
      /// Appended to SMS text before ASCII parsing, because CydaTroSentence ends a sentence at CR
      /// LF.
      /// </summary>
      static private byte[] _arrCrLf = new byte[] { 13, 10 };

      // Tells if we should parse input as ASCII, or binary formatted sentences.
      public bool IsBinaryProtocol
      {
        get
        {
          // True only once ASCII has been ruled out and binary has not. While the format is
          // undecided, both IsBinaryProtocol and IsAsciiProtocol are false.
          return(_bUseBinaryParser && !_bUseAsciiParser);
        }
      }
      public bool IsAsciiProtocol
      {
        get
        {
          return (_bUseAsciiParser && !_bUseBinaryParser);
        }
      }

      /// <summary>
      /// Holds the device found by _FindFullImei, which looks it up only while it is still new.
      /// </summary>
      private Device _devAuth = new Device();
      /// <summary>
      /// Outgoing field name checked by the save filter. It stays null until _SetupSaveCrashReport
      /// finds a MessageID or ReportID mapping.
      /// </summary>
      private string _strReportIdField = null;
      
      public CydaTroProtocol(NmeaConnection conn) : base(conn)
      {
      }
    
      /// <summary>
      /// SMS path: logs in by the sender's number, then either converts an SMS report directly or
      /// parses the text as one ASCII sentence and hands it to the ASCII path.
      /// </summary>
      public override void TranslateFromDevice(Privitix.Message.ProviderMessage msg)
      {
        NmeaConnection.Login("MSISDN", msg.ClientAddress, null);
      
        // Check if this message is an SmsReport
        if (CydaTroSmsReport.IsSmsReport(msg.Message))
        {
          ProcessPendingCommand(msg.Message);

          CydaTroSmsReport smsRep = new CydaTroSmsReport(msg.Message);
          ToWelmeRel(smsRep.TrackPoint, smsRep.Status);
        }
        else
        {
          // Create a CydaTroParser to turn this into AtResponse
          _asciiParser.Reset();
          _asciiParser.Write(msg.ToByteArray());
          _asciiParser.Write(_arrCrLf); // Since msg did not contain CRLF.

          // Only the first sentence is used. A text that does not parse as a sentence is dropped
          // after the parser is cleared.
          CydaTroSentence ackSns = _asciiParser.NextSentence() as CydaTroSentence;
          if (ackSns == null)
          {
            _asciiParser.Reset();
            return;
          }
          // The pending command is handled here, which is why the ASCII path skips it when the
          // transport is sms.
          ProcessPendingCommand(ackSns);
          
          // Reset before re-feeding, so the sentence bytes are not parsed on top of what was
          // written above.
          _asciiParser.Reset();
          _FromDeviceAscii(ackSns.ToByteArray(), 0, ackSns.ToByteArray().Length);
        }
      }
    
      // Called when data arrives from device.
      public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
      {
        // Check if we just restarted - the connection will help us
        CydaTroTcpConnection sptThis = NmeaConnection as CydaTroTcpConnection;
        // On restart both parsers are cleared, so bytes from the old link are not joined to new
        // data.
        if((sptThis != null) && sptThis.IsJustRestarted)
        {
          // Reset our internal parsers to make sure no data is hanging around in the buffer.
          _binParser.Reset();
          _asciiParser.Reset();
        }

        // Order matters. A binary message found here clears the ASCII flag, so _FromDeviceAscii
        // then skips the same chunk. Until a format is known, each chunk is fed to both parsers
        // and to the Iridium check.
        _FromDeviceBinary(arrData, iStart, iLength);
        _FromDeviceAscii(arrData, iStart, iLength);
        _FromIridium(arrData);

        // Call Ping and KeepAlive on SlaveClient to keep it alive if it is connected
        if ((SlaveClient != null) && SlaveClient.IsConnected)
        {
          SlaveClient.Ping();
          SlaveClient.KeepAlive();
        }
      }

      public bool CanBePooled
      {
        get
        {
          // False once an Iridium report has cleared both parser flags.
          return(_bUseBinaryParser || _bUseAsciiParser);
        }
      }

      private void _FromIridium(byte[] arrData)
      {
        if(_bUseIridium)
        {
          // Iridium is checked on the whole array, ignoring iStart and iLength, and the login uses
          // the report's IMEI.
          if(IridiumReport.IsIridiumReport(arrData))
          {
            _bUseAsciiParser = false;
            _bUseBinaryParser = false;
            IridiumReport iRep = new IridiumReport(arrData);
            NmeaConnection.Login("imei", iRep.IMEI, null);
            ToWelmeRel(iRep.TrackPoint, iRep.Status);
          }
        }
      }

      private void _FromDeviceBinary(byte[] arrData, int iStart, int iLength)
      {
        if(_bUseBinaryParser)
        {
          CydaTroTcpConnection sptThis = NmeaConnection as CydaTroTcpConnection;
          _binParser.Write(arrData);
          CydaTroBinaryBase binBase = null;
          // Each complete message is handled in full, including its ack and a Garmin send attempt,
          // before the next one is taken from the parser.
          while((binBase = _binParser.NextMessage()) != null)
          {
            _bUseAsciiParser = false; // Since we got a binary message, we are using binary protocol.
            _bUseIridium = false; // Since we got a binary message, we also know that we are not dealing with Iridium.
            if(NmeaConnection.Session == null)
            {
              // Without a session, the message and the bytes still buffered behind it are offered
              // to a pooled connection keyed by IMEI. If it accepts, it owns them and this loop
              // stops.
              if((sptThis != null) && sptThis.UsePooledConnection(_Merge(binBase.ToByteArray(), _binParser.PeekBuffer()), binBase.IMEI))
              {
                // PooledConnection will now own this and possible following data, so we return.
                return;
              }
            }

            // Block the connection to the Device since we are sending data from here.
            IBlockToDevice btd = NmeaConnection as IBlockToDevice;
            // Output to the device is blocked while the message is handled and released before the
            // ack. FlushToDevice then sends what was held.
            btd.BlockToDevice = true;

            if(binBase.IMEI != null)
              _Authenticate(binBase.IMEI); // Make sure we are authenticated.

            // Cleared for AT responses and error messages, which get no ack.
            bool bNeedsAck = true; // Since a normal AtResponse wont need an Ack, we have to be able to skip this.

            // Resolve the one wire temperature sensors into status variables
            if(NmeaConnection.Session != null && binBase.OneWire != null)
            {
              // All four Connected flags start false and are set true only for sensors that
              // resolve to a status variable.
              binBase.Status["Sensor1Temperature_Connected"] = false;
              binBase.Status["Sensor2Temperature_Connected"] = false;
              binBase.Status["Sensor3Temperature_Connected"] = false;
              binBase.Status["Sensor4Temperature_Connected"] = false;
              
              foreach(KeyValuePair<string, double> kvp in binBase.OneWire)
              {
                string strValue = NmeaConnection.Device.ResolveOneWire(kvp.Key);
                string strError = null;
                if(!string.IsNullOrEmpty(strValue))
                {
                  Double temp = kvp.Value;
                  // Readings are 16-bit two's complement tenths. For example, 65286 is above
                  // 32768, so it becomes 65286 - 65536 = -250 and is stored as -25.0, while 250 is
                  // stored as 25.0.
                  if(temp > 32768)
                  {
                    temp = temp - 65536;
                  }
                  binBase.Status.Add(strValue, temp / 10.0);
                  binBase.Status[strValue + "_Connected"] = true;
                }
                else
                {
                  // A sensor that does not resolve raises a connection error and is logged, but
                  // the other sensors and the message are still handled.
                  strError = String.Format("Sensor ID {0} username {1} was not parsed, all variables are in use.",
                    kvp.Key,NmeaConnection.GateUser.Username);
                }
                if(strError != null)
                {
                  NmeaConnection.TriggerConnectionError(new WelmeRel.Online.DeviceNotFoundException(strError));
                  _nlog.Error(strError);
                }
              }
            }

            // Each type check is a separate if, so a message that is an instance of several of
            // these types passes through every matching block.
            if((binBase as CydaTroBinaryATResponse) != null)
            {
              CydaTroSentence ackSns = ((CydaTroBinaryATResponse)binBase).AsciiSentence;
              // Do not handle AckSns here for SNDGA
              if (ackSns.GetCommand() != "SNDGA" || _lstToGarmin.Count == 0)
              {
                ProcessPendingCommand(ackSns);
              }
              NmeaConnection.KeepAlive();
              if (ackSns.GetCommand() == "SNDGA")
              {
                // The device answered, so the next queued Garmin packet may be sent
                _dtLastGarminWithoutSNDGA = DateTime.MinValue;
              }
              bNeedsAck = false;
            }

            if((binBase as CydaTroBinaryHeartbeat) != null)
            {
              ProcessPendingCommand(binBase as CydaTroBinaryHeartbeat);
              NmeaConnection.KeepAlive();
            }

            if((binBase as CydaTroBinaryText) != null || (binBase as CydaTroBinaryReportMSG) != null)
            {
              ProcessPendingCommand(binBase);
              TrackPoint trackPoint = binBase.TrackPoint;
              // With no fix, the gate user's last position is reused with the message time. It
              // counts as valid when the message time minus that point's time is under 300 s, so
              // 200 s gives valid and 400 s gives invalid.
              if(TrackPoint.IsNullOrEmpty(trackPoint))
              {
                trackPoint = NmeaConnection.GateUser.TrackPoint;
                TimeSpan diff = binBase.TrackPoint.UTC - trackPoint.UTC;
                bool bValid = diff.TotalSeconds < 300;
                trackPoint = new TrackPoint(trackPoint.Position, trackPoint.Velocity, binBase.TrackPoint.UTC, bValid);
              }
              ToWelmeRel(trackPoint, binBase.Status);
            }

            if((binBase as CydaTroBinaryReport) != null)
            {
              ProcessPendingCommand(binBase);
              // Status values are added by the device definition only when it is an
              // IntelliTracDeviceDefinition. Otherwise the status is passed on as the message
              // built it.
              IntelliTracDeviceDefinition def = NmeaConnection.Device.DeviceDefinition as IntelliTracDeviceDefinition;
              if(def != null)
              {
                def.AddStatusMessages(binBase, binBase.Status);
              }

              _ToWelmeRel_CheckHarshSignals(binBase.TrackPoint, binBase.Status);
            }

            CydaTroBinaryGarminFMI garminFmi = binBase as CydaTroBinaryGarminFMI;
            if(garminFmi != null)
            {
              ProcessPendingCommand(garminFmi);
              // Garmin data reaches the slave client only over tcp or udp, as set by
              // TryResolveSlaveClient. Otherwise the error is logged, and the message is still
              // acked.
              TryResolveSlaveClient();
              if ((SlaveClient != null) && SlaveClient.IsConnected)
              {
                SlaveClient.SendData(garminFmi.GarminData);
              }
              else
              {
                string strUsername = (NmeaConnection != null && NmeaConnection.GateUser != null) ? NmeaConnection.GateUser.Username : "-";
                _nlog.Error("Unable to resolve slave client for user '{0}'.", strUsername);
              }
              NmeaConnection.KeepAlive();
            }

            CydaTroBinaryError errMsg = binBase as CydaTroBinaryError;
            if (errMsg != null)
            {
              ProcessPendingCommand(errMsg);
              bNeedsAck = false;
              NmeaConnection.KeepAlive();
            }
            
            btd.BlockToDevice = false;

            if(bNeedsAck) // An AtResponse for example does not need to be acked.
            {
              // Acknowledge the data
              CydaTroBinaryAck ack = new CydaTroBinaryAck(binBase.TransactionID, true);
              NmeaConnection.ProtocolToDevice(ack.ToByteArray());
            }

            btd.FlushToDevice();

            // Runs after every message, so a queued Garmin packet goes out as soon as the 30 s
            // wait or an SNDGA response allows.
            _SendGarmin();
          }
        }
      }

      /// <summary>
      /// Joins two arrays, e.g. 3 bytes and 2 bytes give a new 5-byte array. When the second is
      /// null or empty, the first array itself is returned.
      /// </summary>
      private byte[] _Merge(byte[] arrOne, byte[] arrTwo)
      {
        byte[] arrRetVal = null;
        if(arrTwo == null || arrTwo.Length == 0)
        {
          arrRetVal = arrOne;
        }
        else
        {
          arrRetVal = new byte[arrOne.Length + arrTwo.Length];
          for(int i = 0; i < arrOne.Length; i++)
          {
            arrRetVal[i] = arrOne[i];
          }
          for(int i = 0; i < arrTwo.Length; i++)
          {
            arrRetVal[arrOne.Length + i] = arrTwo[i];
          }
        }
        return arrRetVal;
      }

      private void _SendGarmin()
      {
        // The list is locked because TunnelToDevice adds to it, and both TunnelToDevice and the
        // receive path call this method.
        using(Privitix.Threading.TimedLock tlGarmin = Privitix.Threading.TimedLock.Lock(_lstToGarmin))
        {
          if (_lstToGarmin.Count > 0)
          {
            // Sends at most one packet per call, and only when 30 s have passed since the last
            // unanswered send. With MinValue the difference is far above 30 s, so the packet goes
            // at once.
            if ((DateTime.UtcNow - _dtLastGarminWithoutSNDGA).TotalSeconds >= 30)
            {
              byte[] cmd = _lstToGarmin[0];
              _lstToGarmin.RemoveAt(0);
              NmeaConnection.ProtocolToDevice(cmd);
              _dtLastGarminWithoutSNDGA = DateTime.UtcNow;
            }
          }
        }
      }

      private void _FromDeviceAscii(byte[] arrData, int iStart, int iLength)
      {
        if(_bUseAsciiParser)
        {
          CydaTroTcpConnection sptThis = NmeaConnection as CydaTroTcpConnection;

          //Check for sync messages, not decodable by SentenceParser
          if(CydaTroSyncMessage.IsSyncMessage(arrData))
          {
            _bUseBinaryParser = false;
            _bUseIridium = false;
            CydaTroSyncMessage sync = new CydaTroSyncMessage(arrData);
            if(NmeaConnection.Session == null)
            {
              if(sptThis != null)
              {
                // Leftover bytes are merged behind the sync message for the pooled connection. The
                // full unit ID is tried first, then its last 8 characters, e.g. "ABCDEFGHIJ" and
                // then "CDEFGHIJ".
                byte[] arrLeftOver = _asciiParser.ReadBuffer();
                byte[] arr = _Merge(sync.ToByteArray(), arrLeftOver);
                string strMsgImei = sync.UnitID;
                if(sptThis.UsePooledConnection(arr, strMsgImei))
                {
                  return;
                }
                else if(strMsgImei.Length > 8)
                {
                  if(sptThis.UsePooledConnection(arr, strMsgImei.Substring(strMsgImei.Length - 8, 8)))
                  {
                    return;
                  }
                }
                // If no pooled connection took over, the leftover bytes are written back to the
                // parser.
                _asciiParser.Write(arrLeftOver);
              }
            }
            _Authenticate(sync.UnitID);
            NmeaConnection.KeepAlive();
            // The sync bytes are echoed back unchanged as the acknowledgement.
            NmeaConnection.ProtocolToDevice(arrData); // Acknowledge sync data
            ProcessPendingCommand(sync);
            _bUseBinaryParser = false;
            _bUseIridium = false;
          }
          else
          {
            // First we have to write the data to the parser
            _asciiParser.Write(arrData, iStart, iLength);

            // Then we must read one command at the time from the parser and see what we have got.
            CydaTroSentence sns = null;
            // The device definition is looked up once per call, at the first sentence, after any
            // authentication for it has run.
            IntelliTracDeviceDefinition def = null;
            while((sns = _asciiParser.NextSentence() as CydaTroSentence) != null)
            {
              _bUseBinaryParser = false; // Since we got an ASCII message, we also know that we are not using the binary.
              _bUseIridium = false; // Since we got an ASCII message, we also know that we are not dealing with Iridium.
              CydaTroRP rpObj = null;

              // Only $RP sentences carry a unit ID here, so only they can hand over to a pooled
              // connection and trigger login.
              if(CydaTroRP.IsRP(sns))
              {
                rpObj = new CydaTroRP(sns);
                if(NmeaConnection.Session == null)
                {
                  if(sptThis != null)
                  {
                    byte[] arrLeftOver = _asciiParser.ReadBuffer();
                    byte[] arr = _Merge(rpObj.ToByteArray(), arrLeftOver);
                    string strMsgImei = rpObj.UnitID;
                    if(sptThis.UsePooledConnection(arr, strMsgImei))
                    {
                      return;
                    }
                    else if(strMsgImei.Length > 8)
                    {
                      if(sptThis.UsePooledConnection(arr, strMsgImei.Substring(strMsgImei.Length - 8, 8)))
                      {
                        return;
                      }
                    }
                    _asciiParser.Write(arrLeftOver);
                  }
                }
                _Authenticate(rpObj.UnitID);
              }

              // Over SMS the pending command has already been processed
              if (NmeaConnection.Transport != "sms")
              {
                ProcessPendingCommand(sns);
              }

              if(def == null)
              {
                def = NmeaConnection.Device.DeviceDefinition as IntelliTracDeviceDefinition;
              }

              Dictionary<string, object> dicStatus = new Dictionary<string, object>();
              TrackPoint tp = null;
              if(rpObj != null)
              {
                if(def != null)
                {
                  def.AddStatusMessages(rpObj, dicStatus);
                }
                tp = rpObj.TrackPoint;
              }
              else
              {
                if(def != null)
                {
                  // Non-$RP sentences get their track point, if any, from the definition's custom
                  // parsing. Without a definition, tp stays null.
                  tp = def.ProcessCustomSentence(sns, dicStatus);
                }
              }

              if(NmeaConnection.Device != null && rpObj != null)
              {
                // Unlike the binary path, ASCII one-wire values are only divided by ten, with no
                // sign conversion and no Connected flags.
                foreach(KeyValuePair<string, double> kvp in rpObj.OneWire)
                {
                  string strValue = NmeaConnection.Device.ResolveOneWire(kvp.Key);
                  string strError = null;
                  if(!string.IsNullOrEmpty(strValue))
                  {
                    dicStatus.Add(strValue, kvp.Value / 10.0);
                  }
                  else
                  {
                    strError = String.Format("Sensor ID {0} username {1} was not parsed, all variables are in use.",
                      kvp.Key,NmeaConnection.GateUser.Username);
                  }
                  if(strError != null)
                  {
                    NmeaConnection.TriggerConnectionError(new WelmeRel.Online.DeviceNotFoundException(strError));
                    _nlog.Error(strError);
                  }
                }
              }

              // Called for every sentence, so each one produces a ToWelmeRel call even when its
              // status is empty.
              _ToWelmeRel_CheckHarshSignals(tp, dicStatus);

              // Text messages are forwarded to the slave client
              string strCommand = sns.GetCommand();
              // A sentence is forwarded when its text starts with $SNDTXT or its command is MMSG
              // or SNDTXT, ignoring case.
              bool bSave = sns.ToString().StartsWith("$SNDTXT", StringComparison.InvariantCultureIgnoreCase)
                || string.Compare(strCommand, "MMSG", StringComparison.InvariantCultureIgnoreCase) == 0
                || string.Compare(strCommand, "SNDTXT", StringComparison.InvariantCultureIgnoreCase) == 0;

              if (bSave)
              {
                TryResolveSlaveClient();
                if ((SlaveClient != null) && SlaveClient.IsConnected)
                {
                  SlaveClient.SendData(sns.ToByteArray());
                }
                else
                {
                  string strUsername = (NmeaConnection != null && NmeaConnection.GateUser != null) ? NmeaConnection.GateUser.Username : "-";
                  _nlog.Error("Unable to resolve slave client for user '{0}'.", strUsername);
                }

                // An MMSG is also reported as its own track point with its own status, after the
                // ToWelmeRel call already made for the sentence.
                if (CydaTroMMSG.IsMMSG(sns))
                {
                  CydaTroMMSG mmsg = new CydaTroMMSG(sns);
                  tp = mmsg.TrackPoint;

                  // Without a time, use the unit's last known time, or now if there is none.
                  DateTime dtUnitTime = NmeaConnection.Device.TrackPoint.UTC;
                  if ((tp != null) && tp.UTC == DateTime.MinValue)
                  {
                    if (dtUnitTime == DateTime.MinValue)
                    {
                      dtUnitTime = DateTime.UtcNow;
                    }
                    tp = new TrackPoint(tp.Position, tp.Velocity, dtUnitTime, tp.Valid);
                  }
                  ToWelmeRel(tp, mmsg.Status);
                }
              }
              else
              {
                string strPrefix = sns.Prefix;
                // In ASCII mode, SNDGA responses are not forwarded; they only log an error and
                // raise a connection error.
                bool bSndga = strPrefix != null && strPrefix.Contains("$SNDGA");
                if (bSndga)
                {
                  _nlog.Error("Garmin is only supported in binary mode. Please enable binary mode for primary device");
                  if (NmeaConnection != null) // Test and debug send, NmeaConnection will be null
                  {
                    NmeaConnection.TriggerConnectionError(new System.Exception("Garmin is only supported in binary mode. Please enable binary mode for primary device."));
                  }
                }
              }
            }
          }
        }
      }

      /// <summary>
      /// Resolves a partial IMEI by trying it as given, then its last 8 characters when it is
      /// longer than 8. A device that is still not found becomes an AuthenticationException.
      /// Returns the loaded device's IMEI.
      /// </summary>
      private string _FindFullImei(string strPartialImei)
      {
        if(_devAuth.IsNew)
        {
          try
          {
            try
            {
              _devAuth.LoadByPartialImeiAndProtocol(strPartialImei, "CydaTro");
            }
            catch(WelmeRel.Online.DeviceNotFoundException)
            {
              if(strPartialImei.Length > 8)
              {
                // Assume long imei, try short
                strPartialImei = strPartialImei.Substring(strPartialImei.Length - 8, 8);
                _devAuth.LoadByPartialImeiAndProtocol(strPartialImei, "CydaTro");
              }
              else
              {
                throw;
              }
            }
          }
          catch(WelmeRel.Online.DeviceNotFoundException ex)
          {
            // Device not found
            throw new AuthenticationException(ex.Message, ex);
          }
        }

        return _devAuth.IMEI;
      }
  
      /// <summary>
      /// Logs in only when there is no session or the transport is neither tcp nor sms. Login first
      /// tries the given ID, and on any exception retries with the IMEI resolved by _FindFullImei.
      /// </summary>
      private void _Authenticate(string strPartialImei)
      {
        bool bHasSessions = (NmeaConnection.Session != null);
        if(bHasSessions && NmeaConnection.Transport == "tcp")
        {
          // Do not send login information for TCP, otherwise we get a new session for each packet.
          // Login was done by CydaTroTcpConnection.UsePooledConnection()
        }
        else if(bHasSessions == true && NmeaConnection.Transport == "sms")
        {
          // Do nothing, we have already logged in.
        }
        else
        {
          // We need to log in, first try with our partial IMEI and see what we get.
          try
          {
            NmeaConnection.Login("IMEI", strPartialImei, null);
          }
          catch(Exception)
          {
            _FindFullImei(strPartialImei);
            NmeaConnection.Login("IMEI", _devAuth.IMEI, null);
          }

          // If there was a TCP connection established, find a new client for it. E.g. TCP, UDP
          TryResolveSlaveClient();
        }

        // The save filter is set up only on the call where a session first appears, so its handler
        // is attached once per session start.
        if(!bHasSessions && NmeaConnection.Session != null)
        {
          _SetupSaveCrashReport();
        }
      }

      /// <summary>
      /// A harsh event up to 60 s behind the device's last known time is moved to that time and
      /// marked invalid. An event 45 s behind is moved; one 90 s behind, or at or after the device
      /// time, is left as is.
      /// </summary>
      private void _ToWelmeRel_CheckHarshSignals(TrackPoint tpOrg, Dictionary<string, object> dicStatus)
      {
        TrackPoint tpNew = tpOrg;
        if ((dicStatus.ContainsKey("HarshBraking") || dicStatus.ContainsKey("HarshAcceleration") || dicStatus.ContainsKey("HarshCornering")))
        {
          DateTime dtUnitTime = NmeaConnection.Device.TrackPoint.UTC;
          if (tpOrg.UTC < dtUnitTime)
          {
            if ((dtUnitTime - tpOrg.UTC).TotalSeconds <= 60)
            {
              tpNew = new TrackPoint(tpOrg.Position, tpOrg.Velocity, dtUnitTime, false);
            }
          }
        }
        ToWelmeRel(tpNew, dicStatus);
      }

      private void _SetupSaveCrashReport()
      {
        // Uses the first mapper entry whose incoming field is MessageID or ReportID. Without a
        // mapper, nothing is hooked.
        MessageFieldDictionary msgFields = NmeaConnection.Device.DeviceMessageMapper;
        if (msgFields != null)
        {
          foreach (MessageFieldDictionaryEntry entry in msgFields.FieldEntries)
          {
            string strMessageName = entry.InMessageField.Name;
            if (strMessageName == "MessageID" || strMessageName == "ReportID")
            {
              _strReportIdField = entry.OutMessageField.Name;
              NmeaConnection.GateMessageFiltered += new NmeaConnection.GateMessageFilterHandler(NmeaConnection_GateMessageFiltered);
              break;
            }
          }
        }
      }

      /// <summary>
      /// For each filtered gate message, a record in the default namespace with the mapped report
      /// field and a value of 180, 181 or 182 sets the save flag on both the record and the
      /// message.
      /// </summary>
      private void NmeaConnection_GateMessageFiltered(NmeaConnection nmeaConn, GateMessageWriter gMsg)
      {
        foreach (GateMessageRecord rec in gMsg.Records)
        {
          if (_strReportIdField != null && rec.Field.NamespaceId == MessageNamespace.GetDefaultNamespace().ID && rec.Field.Name == _strReportIdField)
          {
            double dMessageId = (double)rec.RecordData.Data;
            if (dMessageId == 180 || dMessageId == 181 || dMessageId == 182)
            {
              gMsg.SaveFlag = true;
              rec.SaveFlag = true;
            }
          }
        }
      }

      protected override void TryResolveSlaveClient()
      {
        // Slave clients are resolved only for tcp and udp transports; over sms this does nothing.
        if (NmeaConnection.Transport == "tcp" || NmeaConnection.Transport == "udp")
        {
          base.TryResolveSlaveClient();
        }
      }

      public override void TunnelToDevice(byte[] arrData)
      {
        // Data whose first byte is the TCP sub-message type is wrapped as Garmin data. Any other
        // data goes to the device unchanged.
        if (arrData[0] == (byte)SubMessageType.TCP)
        {
          if (IsBinaryProtocol)
          {
            // Create Binary
            byte[] arrAtCommand = Encoding.ASCII.GetBytes("AT$SNDGA=");
            // The header is 6 bytes: a zero byte, a transaction ID, a type byte, a zero direction
            // byte, then the payload length in two bytes, high byte first.
            byte[] arrToDevice = new byte[arrData.Length + 6 + arrAtCommand.Length];
            arrToDevice[0] = (byte)0x00;
            // Each wrapped packet takes the next transaction ID from m_bteTransID.
            arrToDevice[1] = m_bteTransID++;
            arrToDevice[2] = CydaTroBinaryParser.TYPE_AT;
            arrToDevice[3] = CydaTroBinaryBase.TO_UNIT;
            // Example: 10 data bytes plus the 9-byte AT$SNDGA= give a payload of 19, so bytes 4
            // and 5 are 0 and 19 and the packet is 25 bytes long.
            arrToDevice[4] = (byte)((arrData.Length + arrAtCommand.Length) >> 8);
            arrToDevice[5] = (byte)(arrData.Length + arrAtCommand.Length);

            for (int i = 0; i < arrAtCommand.Length; i++)
            {
              arrToDevice[i + 6] = arrAtCommand[i];
            }

            for (int i = 0; i < arrData.Length; i++)
            {
              arrToDevice[i + 6 + arrAtCommand.Length] = arrData[i];
            }

            // Queued rather than sent directly, so packets follow the SNDGA and 30 s pacing in
            // _SendGarmin.
            _lstToGarmin.Add(arrToDevice);

            _SendGarmin();
          }
          else if (IsAsciiProtocol)
          {
          }
        }
        else
        {
          NmeaConnection.ProtocolToDevice(arrData);
        }
      }

      /// <summary>
      /// Per-instance transaction ID counter for wrapped Garmin packets, starting at 0.
      /// </summary>
      private byte m_bteTransID = 0;
      
      /// <summary>CydaTro protocol needs terminating CR LF, we add it if necessary.</summary>
      public byte[] CheckCrLf(byte[] arrData)
      {
        // Returns the same array for sync messages, null input or any mode other than ASCII. ASCII
        // data without a trailing CR LF is copied into a new array, e.g. "ABC" becomes "ABC\r\n".
        byte[] newData = arrData;
        if (CydaTroSyncMessage.IsSyncMessage(arrData))
        {
        }
        else if (IsAsciiProtocol && (arrData != null))
        {
          if (arrData.Length > 2 && arrData[arrData.Length - 1] == 10 && arrData[arrData.Length - 2] == 13)
          {
          }
          else
          {
            //Add /r /n at the end of the frame
            newData = new byte[arrData.Length + 2];
            Array.Copy(arrData, newData, arrData.Length);
            newData[newData.Length - 2] = 13;
            newData[newData.Length - 1] = 10;
          }
        }
        
        return newData;
      }

      public override string StringID
      {
        get
        {
          // Same identifier as the SMS listener's ProtocolID and its site settings namespace.
          return "CydaTro";
        }
      }
    }
  }
