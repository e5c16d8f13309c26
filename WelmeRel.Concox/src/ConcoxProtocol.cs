/*
 * Decodes Concox device traffic that arrives over SMS, TCP or UDP and turns it into track points.
 * Raw bytes go to one of two parser families, chosen by the first byte. Once a package from one
 * family parses, the other family is switched off for the life of this instance. Each parsed
 * package may log the device into a pooled session and yields a track point whose missing or local
 * time is corrected. That point goes to ToWelmeRel, then the package's response is sent and
 * pending commands are processed; idle and heartbeat options are read from site settings once per
 * process.
 */
using System;
using WelmeRel.Online.Net;
using Privitix.Nmea;
using Privitix.Message;
using System.Net.Sockets;
using Privitix.Geo;
using Privitix.Directory;

namespace WelmeRel.Concox
{
    public class ConcoxProtocol : PoolProtocol, IPoolParser
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        private ConcoxGT02Parser m_parserGT02 = null;
        private ConcoxGTParser m_parserGT = null;
        /// <summary>
        /// Static, so it is shared by every instance. Example: the device sends no time and the
        /// last stored UTC is 700 s old; 700 &gt; 600, so server time is used instead.
        /// </summary>
        private static int m_iRealTimeGap = 600;        //Device update more than 600s(default), server use its local time
        /// <summary>
        /// Both families start enabled. A parsed package of one family clears the other flag, so
        /// later data, ReadBuffer and Write go only to the family that matched.
        /// </summary>
        private bool m_bUseGT02 = true;
        private bool m_bUseGT = true;
        /// <summary>
        /// Set after a GT report with a track point and cleared by RestartPooledConnection. Until
        /// then, a stale device time becomes MinValue, so that report only keeps the connection
        /// alive.
        /// </summary>
        private bool m_bOneReportRecieved = false;
        /// <summary>
        /// These static flags are filled once per process by m_LoadSettings and are then shared by
        /// all connections.
        /// </summary>
        private static bool m_bIdleLegacy = false;
        private static bool m_bSettingChecked = false;  //check ignore settings only once
        private static bool m_bIgnoreHeartbeat = false;

        /// <summary>
        /// Offset in hours, read once per instance from the device definition. It stays 0 when the
        /// definition is not a ConcoxDeviceDefinition.
        /// </summary>
        private double m_dblTimeZone = 0;
        private bool m_bTimeZoneChecked = false;

        public ConcoxProtocol(NmeaConnection conn)
            : base(conn)
        {
        }

        public override void TranslateFromDevice(ProviderMessage msg)
        {
            // The SMS path logs in with the client address as MSISDN and decodes no position; it
            // only hands the message to pending command handling.
            NmeaConnection.Login("MSISDN", msg.ClientAddress, null);
            ProcessPendingCommand(msg.Message);
        }

        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            // GT02 is chosen when this chunk starts with 0x68, or when a GT02 parser already
            // exists and may hold buffered bytes.
            if (m_bUseGT02 && (arrData[0] == 0x68 || m_parserGT02 != null))
            {
                if (m_parserGT02 == null)
                    m_parserGT02 = new ConcoxGT02Parser();

                m_parserGT02.Write(arrData);
                ConcoxGT02Package package = null;
                // Drains every complete package the parser has buffered, so one chunk can yield
                // several reports.
                while ((package = m_parserGT02.NextPackage()) != null)
                {
                    m_bUseGT = false;
                    // A successful pool login returns at once, so this package gets no response or
                    // pending command handling here.
                    if (PoolLogin(package.Data, package.IMEI)) return;

                    ConcoxGT02Base tracker = ConcoxGT02Parser.CreateBase(package);
                    if (tracker != null)
                    {
                        TrackPoint tp = tracker.TrackPoint as TrackPoint;
                        // The device gave no time. Use the last stored time if it is recent
                        // enough, otherwise server time.
                        if (tp != null && tp.UTC == DateTime.MinValue)
                        {
                            DateTime dtUTC = NmeaConnection.Device.TrackPoint.UTC;
                            if (dtUTC == DateTime.MinValue)
                            {
                                dtUTC = DateTime.UtcNow;
                            }
                            else if ((DateTime.UtcNow - dtUTC).TotalSeconds > RealTimeGap)
                            {
                                dtUTC = DateTime.UtcNow;
                            }
                            tp = new TrackPoint(tp.Position, tp.Velocity, dtUTC, tp.Valid);
                        }
                        else
                        {
                            // The device supplied its own time, which is shifted to UTC by the
                            // configured zone.
                            m_CheckTimeZone(ref tp);
                        }
                        ToWelmeRel(tp, tracker.Status);
                    }
                    // A heartbeat also keeps the connection alive, besides any track point it
                    // carried.
                    if (ConcoxGT02HeartBeat.IsHeartBeat(package))
                    {
                        NmeaConnection.KeepAlive();
                    }
                    NmeaConnection.ProtocolToDevice(package.Response);
                    ProcessPendingCommand(package);
                }
            }

