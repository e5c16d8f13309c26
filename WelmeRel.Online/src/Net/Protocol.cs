/*
 * Base for device protocols bound to one NmeaConnection. Subclasses decode device input in
 * TranslateFromDevice and pass positions and status values to ToWelmeRel. ToWelmeRel merges any
 * queued ProtocolFilterData, maps status keys to fields of the protocol's message namespace, and
 * routes the resulting gate message through the connection; when there is nothing to report it
 * sends a keep-alive instead. The class also stores the protocol's database record through its
 * DAO, serves the outgoing command queue as an IQueueSender, and can attach a slave client found
 * for the logged-in user. The message writer, field reader, namespace and slave client are created
 * on demand and then reused.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Privitix;
using Privitix.Configuration;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Profiling;
using Privitix.Nmea;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net.DAO;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Net.Tcp;
using Privitix.Message.Sms;
using NLog;

namespace WelmeRel.Online.Net
{
    public abstract class Protocol : BOItem, IDisposable, IQueueSender
    {
        private static NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();

        public abstract string StringID { get; }
        /// <summary>
        /// Creates and binds the protocol DAO on first use, so an instance built through either
        /// constructor can reach the database.
        /// </summary>
        private ProtocolDAOSQL _DAO { get { if (DaoBaseObject == null) SetDaoObject(WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetProtocolDAO()); return (ProtocolDAOSQL)DaoBaseObject; } }

        public Protocol(NmeaConnection nmeaConn)
            : this()
        {
            _nmeaConn = nmeaConn;
        }

        private MessageFieldReader _fieldReader = null;
        private MessageNamespace _msgNamespace = null;
        /// <summary>
        /// Set once the namespace lookup throws NotFoundException. After that,
        /// AddDefaultMessageFields adds nothing.
        /// </summary>
        private bool _bHasNoMessageNamespace = false;
        private NmeaConnection _nmeaConn = null;
        private GateMessageWriter _gmWriter = null;
        private WelmeRelClientDirect _slaveClient = null;
        /// <summary>
        /// Stops repeated slave lookups after one lookup has run with a session, even when that
        /// lookup found no slave.
        /// </summary>
        private bool _bHasSlaveClientChecked = false;
        /// <summary>
        /// Filled by AddProtocolFilterData and emptied by the next ToWelmeRel call.
        /// </summary>
        private List<ProtocolFilterData> _listProtocolFilterData = null;
        private string _strClientApplicationName = "Unknown";

        public Protocol()
        { }

        public virtual WelmeRelClientDirect SlaveClient
        {
            get
            {
                return _slaveClient;
            }
        }

        protected virtual void TryResolveSlaveClient()
        {
            TryResolveSlaveClient(null);
        }
        /// <summary>
        /// Looks up and connects a slave client if none has been looked up yet, or if the current
        /// one is no longer connected. Nothing happens without a session. A bag ID of 0 or less
        /// means the user has no slave. The settings are applied after the client connects.
        /// </summary>
        protected virtual void TryResolveSlaveClient(Dictionary<string, object> slaveSettings)
        {
            // when a client is connected we should check for a external NmeaClient
            if ((_slaveClient == null && (!_bHasSlaveClientChecked))
                || (_slaveClient != null && (!_slaveClient.IsConnected)))
            {
                // search for a NmeaClient for the current user
                if (NmeaConnection.Session != null)
                {
                    DeviceReader reader = new DeviceReader();
                    DeviceBag devbag = reader.GetSlaveByOwnerID(NmeaConnection.GateUser.ID);

                    if (devbag.ID > 0)
                    {
                        Device slave = new Device();
                        slave.LoadByID(devbag.ID);
                        _slaveClient = new WelmeRelClientDirect();
                        _slaveClient.Connect(slave, this.NmeaConnection);
                        _slaveClient.Configure(slaveSettings);
                    }
                    _bHasSlaveClientChecked = true;
                }
            }
        }

        public virtual NmeaConnection NmeaConnection
        {
            get
            {
                return _nmeaConn;
            }
        }

        public virtual string ClientApplicationName
        {
            get
            {
                return _strClientApplicationName;
            }
        }

        public virtual string Name
        {
            get
            {
                // By default, the protocol name is the same as the ID.
                return StringID;
            }
        }

        public virtual string Description
        {
            get
            {
                return _DAO.Description;
            }
            set
            {
                _DAO.Description = value;
            }
        }

        public virtual void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
        }

        /// <summary>
        /// For an SMS message, the connection first logs in with the sender's MSISDN, then the
        /// message bytes go through the byte overload. A null message does nothing.
        /// </summary>
        public virtual void TranslateFromDevice(ProviderMessage msg)
        {
            SmsMessage smsMsg = msg as SmsMessage;
            if (smsMsg != null)
            {
                NmeaConnection.Login("MSISDN", smsMsg.MSISDN.ToString(), null);
            }

            if (msg != null)
            {
                byte[] arrData = msg.ToByteArray();
                TranslateFromDevice(arrData, 0, arrData.Length);
            }
        }

        /// <summary>
        /// Null items are ignored, and the list is created when the first item arrives.
        /// </summary>
        internal void AddProtocolFilterData(ProtocolFilterData pData)
        {
            if (pData != null)
            {
                if (_listProtocolFilterData == null)
                {
                    _listProtocolFilterData = new List<ProtocolFilterData>();
                }
                _listProtocolFilterData.Add(pData);
            }
        }

        /// <summary>
        /// Passes no track point or status of its own, so the message is built only from the queued
        /// items.
        /// </summary>
        internal void FlushProtocolFilterData()
        {
            if (_listProtocolFilterData != null && _listProtocolFilterData.Count > 0)
            {
                ToWelmeRel(null, null);
            }
        }

        protected void ToWelmeRel(TrackPoint trackPoint)
        {
            ToWelmeRel(trackPoint, null);
        }
        protected virtual void ToWelmeRel(TrackPoint tp, Dictionary<string, object> dicStatus)
        {
            // Check for outstanding ProtocolFilterDatas and use them aswell.
            if (_listProtocolFilterData != null && _listProtocolFilterData.Count > 0)
            {
                foreach (ProtocolFilterData pdata in _listProtocolFilterData)
                {
                    foreach (string strKey in pdata.Keys)
                    {
                        if (dicStatus == null)
                        {
                            dicStatus = new Dictionary<string, object>();
                        }

                        dicStatus[strKey] = pdata.GetValue(strKey);
                    }

                    tp = (pdata.TrackPoint != null) ? pdata.TrackPoint : tp;
                }
                _listProtocolFilterData.Clear();
            }


            if (TrackPoint.IsNullOrEmpty(tp) && (dicStatus == null || dicStatus.Count == 0))
            {
                // If the tp passed is null and the dictionary for status is 
                // empty, just send a keep alive

                NmeaConnection.KeepAlive();
            }
            else
            {
                // reuse GateMessageWriter object
                if (_gmWriter == null)
                {
                    // The device is fixed when the first message is built; later calls only swap
                    // the track point.
                    _gmWriter = new GateMessageWriter(NmeaConnection.Device, tp);
                }
                else
                {
                    _gmWriter.ReuseWriter(tp);
                }

                // Add all GateMessageFields
                if (dicStatus != null)
                {
                    foreach (string strKey in dicStatus.Keys)
                    {
                        // Trim the string just be sure that there are no spaces.
                        if (strKey != null)
                        {
                            // Keys with no field in this protocol's namespace are skipped. A
                            // record that throws InvalidOperationException is reported as a
                            // connection error, and the remaining keys are still added.
                            MessageField? field = MessageFieldReader.FindMessageField(strKey.Trim(), MessageNamespace);
                            if (field != null)
                            {
                                try
                                {
                                    GateMessageRecord gmr = GateMessageRecord.NewRecord(
                                        field.Value, dicStatus[strKey]);
                                    _gmWriter.AddRecord(gmr);
                                }
                                catch (InvalidOperationException err)
                                {
                                    NmeaConnection.TriggerConnectionError(err);
                                }
                            }
                        }
                    }
                }

                ToWelmeRel(_gmWriter);
            }
        }

        /// <summary>
        /// A message with no track point, or with a UTC of DateTime.MinValue, is dropped here
        /// without being routed.
        /// </summary>
        protected virtual void ToWelmeRel(GateMessageWriter gateMessage)
        {
            if (gateMessage != null)
            {
                TrackPoint tp = gateMessage.TrackPoint;

                if (tp == null || tp.UTC == DateTime.MinValue)
                {
                }
                else
                {
                    // Default fields are added just before routing, so every routed message
                    // carries them.
                    AddDefaultMessageFields(gateMessage);

                    NmeaConnection.RouteGateMessage(gateMessage);

                    // While the application-wide NMEA router is running, the position is also sent
                    // out as an RMC sentence, right after SendFRWDT("NMEA").
                    if (NmeaServiceApplication.GetNmeaServiceApplicationSingleton().NmeaRouterStarted)
                    {
                        NmeaConnection.SendFRWDT("NMEA");

                        NmeaConnection.RouteSentence(
                            new RMC(gateMessage.TrackPoint).ToSentence());
                    }
                }
            }
        }

        /// <summary>
        /// Adds the track point's ground speed as the Speed field when the namespace defines Speed
        /// and the point is valid and has a velocity. A NotFoundException marks the namespace as
        /// missing, so later calls skip the lookup.
        /// </summary>
        public virtual void AddDefaultMessageFields(GateMessageWriter gateMessage)
        {
            if (gateMessage != null && gateMessage.TrackPoint != null && !_bHasNoMessageNamespace)
            {
                try
                {
                    MessageField? field;

                    // Speed
                    field = null;
                    field = MessageFieldReader.FindMessageField("Speed", MessageNamespace);
                    if (field != null && gateMessage.TrackPoint.Valid && gateMessage.TrackPoint.Velocity != null)
                    {
                        // Implicit convert speed from meter/second to kilometer/hour
                        gateMessage.AddRecord(GateMessageRecord.NewRecord(field.Value, gateMessage.TrackPoint.Velocity.GroundSpeed));
                    }
                }
                catch (NotFoundException)
                {
                    _bHasNoMessageNamespace = true;
                }
            }
        }

        public virtual void TranslateToDevice(Sentence sentence)
        {
        }

        public override void LoadByID(string strID)
        {
            _DAO.LoadByID(strID);
        }

        public override string ToString()
        {
            return StringID;
        }

        public override bool Equals(object obj)
        {
            Protocol p = (Protocol)obj;
            return p.StringID == this.StringID;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// After this call, NmeaConnection returns null and any slave client is disconnected and
        /// released.
        /// </summary>
        public virtual void Dispose()
        {
            _nmeaConn = null;
            if (_slaveClient != null)
            {
                _slaveClient.Disconnect();
                _slaveClient = null;
            }
        }

        /// <summary>
        /// Runs queued commands for the logged-in device and passes oArgument through to the queue.
        /// It needs a session and a user who is not a SystemUser, and a device ID of 0 means there
        /// is no device. When a command is processed and none are left pending, the queue manager
        /// runs new items. A NotFoundException gives false; other exceptions are rethrown.
        /// </summary>
        protected virtual bool ProcessPendingCommand(object oArgument)
        {
            bool bAnswer = false;

            // only process messages if authorized, the session is not found unless authorized
            if (NmeaConnection.Session != null && !(NmeaConnection.GateUser is SystemUser))
            {
                try
                {
                    int iDeviceID = NmeaConnection.Device.ID;

                    if (iDeviceID != 0)
                    {
                        CmdQueue queue = CmdQueue.GetQueue(iDeviceID);

                        bAnswer = queue.ProcessPendingForDevice(this, iDeviceID, oArgument);

                        // no more messages, the poolling can now be stopped
                        if (bAnswer && !queue.HasPendingMessage(iDeviceID))
                        {
                            CmdQueueManager.Manager.ExecuteNewItems();
                        }
                    }
                    else
                    {
                        // device not defined when login failed
                    }

                    if (bAnswer)
                    {
                        ProfilerManager.Profile("Message", "PendingCommand " + StringID);
                    }
                }
                catch (NotFoundException)
                {
                    // Siting Devices is removed from the system, if a user try to send a command to the device
                    // NotFoundException will be raised.
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return bAnswer;
        }

        public override void Update()
        {
            // Only a record that has not been saved yet takes Name and StringID from this class.
            if (IsNew)
            {
                _DAO.Name = Name;
                _DAO.StringID = StringID;
            }

            base.Update();
        }

        // ' Installs/creates protocol in the DataBase
        public virtual void InstallProtocol()
        {
            // Only when LoadByID throws ProtocolNotFoundException is the record created through
            // Update, so installing again leaves an existing row unchanged.
            try
            {
                LoadByID(StringID);
                // already exists
            }
            catch (ProtocolNotFoundException)
            {
                Update();
                // Does not exist create it
            }
        }

        protected virtual MessageNamespace MessageNamespace
        {
            get
            {
                // Looked up by StringID on first use and cached. A lookup that throws leaves the
                // field null, so the next access tries again.
                if (_msgNamespace == null)
                {
                    _msgNamespace = MessageNamespace.GetMessageNamespace(StringID);
                }
                return _msgNamespace;
            }
        }

        public string MessageNamespaceName
        {
            get
            {
                return MessageNamespace.Name;
            }
        }

        protected virtual MessageFieldReader MessageFieldReader
        {
            get
            {
                if (_fieldReader == null)
                    _fieldReader = MessageFieldReader.GetReader();
                return _fieldReader;
            }
        }

        #region IQueueSender

        /// <summary>
        /// Prepares the queued outgoing command with this connection and the item's application ID.
        /// PendingCommit then decides the result, and the command's progress is written back to the
        /// item. An item that is not a CmdQueueItem, or that carries no OutgoingCmd, throws
        /// NotFoundException.
        /// </summary>
        public virtual bool ProcessPending(Queue queue, QueueItem item, object oDeviceData)
        {
            CmdQueueItem cmdItem = item as CmdQueueItem;
            OutgoingCmd gateCmd = cmdItem != null ? cmdItem.GateCmd as OutgoingCmd : null;
            bool bAnswer = false;

            if (gateCmd != null)
            {
                gateCmd.Init(cmdItem);
                gateCmd.Init(null, null, this.NmeaConnection, null, null);

                Session.CurrentSession.ApplicationID = cmdItem.ApplicationID;

                bAnswer = gateCmd.PendingCommit(oDeviceData, cmdItem.CustomState);

                cmdItem.UpdateProgress(gateCmd.StepCurrent, gateCmd.StepMax,
                    gateCmd.StepDesc, gateCmd.CustomState);
            }
            else
            {
                throw new NotFoundException("Command has been deleted!");
            }

            return bAnswer;
        }

        /// <summary>
        /// Commits the command and records its progress. Any exception is logged and rethrown as
        /// QueueFatalError. An item that is not a usable command is only logged, and the method
        /// still returns true.
        /// </summary>
        public virtual bool Send(Queue queue, QueueItem item)
        {
            try
            {
                CmdQueueItem cmdItem = item as CmdQueueItem;
                OutgoingCmd gateCmd = cmdItem != null ? cmdItem.GateCmd as OutgoingCmd : null;

                if (gateCmd != null)
                {
                    Session.CurrentSession.ApplicationID = cmdItem.ApplicationID;

                    gateCmd.Commit();

                    cmdItem.UpdateProgress(gateCmd.StepCurrent, gateCmd.StepMax,
                        gateCmd.StepDesc, gateCmd.CustomState);
                }
                else
                {
                    _nlog.Error("item {0} is unexpectedly not a CmdQueueItem!", item);
                }
            }
            catch (Exception err)
            {
                _nlog.ErrorException(err.GetType().ToString(), err);

                throw new QueueFatalError(err.Message, err);
            }

            return true;
        }

        public virtual bool IsOnline(Queue queue)
        {
            // The abstract Protocol class has no inforation about how to find
            // a device. so it is the sub class which overrides this method.
            return true;
        }
        #endregion

        /// <summary>
        /// Collects the transports of every loadable listener whose protocol ID matches, ignoring
        /// case, and sorts them. It returns null rather than an empty array when nothing matches.
        /// </summary>
        public static string[] SupportedTransports(string strProtocolID)
        {
            List<string> listAnswer = new List<string>();
            ListenerReader reader = new ListenerReader();

            foreach (NmeaListener addin in reader.LoadableInstances)
            {
                if (String.Compare(strProtocolID, addin.ProtocolID, true, CultureInfo.InvariantCulture)
                        == 0)
                {
                    listAnswer.Add(addin.Transport);
                }
            }

            listAnswer.Sort();

            return listAnswer.Count == 0 ? null : listAnswer.ToArray();
        }

        /// <summary>
        /// Empty here, as are Ping and Configure; subclasses override them.
        /// </summary>
        public virtual void TunnelToDevice(byte[] arrData)
        {
        }

        public virtual void Ping()
        {
        }

        public virtual void Configure(Dictionary<string, object> settings)
        {
        }
    }
}
