/*
 * Decodes the byte stream a tracking unit sends over one connection and turns it into track
 * points, acknowledgements and forwarded data. Each chunk passes through a fixed order of checks
 * in TranslateFromDevice: Iridium unwrapping, camera picture packets, keepalives, crash data, and
 * then the binary or ASCII report parser. Reports go through ToWelmeRel, which drops stale points
 * and rewrites the DriverID status before passing them to the base class. Once the binary or the
 * ASCII parser sees real data, the flags for the other mode are switched off and stay off for this
 * instance. Outgoing Garmin data is framed with a header and length and flushed from a queue.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Collections.Generic;


using Privitix.Nmea;
using Privitix.Message;
using Privitix.Geo;

using WelmeRel.Online.Net;
using NLog;

namespace WelmeRel.ATrack
{
    /// <summary>
    /// Acts as its own IPoolParser, because PoolParser returns this instance, and Write and
    /// ReadBuffer forward to whichever of the two report parsers is still active.
    /// </summary>
    public class ATrackProtocol : PoolProtocol, IPoolParser
    {
        ATrackParser _asciiParser = new ATrackParser();
        ATrackBinaryParser _binParser = new ATrackBinaryParser();
        WelmeRel.ATrack.Camera.ATrackPictureParser _pictureParser = new Camera.ATrackPictureParser();
        /// <summary>
        /// True while a binary report is only partly received, so later chunks go to the binary
        /// parser even if they don't look binary on their own. It is cleared once a report is
        /// acknowledged or a keepalive arrives.
        /// </summary>
        bool _bParsingBinary = false;
        bool _bAsciiActive = true;
        bool _bBinaryActive = true;
        /// <summary>
        /// Recomputed for every chunk, and while true SendACK sends nothing back to the device.
        /// </summary>
        bool _bIsIridiumActive = false;

        /// <summary>
        /// Tracks one multi-sentence ASCII sequence: _iSeqID is -1 when none is in progress, and
        /// the other two fields compare the announced total length with the length received so far.
        /// </summary>
        int _iTotLength = 0;
        int _iCalcLength = 0;
        int _iSeqID = -1;

        /// <summary>
        /// Passed to PoolLogin from the binary path, which logs in with no raw data.
        /// </summary>
        byte[] _arrEmpty = new byte[0];

        /// <summary>
        /// Resolved from the device definition the first time a sentence or binary chunk arrives
        /// while a session exists, then reused.
        /// </summary>
        ReportFormat _format = null;

        bool _bIgnition_DriverID_Mode = false;
        /// <summary>
        /// Points stamped at or before this instant are discarded by ToWelmeRel.
        /// </summary>
        readonly DateTime _dtMillenium = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// MinValue means the driver ID state has not been seeded yet for this connection.
        /// </summary>
        DateTime _dtLastDriverID = DateTime.MinValue;
        bool _bLastIGN = false;

        List<byte[]> _lstToGarmin = new List<byte[]>();

        public ATrackProtocol(NmeaConnection conn)
            : base(conn)
        {
        }

        /// <summary>
        /// Logs in by client address, then feeds the payload to the byte overload. If the payload
        /// does not end in CR LF, a second call feeds only those two bytes, so the ASCII parser can
        /// close the last sentence. That second call goes through the whole dispatch again.
        /// </summary>
        public override void TranslateFromDevice(ProviderMessage msg)
        {
            this.NmeaConnection.Login("msisdn", msg.ClientAddress, null);

            byte[] arrData = msg.ToByteArray();
            TranslateFromDevice(arrData, 0, arrData.Length);

            if (arrData.Length >= 2
                && arrData[arrData.Length - 2] == '\r'
                && arrData[arrData.Length - 1] == '\n')
            {
            }
            else
            {
                TranslateFromDevice(new byte[] { 13, 10 }, 0, 2);
            }
        }

        /// <summary>
        /// The order of the branches matters: camera detection must run before the keepalive tests,
        /// and every branch except the last handles the whole chunk by itself.
        /// </summary>
        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            _bIsIridiumActive = ATrackIridium.IsIridium(arrData);
            if (_bIsIridiumActive)
            {
                // The Iridium payload replaces the caller's buffer, so the start and length are
                // reset to cover all of it.
                arrData = ATrackIridium.ExtractPayload(arrData);
                iStart = 0;
                iLength = arrData.Length;
            }

            if (_bParsingBinary && ATrackKeepAlive.IsKeepAlive(arrData))
            {
                // A keepalive in the middle of a binary report means the partial report is dropped
                // and parsing starts over.
                _binParser.Reset();
                _bParsingBinary = false;
            }

            if (HandleCameraData(arrData))
            {
                // IMPORTANT! Camera data processing should ALWAYS be handled FIRST! If first char is X actually 
                // a keepalive is sent. See HandleCameraData for more info.
            }
            else if (!_bParsingBinary && ATrackKeepAlive.IsInvalidKeepAlive(arrData))
            {
                LogManager.GetCurrentClassLogger().Info("Ignore invalid KeepAlive");
            }
            else if (!_bParsingBinary && ATrackKeepAlive.IsKeepAlive(arrData))
            { //keep alive
                ATrackKeepAlive ka = new ATrackKeepAlive(arrData);

                // When PoolLogin returns true, nothing more is done with this chunk.
                if (PoolLogin(arrData, ka.UnitID))
                    return;

                TryResolveSlaveClient();
                if (SlaveClient != null && SlaveClient.IsConnected)
                    SlaveClient.Ping();

                SendACK(ka.Response);


                this.NmeaConnection.TimeoutBeforeKill = -1;
                this.NmeaConnection.KeepAlive();

                ProcessPendingCommand(ka);
            }
            else if (!_bParsingBinary && WelmeRel.ATrack.Crash.CrashPluginServices.CrashInstalled && WelmeRel.ATrack.Crash.ATrackCrashUtils.IsCrashData(arrData))
            {
                WelmeRel.ATrack.Crash.ATrackCrashDataProcessor process = new Crash.ATrackCrashDataProcessor();
                // Crash data is comma-separated ASCII, and field 3 is the sequence number to
                // acknowledge. A non-numeric field makes int.Parse throw, and too few fields make
                // the index throw.
                string[] strArr = System.Text.Encoding.ASCII.GetString(arrData).Split(',');
                process.Process(strArr, NmeaConnection);
                byte[] arrACK = ATrackBuilder.BuildACK(NmeaConnection.Device.IMEI, int.Parse(strArr[3]));
                SendACK(arrACK);
            }
            else
            {
                if (_bBinaryActive)
                {
                    // Once binary is detected, ASCII parsing is switched off for good and the
                    // chunk is appended to whatever partial report is already buffered.
                    if (_bParsingBinary || ATrackBinaryParser.IsBinaryProtocol(arrData))
                    { //binary protocol v1 (GV5...)
                        _bParsingBinary = true;
                        _bAsciiActive = false;
                        _binParser.Write(arrData);

                        ATrackBinaryReport br = null, br2 = null;

                        // UnitID becomes available only after enough of the header has been
                        // buffered, so the login check may happen on a later chunk.
                        if (_binParser.UnitID != null && PoolLogin(_arrEmpty, _binParser.UnitID))
                            return;

                        if (NmeaConnection.Device.DeviceDefinition is ATrackDeviceDefinitionAY5)
                        {
                            _binParser.LengthCheckEnabled = false;
                        }

                        TryResolveSlaveClient();

                        if (_format == null && NmeaConnection.Session != null)
                        {
                            ATrackDeviceDefinition def = NmeaConnection.Device.DeviceDefinition as ATrackDeviceDefinition;
                            _format = def != null ? def.GetReportFormat(_bIsIridiumActive) : null;
                            _binParser.SetReportFormat(_format);
                            _bIgnition_DriverID_Mode = def != null ? def.GetIgnition_DriverID_Mode() : false;
                        }

                        // Drains every complete report in the buffer, and br2 keeps the first one
                        // so the ACK and pending commands can be handled once after the loop.
                        while ((br = _binParser.NextReport()) != null)
                        {
                            if (br2 == null)
                                br2 = br;

                            // Camera data requires special treatment since it should be redirected to its own server instead of WelmeRel Server
                            if (br is ATrackBinaryFMReport)
                            {
                                if (SlaveClient != null && SlaveClient.IsConnected)
                                {
                                    // Picture reports are forwarded raw to the slave connection
                                    // and never reach ToWelmeRel.
                                    SlaveClient.SendData(br.ToByteArray());
                                }
                                else
                                {
                                    // Ignore camera data if no connection to camera server!
                                }
                            }
                            else
                            {
                                ToWelmeRel(br.TrackPoint, br.Status);
                            }
                        }

                        if (br2 != null)
                        {
                            // A single ACK with the parser's current sequence number covers all
                            // reports drained from this chunk.
                            byte[] arrACK = ATrackBuilder.BuildACK(NmeaConnection.Device.IMEI, _binParser.SeqID);
                            SendACK(arrACK);
                            _bParsingBinary = false;
                        }

                        if (br2 != null)
                        {
                            ProcessPendingCommand(br2);

                            // A2SMD1 Keep camera connection alive
                            if (SlaveClient != null && SlaveClient.IsConnected)
                                SlaveClient.Ping();
                        }
                    }
                    else if (!_bParsingBinary && !_bAsciiActive && arrData.Length > 3)
                    {
                        // In pure binary mode, ASCII replies starting with '$' are answers to
                        // commands, and they are only passed on to the pending-command logic.
                        if (System.Text.Encoding.ASCII.GetString(arrData, 0, 1) == "$")
                        { //confirmation from the unit on a command (the commands are in ASCII)
                            string strAns = System.Text.Encoding.ASCII.GetString(arrData);
                            ProcessPendingCommand(strAns);
                        }
                    }
                }

                if (_bAsciiActive)
                {
                    //we do this to login before we write so we have the servicecenter set (sms)
                    //we use PeekIMEI since the data may not be complete.
                    string strIMEI = ATrackParser.PeekIMEI(arrData);
                    if (strIMEI != null)
                    {
                        if (PoolLogin(arrData, strIMEI))
                            return;

                        if (NmeaConnection.Device.DeviceDefinition is ATrackDeviceDefinitionAY5)
                        {
                            _asciiParser.LengthCheckEnabled = false;
                        }
                    }

                    _asciiParser.Write(arrData, iStart, iLength);
                    ATrackSentence ns = null;
                    bool bStuff = false;

                    while ((ns = _asciiParser.NextSentence() as ATrackSentence) != null)
                    {
                        // Any sentence other than an "$OK" reply proves the unit speaks ASCII, so
                        // binary detection is switched off for later chunks.
                        if (!ns.ToString().StartsWith("$OK"))
                            _bBinaryActive = false;

                        if (_format == null && NmeaConnection.Session != null)
                        {
                            ATrackDeviceDefinition def = NmeaConnection.Device.DeviceDefinition as ATrackDeviceDefinition;
                            _format = def != null ? def.GetReportFormat(_bIsIridiumActive) : null;
                            _bIgnition_DriverID_Mode = def != null ? def.GetIgnition_DriverID_Mode() : false;
                        }

                        ATrackBase atb = ATrackParser.CreateBase(ns, _format);
                        if (atb != null && atb.TrackPoint != null)
                            ToWelmeRel(atb.TrackPoint, atb.Status);

                        if (ATrackReport.IsReport(ns))
                        {
                            // A sentence with a sequence ID starts a new sequence. For example, if
                            // SeqLength is 300 and the sentences bring CalcLength 120, 120 and 80,
                            // the ACK is sent after the third one, when the total reaches 320.
                            if (ns.SeqID != -1) //start of new stuff
                            {
                                _iTotLength = ns.SeqLength;
                                _iCalcLength = 0;
                                _iSeqID = ns.SeqID;
                            }

                            if (_iSeqID != -1) //if something in progress...
                            {
                                _iCalcLength += ns.CalcLength;
                                if (_iCalcLength >= _iTotLength) //...finished
                                {
                                    // Over SMS no ACK is sent, and _iSeqID is left set, so later
                                    // sentences keep adding to the running length.
                                    if (NmeaConnection.Transport != "sms")
                                    {
                                        byte[] arrACK = ATrackBuilder.BuildACK(NmeaConnection.Device.IMEI, _iSeqID);
                                        SendACK(arrACK);
                                        _iSeqID = -1;
                                    }
                                }
                            }
                        }

                        bStuff = true;
                    }

                    // Gets the raw text of the whole chunk only if at least one sentence was
                    // parsed from it.
                    if (bStuff)
                        ProcessPendingCommand(Encoding.ASCII.GetString(arrData));
                }
            }
        }


        //
        // Overrideable - iridium does NOT want acks
        // 
        protected virtual void SendACK(byte[] arrACK)
        {
            // Iridium traffic is never acknowledged, so a subclass override must keep this check
            // if it wants the same behavior.
            if (!_bIsIridiumActive)
            {
                NmeaConnection.ProtocolToDevice(arrACK);
            }
        }


        /// <summary>
        /// Returns true for any camera data, including part of a photo that does not yet give a
        /// complete packet. Login, processing and the ACK happen only for a complete packet.
        /// </summary>
        private bool HandleCameraData(byte[] arrData)
        {
            Camera.ATrackPictureParser.Result res = _pictureParser.TryParse(arrData);
            if (res.PicturePacket != null)
            { // Returns true if received data is from camera (even if it's just a part of a photo)

                Camera.ATrackBinaryPictureData picData = res.PicturePacket;

                // login KA message (X...) arrives as picture packet, but login with PoolLogin() first.
                if (PoolLogin(arrData, picData.UnitID))
                    return true;

                // If no processor can be created, the picture is dropped but still acknowledged.
                Camera.ATrackPictureProcessor processor = Camera.CameraPluginServices.TryCreatePictureProcessor();
                if (processor != null)
                    processor.Process(picData, NmeaConnection);

                byte[] arrACK = ATrackBuilder.BuildACK(NmeaConnection.Device.IMEI, picData.SeqID);
                SendACK(arrACK);
                ProcessPendingCommand(picData);

                TryResolveSlaveClient();
                if (SlaveClient != null && SlaveClient.IsConnected)
                {
                    SlaveClient.Ping();
                }
            }

            return res.IsCameraData;
        }

        /// <summary>
        /// Override to perform filtering of <see cref="Dictionary<string, object>"/>
        /// </summary>
        /// <param name="tp"></param>
        /// <param name="dicStatus"></param>
        protected override void ToWelmeRel(TrackPoint tp, Dictionary<string, object> dicStatus)
        {
            // Points with no status or with a timestamp not after 2000-01-01 are discarded before
            // any DriverID handling.
            if (tp == null)
                return;

            if (dicStatus == null)
                return;

            if (tp.UTC <= _dtMillenium)
                return;

            // 
            // Remedy for false/negative reports of driver ID by ATrack products
            //

            if (_bIgnition_DriverID_Mode && tp.UTC >= NmeaConnection.Device.TrackPoint.UTC) // Report is not old
            {
                // On first use, the last driver ID time is seeded from the device's current point,
                // and the last ignition state from the latest stored Ignition record, if there is
                // one.
                if (_dtLastDriverID == DateTime.MinValue) // First DriverID
                {
                    _dtLastDriverID = NmeaConnection.Device.TrackPoint.UTC;
                    WelmeRel.Online.Message.GateMessageRecordLatest recordLatest = WelmeRel.Online.Message.GateMessageRecordLatest.GetRecordLatest(NmeaConnection.GateUser.ID);
                    WelmeRel.Online.Message.GateMessageRecord ignitionRecord = recordLatest.FindRecord("WelmeRel", "Ignition");

                    if (ignitionRecord != null)
                        _bLastIGN = (bool)ignitionRecord.RecordData.Data;
                }

                object driverID;
                string strDriverID = null;
                // An empty DriverID string is treated the same as a missing one.
                if (dicStatus.TryGetValue("DriverID", out driverID) && (string)driverID != "")
                    strDriverID = (string)driverID;

                bool bIGN = false;
                if (dicStatus.TryGetValue("Ignition", out driverID)) // Stored as "bool", but TryGetValue requries "Object-typed out param"
                    bIGN = (bool)driverID;

                // With no driver ID: if ignition goes from on to off, an empty ID marks a logout.
                // If it stays on, the key is removed so the previous ID is kept. If ignition was
                // off, the ID is kept within 5 minutes of the last real ID and cleared after that.
                // For example, last ID at 10:00, report at 10:03 keeps it, report at 10:07 logs
                // out.
                if (string.IsNullOrEmpty(strDriverID)) // DriverID is not given/empty/negative
                {
                    if (_bLastIGN && !bIGN)
                        dicStatus["DriverID"] = string.Empty; // LOGOUT !
                    if (_bLastIGN && bIGN)
                        dicStatus.Remove("DriverID"); // DRIVING (do nothing, i.e. leave previous DriverID)
                    if (!_bLastIGN && !bIGN || !_bLastIGN && bIGN)
                    {  // SNAPSHOT OFF or ON (waiting still or starting)
                        if ((tp.UTC - _dtLastDriverID).TotalMinutes < 5)
                            dicStatus.Remove("DriverID"); // (do nothing, i.e. leave previous DriverID)
                        else
                            dicStatus["DriverID"] = string.Empty; // LOGOUT !
                    }
                }

                // Update last usable DriverID time
                if (!string.IsNullOrEmpty(strDriverID))
                    _dtLastDriverID = tp.UTC;

                // Stored after every report that passes the age check, so the next report compares
                // against this ignition state.
                _bLastIGN = bIGN;
            }

            base.ToWelmeRel(tp, dicStatus);
        }

        public override string StringID
        {
            get
            {
                return "ATrack";
            }
        }

        /// <summary>
        /// Appends CR LF to a command that starts with "AT" in either case and is at least 3 bytes
        /// long, but only when neither of its last two bytes is already CR or LF. Any other input
        /// is returned as the same array.
        /// </summary>
        public static byte[] WrapGprsCommand(byte[] arrData)
        {
            byte[] arrRes = arrData;

            if (arrData.Length >= 3
                && (arrData[0] == 'A' || arrData[0] == 'a')
                && (arrData[1] == 'T' || arrData[1] == 't')
                && arrData[arrData.Length - 2] != '\r'
                && arrData[arrData.Length - 1] != '\n')
            {
                arrRes = new byte[arrData.Length + 2];
                Buffer.BlockCopy(arrData, 0, arrRes, 0, arrData.Length);
                arrRes[arrRes.Length - 2] = 13;
                arrRes[arrRes.Length - 1] = 10;
            }

            return arrRes;
        }

        #region IPoolParser Members

        public override IPoolParser PoolParser
        {
            get { return this; }
        }

        /// <summary>
        /// Clears the three parser buffers only. The mode flags, the sequence fields and the cached
        /// format are left as they are.
        /// </summary>
        public void Reset()
        {
            _binParser.Reset();
            _asciiParser.Reset();
            _pictureParser.Reset();
        }

        /// <summary>
        /// Returns null once both modes are switched off.
        /// </summary>
        public byte[] ReadBuffer()
        {
            if (_bAsciiActive)
                return _asciiParser.ReadBuffer();
            else if (_bBinaryActive)
                return _binParser.ReadBuffer();
            else
                return null;
        }

        /// <summary>
        /// Returns 0 and drops the data when neither mode is active.
        /// </summary>
        public int Write(byte[] arrData)
        {
            if (_bAsciiActive)
                return _asciiParser.Write(arrData);
            else if (_bBinaryActive)
                return _binParser.Write(arrData);

            return 0;
        }

        #endregion

        public override void TunnelToDevice(byte[] arrData)
        {
            ATrackTcpConnection tcpConn = this.NmeaConnection as ATrackTcpConnection; //special case
            // A pooled ATrack TCP master connection refuses tunnel data with an exception, and
            // nothing is queued in that case.
            if (tcpConn != null && tcpConn.IsPooled)
                throw new InvalidOperationException("Cannot send data. Master connection is pooled.");

            _lstToGarmin.Add(WrapGarminData(arrData));
            _SendGarmin();
        }

        /// <summary>
        /// Sends every queued frame in order and then empties the queue.
        /// </summary>
        private void _SendGarmin()
        {
            foreach (byte[] arrGarmin in _lstToGarmin)
            {
                NmeaConnection.ProtocolToDevice(arrGarmin);
            }

            _lstToGarmin.Clear();
        }

        /// <summary>
        /// The frame is the 6 ASCII bytes "GARMIN", then a 2-byte length in the machine's byte
        /// order from BitConverter, then the payload. On a little-endian machine, a 10-byte payload
        /// gives 18 bytes with length bytes 0x0A 0x00. Lengths above 65535 wrap when cast to
        /// ushort.
        /// </summary>
        public static byte[] WrapGarminData(byte[] arrData)
        {
            byte[] arrGarminHeader = Encoding.ASCII.GetBytes("GARMIN");
            byte[] arrData1 = new byte[arrData.Length + 2 + arrGarminHeader.Length];
            byte[] arrLength = BitConverter.GetBytes((ushort)arrData.Length);

            arrGarminHeader.CopyTo(arrData1, 0);
            arrLength.CopyTo(arrData1, arrGarminHeader.Length);
            arrData.CopyTo(arrData1, arrGarminHeader.Length + 2);

            return arrData1;
        }
    }
}
