/*
 * Turns datagrams from a Sierra tracker into logins and track points, accepting the NMEA report,
 * MTP and TAIP formats. TranslateFromDevice offers each datagram to the enabled decoders. The
 * first decoder that recognises data switches off the others, so a connection settles on one
 * format. Each decoder logs in by IMEI and forwards track points and I/O status through
 * ToWelmeRel. For MTP packets with latched alarms, a reset message is sent back to the device.
 */
using Privitix.Buffer;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Taip;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WelmeRel.Sierra
{
    public class SierraProtocol : Online.Net.Protocol
    {
        MtpParser m_mtpParser = new MtpParser();
        Privitix.Taip.TaipParser m_taipParser = new Privitix.Taip.TaipParser();
        /// <summary>
        /// Created on the first MTP packet that carries NMEA and kept, so later packets feed the
        /// same parser instance.
        /// </summary>
        Privitix.Nmea.Parser m_nmeaParser = null;
        /// <summary>
        /// All three flags start true. Once a flag is cleared, nothing here sets it back, so the
        /// format choice lasts for the life of this protocol instance.
        /// </summary>
        bool m_bUseMtp = true;
        bool m_bUseNmea = true;
        bool m_bUseTaip = true;

        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public SierraProtocol(NmeaConnection conn) : base(conn) { }

        /// <summary>
        /// NMEA runs first, then MTP, then TAIP. Each decoder clears the other flags on a match, so
        /// a match here stops the later decoders within the same call.
        /// </summary>
        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            // Sierra NMEA protocol
            if (m_bUseNmea)
            {
                // Send event and trigger the manager
                m_FromDeviceNmea(arrData);
            }
            // Sierra MTP protocol
            if (m_bUseMtp)
            {
                // Send event and trigger the manager
                m_FromDeviceMtp(arrData);
            }
            // Sierra TAIP protocol
            if (m_bUseTaip)
            {
                // Send event and trigger the manager
                m_FromDeviceTaip(arrData);
            }
        }

        void m_FromDeviceTaip(byte[] arrData)
        {
            m_taipParser.Write(arrData);
            TaipSentence sentence = null;
            // The loop also stops when NextSentence returns something other than a TaipSentence,
            // because the as cast then yields null.
            while ((sentence = m_taipParser.NextSentence() as TaipSentence) != null)
            {
                m_bUseMtp = false;
                m_bUseNmea = false;
                // Transmit protocol after we have some data and we have found a IMEI
                NmeaConnection.Login("IMEI", sentence.VehicleID, null);

                // When this returns null, the sentence serves only for the login above.
                TaipBase tb = TaipParser.CreateTrackPointSentence(sentence);
                if (tb != null)
                {
                    ToWelmeRel(tb.TrackPoint);
                }
            }
        }

        void m_FromDeviceNmea(byte[] arrData)
        {
            // Only datagrams that start with $DEVID are handled, and each one is parsed as a
            // whole, independently of earlier data.
            if (SierraNmeaReport.IsDEVID(arrData))
            {
                m_bUseTaip = false;
                m_bUseMtp = false;
                SierraNmeaReport report = new SierraNmeaReport(arrData);
                // Transmit protocol after we have some data and we have found a IMEI
                NmeaConnection.Login("IMEI", report.DEVID, null);

                // TrackPoint is null when the datagram had no RMC sentence.
                ToWelmeRel(report.TrackPoint, report.Status);
            }
        }

        void m_FromDeviceMtp(byte[] arrData)
        {
            // Parse the data
            m_mtpParser.Write(arrData, 0, arrData.Length);
            MtpPacket packet = null;
            while ((packet = m_mtpParser.NextPacket()) != null)
            {
                // Set this protocol as active, disable the others
                m_bUseNmea = false;
                m_bUseTaip = false;

                // The MTP frame carries only a numeric device ID. Its decimal text and the
                // protocol name are passed to the device lookup to obtain dev.IMEI.
                string strPartialImei = packet.DeviceID.ToString();
                Device dev = new Device();
                dev.LoadByPartialImeiAndProtocol(strPartialImei, "Sierra");
                // Transmit protocol after we have some data and we have found a IMEI                
                NmeaConnection.Login("IMEI", dev.IMEI, null); // Switch protocol

                // Only MT_SUM_REG_IND packets are decoded further; other message IDs stop after
                // the login.
                if (packet.MessageID == MtpMessageID.MT_SUM_REG_IND)
                {                    
                    // Engine ID
                    MtpField field = null;
                    // Stays 0 when the packet has no engine field, and is echoed in any alarm
                    // reset sent below.
                    byte engineID = 0;
                    field = packet.GetField(MtpFieldID.MT_ENGINE_ID);
                    if (field != null)
                    {
                        engineID = field.GetAsByte();
                    }
                    // Status
                    Dictionary<string, object> dicStatus = null;
                    field = packet.GetField(MtpFieldID.MT_SR_IO_STATUS);
                    if (field != null)
                    {
                        dicStatus = field.Status;
                    }

                    // Extract NMEA
                    bool bValidVal = false;
                    field = packet.GetField(MtpFieldID.MT_SR_GPS_NMEA);
                    if (field != null)
                    {
                        if (m_nmeaParser == null)
                        {
                            m_nmeaParser = new Privitix.Nmea.Parser();
                        }
                        byte[] arrNmea = field.GetAsByteArray();
                        m_nmeaParser.Write(arrNmea);
                        Position pos = null;
                        Velocity vel = null;
                        DateTime dt = DateTime.MinValue;
                        bool bValid = false;
                        Sentence s = null;
                        // Later sentences override earlier ones. GGA sets position, time and
                        // validity. RMC fills position and velocity only if they are still unset,
                        // but always replaces time and validity. VTG replaces velocity. For
                        // example, GGA followed by RMC keeps the GGA position but takes the RMC
                        // time and valid flag.
                        while ((s = m_nmeaParser.NextSentence()) != null)
                        {
                            if (GGA.IsGGA(s))
                            {
                                GGA gga = new GGA(s);
                                pos = gga.Position;
                                dt = Privitix.Nmea.Parser.CheckMidnightError(gga.UTC);
                                bValid = gga.Valid;
                            }
                            // Try RMC instead
                            if (RMC.IsRMC(s))
                            {
                                RMC rmc = new RMC(s);
                                pos = pos == null ? rmc.Position : pos;
                                // Unlike the GGA time, the RMC time is used without
                                // CheckMidnightError.
                                dt = rmc.UTC;
                                vel = vel == null ? rmc.Velocity : vel;
                                bValid = rmc.Valid;
                            }
                            if (s.GetCommand(3) == "VTG")
                            {
                                double dKn = 0, dHeading = 0;
                                // Heading comes from field 1 and speed in knots from field 5; a
                                // field that fails to parse gives 0.
                                double.TryParse(s.GetField(1), System.Globalization.NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dHeading);
                                double.TryParse(s.GetField(5), System.Globalization.NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dKn);
                                vel = new Velocity(dKn, dHeading, SpeedUnits.Knots);
                            }
                        }
                        TrackPoint tp = null;
                        // A track point needs only a position. bValid goes into the point but does
                        // not affect bValidVal.
                        if (pos != null)
                        {                            
                            tp = new TrackPoint(pos, vel, dt, bValid);
                            bValidVal = true;
                        }
                        ToWelmeRel(tp, dicStatus); // Send even without valid position data!
                    }

                    // Extract TAIP
                    field = packet.GetField(MtpFieldID.MT_SR_GPS_TAIP);
                    if (field != null)
                    {
                        byte[] arrTaip = field.GetAsByteArray();

                        m_taipParser.Write(arrTaip);
                        TaipSentence sentence = (TaipSentence)m_taipParser.NextSentence();
                        // The body runs once for the first sentence before the condition is
                        // checked. Every TAIP sentence is forwarded, with a null track point when
                        // none can be built.
                        do
                        {
                            TaipBase tb = TaipParser.CreateTrackPointSentence(sentence);
                            TrackPoint tp = tb != null ? tb.TrackPoint : null;
                            m_nlog.Info("{0} Engine {1} Partial IMEI {2} ClientIP {3}", sentence, engineID, strPartialImei, this.NmeaConnection.ClientAddress);
                            ToWelmeRel(tp, dicStatus);
                            if (tp != null)
                            {
                                bValidVal = true;
                            }
                        }
                        while ((sentence = (TaipSentence)m_taipParser.NextSentence()) != null);
                    }

                    // Neither NMEA nor TAIP produced a position, so a point at 0,0 stamped with
                    // the current UTC time carries the status on its own.
                    if (!bValidVal)
                    {
                        // Last resort
                        TrackPoint tp = new TrackPoint(new Position(0,0), null, DateTime.UtcNow);
                        ToWelmeRel(tp, dicStatus);
                    }

                    field = packet.GetField(MtpFieldID.MT_SR_IO_STATUS);
                    if (field != null)
                    {
                        byte[] arrIO = field.GetAsByteArray();
                        if (arrIO.Length >= 2)
                        {
                            // Keeps the high nibble of the second status byte, which MtpField maps
                            // to Alarm1 through Alarm4.
                            int iAlarmLoop = arrIO[1] & 0xF0;
                            // Any alarms == non zero?
                            if (iAlarmLoop != 0)
                            {
                                m_nlog.Info("Reset Alarm latch {0}", iAlarmLoop);
                                MtpBuilder builder = new MtpBuilder();
                                builder.DeviceID = packet.DeviceID;
                                builder.MessageID = MtpMessageID.MT_ALM_RST_IND;
                                builder.AddField(new MtpField(MtpFieldID.MT_ENGINE_ID, engineID));

                                // Copies the alarm nibble into the low nibble as well; for example
                                // 0x50 gives 0x50 | 0x05 = 0x55.
                                byte bLatch = (byte)(iAlarmLoop | (iAlarmLoop >> 4));
                                // The field ID byte sent is 1, the value MT_SR_MP_NAME shares with
                                // MT_ARI_DIO_ALM_ACK.
                                builder.AddField(new MtpField(MtpFieldID.MT_SR_MP_NAME, bLatch));
                                NmeaConnection.ProtocolToDevice(builder.ToByteArray());
                            }
                        }
                    }
                }
            }
        }

        public override string StringID
        {
            get { return "Sierra"; }
        }


    }
}
