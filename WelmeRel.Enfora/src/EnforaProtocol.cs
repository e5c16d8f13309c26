using System;
using System.Collections.Generic;
using NLog;
using Privitix.Geo;
using Privitix.DAO;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net;
using Privitix.Message;
using Privitix.Directory;

namespace WelmeRel.Enfora
{
    /// <summary>
    /// Turns Enfora device traffic into WelmeRel track points and status values, acknowledges UDP
    /// packets and polls OBDII values with AT$OBDDAT commands.
    /// </summary>
    public class EnforaProtocol : Protocol
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Settings are loaded on the first construction and then shared by every instance.
        /// </summary>
        private static bool m_bSettingsLoaded = false;
        private static int m_iRealTimeGap = 900; // 15 minutes
        private static double m_dblPollTimeout = 300; // 5 minutes

        private EnforaParser m_parser = null;
        private List<string> m_listVariables = null;
        private bool m_bDoAck = false;
        /// <summary>
        /// Nonzero while an OBDDAT request awaits its answer; holds the requested code.
        /// </summary>
        private int m_iPendingODBDAT = 0;
        private string m_strObdOutVariable = null;
        private DateTime m_dtLastRequest = DateTime.MinValue;
        private DateTime m_dtOldestOBDII = DateTime.MinValue;
        private GateMessageReader m_msgReader = new GateMessageReader();
        /// <summary>
        /// Last request time per OBDDAT code, used to space out repeated requests.
        /// </summary>
        private Dictionary<int, DateTime> m_dicLastRequest = new Dictionary<int,DateTime>();
        private static bool m_bFlipGPIO = false;


        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="conn"></param>
        public EnforaProtocol(NmeaConnection conn)
            : base(conn)
        {
            if (!m_bSettingsLoaded)
            {
                SiteSettings settings = new SiteSettings();
                settings.LoadByValueNameAndNamespace("FlipGPIO", "Enfora");
                // FlipGPIO defaults to false when the setting is missing.
                FlipGPIO = (bool)settings.GetValue("FlipGPIO", (string)null, typeof(bool), false);
                m_bSettingsLoaded = true;
            }

            // A null connection is used only for installation, and no parser is created for it.
            if (conn != null)
            {
                // Install parser anyway, SMS streams can be slow
                m_parser = new EnforaParser(conn.Transport == "tcp");
            }
        }

        /// <summary>
        /// Translate a protocol message to a Nmea message
        /// </summary>
        /// <param name="msg"></param>
        public override void TranslateFromDevice(ProviderMessage msg)
        {
            m_nlog.Info("Enfora: {0}", msg);
            // SMS traffic identifies the device by its phone number.
            NmeaConnection.Login("MSISDN", msg.ClientAddress, null);
            // Check for pending command response
            ProcessPendingCommand(msg.Message);
        }

        /// <summary>
        /// Translate a protocol segment to a Nmea message
        /// </summary>
        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            // Because of a bug in the ModemID packets, maybe reset the stream
            EnforaTcpConnection conn = NmeaConnection as EnforaTcpConnection;
            // A restarted connection drops leftover bytes before the new data is written.
            if (conn != null && conn.IsJustRestarted)
                m_parser.Reset();

            // Write data to the streaming parser
            m_parser.Write(arrData);
            EnforaMessage emParsed = null;

