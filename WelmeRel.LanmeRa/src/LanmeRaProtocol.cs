/*
 * Turns LanmeRa traffic from one device connection into logins, reports and replies. SMS messages
 * and byte chunks feed one parser; m_Parse drains each complete sentence, logs in by IMEI, offers
 * it to pending commands, forwards any built report through ToWelmeRel and answers heartbeats.
 */
using System;
using Privitix.Nmea;
using Privitix.Message;
using WelmeRel.Online.Net;
using NLog;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaProtocol : WelmeRel.Online.Net.Protocol
    {
        /// <summary>
        /// Owned by this protocol instance, so buffered partial frames and the parser's once-only
        /// GL check are not shared with other instances.
        /// </summary>
        private LanmeRaParser m_parser = new LanmeRaParser();
        static private Logger m_nlog = LogManager.GetCurrentClassLogger();
        
        public LanmeRaProtocol(NmeaConnection conn) : base(conn)
        {
        }

        /// <summary>
        /// SMS path: logs in by sender number and writes the message bytes as a probe. If a
        /// sentence frames, it is dropped and the same bytes go through the byte overload so
        /// m_Parse handles them; otherwise the message goes to ProcessPendingCommand.
        /// </summary>
        public override void TranslateFromDevice(ProviderMessage msg)
        {
            // the identifier for this modem will be the phone number of the SMS
            NmeaConnection.Login("msisdn", msg.ClientAddress, null);

            // write the data
            m_parser.Write(msg.ToByteArray());

            // try to parse what has been read; no sentence (if only ACK)
            if (m_parser.NextSentence() != null)
            {
                // since we use the data again, resend it... 
                TranslateFromDevice(msg.ToByteArray(), 0, msg.ToByteArray().Length);
            }
            else
            {
                ProcessPendingCommand(msg.Message);
            }
        }

        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            // write the data
            m_parser.Write(arrData, iStart, iLength);

            // parse if possible
            m_Parse();
        }

        private void m_Parse()
        {
            LanmeRaSentence sSen = null;
            // A FormatException from CreateBase propagates out of this method and ends the loop.
            while ((sSen = (LanmeRaSentence) m_parser.NextSentence()) != null)
            {
                m_nlog.Info("LanmeRa: {0}", sSen);

                NmeaConnection.Login("IMEI", sSen.IMEI, null);

                ProcessPendingCommand((Object)sSen);
                
                LanmeRaBase sBase = LanmeRaParser.CreateBase(sSen);
                if (sBase != null)
                {
                    ToWelmeRel(sBase.TrackPoint, sBase.Status);
                }

                if (LanmeRaHeartBeat.IsHeartBeat(sSen))
                {
                    LanmeRaBuilder b = new LanmeRaBuilder();
                    // Heartbeat reply: "GPRS ACTIVE", then the IMEI, then the received field 2;
                    // afterwards the connection is kept alive.
                    b.SetCommand("+RESP:GTHBD");
                    b.SetField(1, "GPRS ACTIVE");
                    b.SetField(2, sSen.IMEI);
                    b.SetField(3, sSen.GetField(2));
                    m_nlog.Info("HeartBeat to device: {0}", b);
                    NmeaConnection.ProtocolToDevice(b.ToByteArray());
                    NmeaConnection.KeepAlive();
                }

                if (sSen.GetCommand() == "+ACK:GTHBD")
                {
                    LanmeRaBuilder b = new LanmeRaBuilder();
                    b.SetPostFix("$");
                    // A "+ACK:GTHBD" is answered with a "$"-terminated "+SACK:GTHBD" carrying the
                    // received fields 1 and 5.
                    b.SetCommand("+SACK:GTHBD");
                    b.SetField(1, sSen.GetField(1));
                    b.SetField(2, sSen.GetField(5));
                    m_nlog.Info("HeartBeat to device: {0}", b);
                    NmeaConnection.ProtocolToDevice(b.ToByteArray());
                    NmeaConnection.KeepAlive();
                }
            }
        }

        public override string StringID
        {
            get { return "LanmeRa"; }
        }
    }
}