            // This block is skipped once a GT02 package has parsed, because m_bUseGT is then
            // false.
            if (m_bUseGT && (arrData[0] == 0x78 || m_parserGT != null))
            {
                if (m_parserGT == null)
                    m_parserGT = new ConcoxGTParser();

                m_parserGT.Write(arrData);
                ConcoxGTPackage package = null;
                while ((package = m_parserGT.NextPackage()) != null)
                {
                    m_bUseGT02 = false;

                    ConcoxGTBase tracker = ConcoxGTParser.CreateBase(package);
                    // GT login takes the IMEI from the decoded tracker, so packages that fail to
                    // decode cannot log in.
                    if (tracker != null && PoolLogin(package.Data, tracker.IMEI)) return;

                    if (tracker != null && tracker.TrackPoint != null)
                    {
                        // A position report is refused until a session exists, meaning a login
                        // package must come first.
                        if (NmeaConnection.Session == null)
                            throw new Privitix.Directory.AuthenticationException("Device sends report without login");

                        TrackPoint tp = tracker.TrackPoint as TrackPoint;
                        if (tp != null && tp.UTC == DateTime.MinValue)
                        {
                            DateTime dtUTC = NmeaConnection.Device.TrackPoint.UTC;
                            if (dtUTC == DateTime.MinValue)
                            {
                                dtUTC = DateTime.UtcNow;
                            }
                            else if ((DateTime.UtcNow - dtUTC).TotalSeconds > RealTimeGap)
                            {
                                // Unlike GT02, the first report after a (re)start with a stale
                                // time gets MinValue, so it only triggers KeepAlive below.
                                if (m_bOneReportRecieved) dtUTC = DateTime.UtcNow; else dtUTC = DateTime.MinValue;
                            }
                            tp = new TrackPoint(tp.Position, tp.Velocity, dtUTC, tp.Valid);

                            // Applies only when the device sent no time; setting IdleLegacy to
                            // true keeps the position the device reported.
                            if (tracker is ConcoxGTReport13 &&!m_IdleLegacy())
                            {
                                // keep last position and set speed 0, 
                                // since device send idle packages with wrong position
                                tp = NmeaConnection.Device.TrackPoint;
                                tp = new TrackPoint(tp.Position, new Velocity(0, tp.Velocity.Heading), dtUTC, tp.Valid);
                            }
                            else
                            {
                                tp = new TrackPoint(tp.Position, tp.Velocity, dtUTC, tp.Valid);
                            }

                        }
                        else
                        {
                            m_CheckTimeZone(ref tp);
                        }

                        // A valid fix with zero latitude or longitude is marked invalid, but its
                        // position is kept.
                        if (tp.Valid && (tp.Position.Latitude == 0 || tp.Position.Longitude == 0))
                        {
                            tp = new TrackPoint(tp.Position, tp.Velocity, tp.UTC, false);
                        }

                        // An idle report with IgnoreHeartbeat set, or any report left with
                        // MinValue time, only keeps the connection alive and is not stored.
                        if (tracker is ConcoxGTReport13 && m_IgnoreHeartBeat())
                        {
                            NmeaConnection.KeepAlive();
                        }
                        else if (tp.UTC == DateTime.MinValue)
                        {
                            NmeaConnection.KeepAlive();
                        }
                        else
                        {
                            // Extra status is added only when the device definition is the Concox
                            // type.
                            ConcoxDeviceDefinition dd = NmeaConnection.Device.DeviceDefinition as ConcoxDeviceDefinition;
                            if (dd != null)
                                dd.AddExtraStatus(package, tracker.Status);
                            ToWelmeRel(tp, tracker.Status);
                        }

                        m_bOneReportRecieved = true;
                    }
                    NmeaConnection.ProtocolToDevice(package.Response);
                    ProcessPendingCommand(package);
                }
            }
        }

        /// <summary>
        /// Called by ConcoxTcpConnection when a pooled connection is restarted, so the next
        /// stale-time report is treated as the first again.
        /// </summary>
        public void RestartPooledConnection()
        {
            m_bOneReportRecieved = false;
        }

        public static int RealTimeGap
        {
            get { return m_iRealTimeGap; }
            set { m_iRealTimeGap = value; }
        }

        #region Time Zone
        /// <summary>
        /// ref lets the caller receive the replaced point. Example: with zone 8 and a device time
        /// of 10:00, the result is 02:00 UTC.
        /// </summary>
        private void m_CheckTimeZone(ref TrackPoint tp)
        {
            if (!m_bTimeZoneChecked)
            {
                m_bTimeZoneChecked = true;
                ConcoxDeviceDefinition dd = NmeaConnection.Device.DeviceDefinition as ConcoxDeviceDefinition;
                m_dblTimeZone = (dd != null ? dd.GetTimeZone() : 0);
            }

            if (tp != null && m_dblTimeZone != 0)
            {
                tp = new TrackPoint(tp.Position, tp.Velocity, tp.UTC.AddHours(-m_dblTimeZone), tp.Valid);
            }
        }
        #endregion
        #region Custom Settings
        private bool m_IdleLegacy()
        {
            m_LoadSettings();
            return m_bIdleLegacy;
        }

        private bool m_IgnoreHeartBeat()
        {
            m_LoadSettings();
            return m_bIgnoreHeartbeat;
        }

        /// <summary>
        /// Loaded lazily on first use; the static flag means the database is read once per process,
        /// and absent values default to false.
        /// </summary>
        private void m_LoadSettings()
        {
            if (!m_bSettingChecked)
            {
                SiteSettings settings = new SiteSettings();
                settings.LoadByNamespace("Concox");
                m_bIdleLegacy = (bool)settings.GetValue("IdleLegacy", null, typeof(bool), false);
                m_bIgnoreHeartbeat = (bool)settings.GetValue("IgnoreHeartbeat", null, typeof(bool), false);
                m_bSettingChecked = true;
            }
        }
        #endregion

        /// <summary>
        /// In GT mode, a payload not already starting with two 0x78 bytes is wrapped by
        /// ConcoxGTBuilder. In GT02 mode it passes through unchanged. Before any package parses, GT
        /// mode is still on.
        /// </summary>
        public byte[] WrapResponse(byte[] arrData)
        {
            byte[] arrResult = arrData;
            if (m_bUseGT)
            {
                if (arrData.Length > 2 && arrData[0] == 0x78 && arrData[1] == 0x78)
                { }
                else
                {
                    arrResult = ConcoxGTBuilder.WrapCommand(arrData, null, null);
                }
            }
            return arrResult;
        }

        #region PoolProtocol members
        public override string StringID
        {
            get
            {
                return "Concox";
            }
        }

        public override IPoolParser PoolParser
        {

            get
            {
                return this;
            }
        }
        #endregion
        #region IPoolParser members

        /// <summary>
        /// Resets only the parsers that have been created so far.
        /// </summary>
        void IPoolParser.Reset()
        {
            if (m_parserGT02 != null)
                m_parserGT02.Reset();
            if (m_parserGT != null)
                m_parserGT.Reset();
        }

        /// <summary>
        /// Prefers GT02 while both families are enabled and returns null when neither is.
        /// </summary>
        byte[] IPoolParser.ReadBuffer()
        {
            if (m_bUseGT02)
                return m_parserGT02.ReadBuffer();
            else if (m_bUseGT)
                return m_parserGT.ReadBuffer();
            else
                return null;
        }

        /// <summary>
        /// Same selection as ReadBuffer; returns 0 when neither family is enabled.
        /// </summary>
        int IPoolParser.Write(byte[] arrData)
        {
            if (m_bUseGT02)
                return m_parserGT02.Write(arrData);
            else if (m_bUseGT)
                return m_parserGT.Write(arrData);
            else
                return 0;
        }

        #endregion
    }
}