            // Parse the messages
            while ((emParsed = m_parser.NextMessage()) != null)
            {
                // First ModemID message must be processed, because it will trigger
                // the GateSession in WelmeRel Server to be started.
                // We can use the ModemID message to pick up the connection object
                // from the proper pool.
                if (emParsed.ModemID != null && NmeaConnection.Session == null)
                {
                    if (conn != null)
                    {
                        // The parsed ModemID message is re-encoded and put in front of the still
                        // unparsed bytes, so the pooled connection receives the whole stream. On
                        // success this instance stops processing.
                        if (conn.UsePooledConnection(m_Merge(emParsed.ToByteArrayTcp(), m_parser.PeekBuffer()), emParsed.ModemID))
                            return;
                    }
                }

                if (emParsed.ModemID != null)
                    NmeaConnection.Login("IMEI", emParsed.ModemID, null);

                if (NmeaConnection.Session != null)
                {
                    EnforaStatusBinary esb = emParsed as EnforaStatusBinary;

                    // First need to setup the message fields, it should be setup once
                    // per startup
                    EnforaGenericDeviceDefinition egddDef = NmeaConnection.Device.DeviceDefinition as EnforaGenericDeviceDefinition;
                    // Built once per instance. It stays null when the device definition is not an
                    // Enfora one, and binary status then parses every field.
                    if (m_listVariables == null && egddDef != null)
                    {
                        m_listVariables = new List<string>();
                        // Fetch the list of variables
                        foreach (DeviceFieldProperty fp in egddDef.DeviceFieldProperties)
                        {
                            m_listVariables.Add(fp.MessageField.Name);
                            if (fp.MessageField.Name == "ACK")
                                m_bDoAck = true;
                        }
                    }

                    // Need to set variables to the Status binary
                    if (m_listVariables != null && esb != null)
                        esb.SetVariables(m_listVariables);

                    m_nlog.Info("Enfora: {0}", emParsed);

                    bool bSubscribed = false;

                    // If this command contains result to a pending command
                    if (m_iPendingODBDAT != 0 && emParsed is EnforaATResponse)
                    {
                        // Add the previous request to the response
                        ((EnforaATResponse)emParsed).AddOBDDAT(m_iPendingODBDAT);
                        m_iPendingODBDAT = 0;
                        // Add a filter to pick out messages for OBDII fields
                        // The filter will be removed again when we are done
                        NmeaConnection.GateMessageFiltered += new NmeaConnection.GateMessageFilterHandler(
                            NmeaConnection_GateMessageFiltered);
                        bSubscribed = true;
                    }

                    // Need to check for pending command response
                    ProcessPendingCommand(emParsed);

                    // Did we get a track point?
                    if (emParsed.TrackPoint != null)
                    {
                        // Send track point
                        TrackPoint tp = emParsed.TrackPoint;

                        // Timestamping
                        DateTime dtNowUtc = NmeaConnection.Device.TrackPoint.UTC;
                        // Untimed positions reuse the last fix time unless there was no fix yet or
                        // it is older than RealTimeGap, e.g. a fix 10 minutes old is reused but
                        // one 20 minutes old is replaced by now.
                        if (tp != null && tp.UTC == DateTime.MinValue)// Missing timestamp on parsed message
                        {
                            if (dtNowUtc == DateTime.MinValue) //first fix
                            {
                                dtNowUtc = DateTime.UtcNow;
                            }
                            else if ((DateTime.UtcNow - dtNowUtc).TotalSeconds > RealTimeGap) // More than 15 min between the last fix and now = new session
                            {
                                dtNowUtc = DateTime.UtcNow;
                            }

                            //treat como realtime
                            tp = new TrackPoint(tp.Position, tp.Velocity, dtNowUtc, tp.Valid);
                        }

                        ToWelmeRel(tp, emParsed.Status);
                    }
                    else
                        // Send keep alive synkronizing message
                        NmeaConnection.KeepAlive();

                    if (bSubscribed)
                    {
                        // Remove filter, we are done with receiving the OBDII http request
                        NmeaConnection.GateMessageFiltered -= new NmeaConnection.GateMessageFilterHandler(
                            NmeaConnection_GateMessageFiltered);
                        bSubscribed = false;
                    }
                }

                // ACK
                m_bDoAck = true;
                // The flag is set just above regardless of any ACK field, so every parsed message
                // over UDP is acknowledged.
                if (m_bDoAck && NmeaConnection.Transport == "udp")
                {
                    // Build ACK response
                    NmeaConnection.ProtocolToDevice(new byte[4] { 0x00, 0x0A, 0x01, 0x00 });
                }

                // Polling is checked after every parsed message, whether or not a session exists.
                m_PollODBII();
            }
        }

        /// <summary>
        /// Seconds without a fix after which incoming untimed positions start a new session
        /// </summary>
        public static int RealTimeGap
        {
            get { return m_iRealTimeGap; }
            set { m_iRealTimeGap = value; }
        }

        /// <summary>
        /// Saves the whole gate message but only the first record matching the requested OBDII
        /// output field in the default namespace. The field name is then cleared.
        /// </summary>
        void NmeaConnection_GateMessageFiltered(NmeaConnection nmeaConn, GateMessageWriter gMsg)
        {
            // Do not interrupt WelmeRel
            gMsg.SaveFlag = true;
            // Add all OBD messages. WelmeRelEngine will only pick up the ones for this device
            foreach (GateMessageRecord rec in gMsg.Records)
            {
                if (rec.Field.NamespaceId == MessageNamespace.GetDefaultNamespace().ID &&
                    rec.Field.Name == m_strObdOutVariable)
                {
                    rec.SaveFlag = true;
                    m_strObdOutVariable = null;
                }
            }
        }

        /// <summary>
        /// Merge 2 arrays
        /// </summary>
        /// <param name="arrOne"></param>
        /// <param name="arrTwo"></param>
        /// <returns></returns>
        private byte[] m_Merge(byte[] arrOne, byte[] arrTwo)
        {
            byte[] arrReturn = null;
            // With nothing to append, the first array itself is returned, not a copy.
            if (arrTwo == null || arrTwo.Length == 0)
                arrReturn = arrOne;
            else
            {
                arrReturn = new byte[arrOne.Length + arrTwo.Length];
                // Write one
                for (int i = 0; i < arrOne.Length; i++)
                    arrReturn[i] = arrOne[i];
                // Write two
                for (int i = 0; i < arrTwo.Length; i++)
                    arrReturn[arrOne.Length + i] = arrTwo[i];
            }

            return arrReturn;
        }

        /// <summary>
        /// Timeout is in seconds.
        /// </summary>
        public static void SetOBDPollTimeout(int dblTimeout)
        {
            m_dblPollTimeout = dblTimeout;
        }

        private void m_PollODBII()
        {
            // Filter out the OBDII messages only
            DateTime dtNow = DateTime.UtcNow;
            // Because m_dtOldestOBDII starts at MinValue, the first poll is due immediately.
            double dbl = (dtNow - m_dtOldestOBDII).TotalSeconds;

            // If there is a pending command that timed out, reset the pending command
            if (m_iPendingODBDAT != 0 && (dtNow - m_dtLastRequest).TotalSeconds > m_dblPollTimeout)
                m_iPendingODBDAT = 0;

            // Time to ask for another round of messages?
            if (m_iPendingODBDAT == 0 && NmeaConnection.Session != null && dbl >= m_dblPollTimeout &&
                (NmeaConnection.Transport == "udp" || NmeaConnection.Transport == "tcp"))
            {
                // Determine which messages to request
                MessageFieldDictionary dic = NmeaConnection.Device.DeviceMessageMapper;
                // Find all OBDII fields
                foreach (MessageFieldDictionaryEntry mfde in dic.FieldEntries)
                {
                    // The latest stored records are fetched again for every field entry.
                    GateMessageRecordLatest msgRecordLatest = GateMessageRecordLatest.GetRecordLatest(
                        NmeaConnection.GateUser.ID);

                    // Default
                    int iReq = 0;
                    // We need to remember what request was made (to be able to parse response)
                    string strReq = null;
                    GateMessageRecord msgRecord = null;

                    // Only battery voltage and fuel level are mapped to request codes. Every other
                    // entry leaves iReq at 0.
                    if (mfde.InMessageField.Name == "OBDII_BatteryVoltage")
                    {
                        msgRecord = msgRecordLatest.FindRecord(mfde.OutMessageField);
                        iReq = 0x42;
                        strReq = mfde.OutMessageField.Name;
                    }
                    else if (mfde.InMessageField.Name == "OBDII_FuelLevel")
                    {
                        msgRecord = msgRecordLatest.FindRecord(mfde.OutMessageField);
                        iReq = 0x2F;
                        strReq = mfde.OutMessageField.Name;
                    }

                    // A mapped field with no stored value is requested at once, ignoring its
                    // per-code timer. Unmapped entries also reach here with iReq 0 and leave
                    // nothing pending.
                    if (msgRecord == null)
                    {
                        // Idea is to request one variable each time even
                        // if no variable has enough time passed yet, then
                        // multiple request would occur one after one
                        m_iPendingODBDAT = iReq;
                        m_strObdOutVariable = strReq;
                        m_dtOldestOBDII = DateTime.MinValue;
                    }
                    else if (!m_dicLastRequest.ContainsKey(iReq) || (dtNow - m_dicLastRequest[iReq]).TotalSeconds >= m_dblPollTimeout)
                    {
                        m_iPendingODBDAT = iReq;
                        m_strObdOutVariable = strReq;
                    }

                    // At most one request is sent per poll.
                    if (m_iPendingODBDAT != 0)
                        break;
                }

                if (m_iPendingODBDAT != 0)
                {
                    m_dicLastRequest[m_iPendingODBDAT] = dtNow;
                    m_dtLastRequest = dtNow;
                    // The code is formatted in decimal, e.g. 0x42 is sent as "AT$OBDDAT=1,66" and
                    // 0x2F as "AT$OBDDAT=1,47".
                    NmeaConnection.ProtocolToDevice("AT$OBDDAT=1," + m_iPendingODBDAT);
                }
            }
        }

        /// <summary>
        /// Are we using the IO pins in reverse order?
        /// </summary>
        public static bool FlipGPIO
        {
            get { return m_bFlipGPIO; }
            set { m_bFlipGPIO = value; }

        }

        /// <summary>
        /// Get string id of this protocol. Usually translates to a string value in the language resources. Makes it easy to use in graphical interfaces
        /// </summary>
        public override string StringID
        {
            get { return "Enfora"; }
        }
    }
}
