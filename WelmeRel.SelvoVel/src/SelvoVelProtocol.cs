/*
 * Decodes SelvoVel device traffic into track points and status values and passes them to the base
 * Protocol through ToWelmeRel. Byte input from TCP or UDP is offered to two parsers, RX8 first.
 * Once the RX8 parser reports an IMEI, the SelvoVel parser is dropped. Once the SelvoVel parser
 * yields a track point, the RX8 parser is dropped. Provider messages such as SMS go only through
 * the SelvoVel parser, after a login by sender address. Every SelvoVel track point then passes
 * through m_TranslateFromDevice, which adjusts the timestamps of invalid fixes before forwarding
 * them.
 */
using System;
using System.Text;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Message.Sms;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using Privitix.DAO;
using Privitix.Directory;

namespace WelmeRel.SelvoVel
{
    public class SelvoVelProtocol : Protocol
    {
        private SelvoVelParser m_parser = new SelvoVelParser();
        /// <summary>
        /// Both parsers start out set. Each branch of TranslateFromDevice nulls the other parser,
        /// and the null checks there keep a connection on a single format from then on.
        /// </summary>
        private EvleTecRX8Parser m_parserRX8 = new EvleTecRX8Parser();
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Cached per protocol instance and false until first loaded. It is reloaded from user
        /// settings only when a track point arrives and no session exists yet.
        /// </summary>
        private bool m_bUseServerTimeForInvalid = false;

        public SelvoVelProtocol(NmeaConnection nmeaConn) 
            : base(nmeaConn) 
        {
        }

        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            if (m_parserRX8 != null)
            {
                m_parserRX8.Write(arrData);

                EvleTecReport rep = null;
                rep = m_parserRX8.NextReport();

                // An IMEI from the RX8 parser commits the connection to that format: the SelvoVel
                // parser is discarded and the device is logged in by IMEI.
                if (m_parserRX8.IMEI != null)
                {
                    m_parser = null;
                    NmeaConnection.Login("imei", m_parserRX8.IMEI, null);
                }
                
                // Only the first report of this call has its one-wire sensors mapped. Each sensor
                // key is resolved to a device variable name, and five status entries are added
                // under that name; for a name T1 these are T1_ID, T1_Status, T1_Pressure, T1_Temp
                // and T1_BatteryLevel. An unresolved key raises a connection error and is logged,
                // and the loop continues with the next sensor.
                if (NmeaConnection.Device != null && rep != null)
                {
                    foreach (var tp in rep.OneWire)
                    {
                        var owName = NmeaConnection.Device.ResolveOneWire(tp.Key);
                        string error = null;
                        if (!string.IsNullOrEmpty(owName))
                        {
                            rep.Status.Add(owName + "_ID", tp.Value.SensorID);
                            rep.Status.Add(owName + "_Status", tp.Value.Status);
                            rep.Status.Add(owName + "_Pressure", tp.Value.Pressure);
                            rep.Status.Add(owName + "_Temp", tp.Value.Temp);
                            rep.Status.Add(owName + "_BatteryLevel", tp.Value.BatteryLevel);
                        }
                        else
                        {
                            error = string.Format("Sensor ID {0} username {1} was not parsed, all variables are in use.", 
                                tp.Key, ((User)NmeaConnection.GateUser).Username);
                        }
                        if (error != null)
                        {
                            NmeaConnection.TriggerConnectionError(new DeviceNotFoundException(error));
                            m_nlog.Error(error);
                            
                        }
                    }
                }

                // Forwards the report already read, then keeps pulling until the parser returns
                // null, so every complete report is sent in order.
                while (rep != null)
                {
                    ToWelmeRel(rep.TrackPoint, rep.Status);
                    rep = m_parserRX8.NextReport();
                }

                // Pending commands are checked against the raw data read as ASCII, except on the
                // SMS transport.
                if (NmeaConnection.Transport != "sms")
                {
                    ProcessPendingCommand(Encoding.ASCII.GetString(arrData));
                }
            }

            if (m_parser != null)
            {
                m_parser.Write(arrData);

                // A UDP datagram may end without a carriage return (13). One is appended so that
                // the datagram's last sentence is terminated. Data from other transports is
                // written unchanged.
                if (NmeaConnection.Transport == "udp" && arrData[arrData.Length - 1] != 13)
                {
                    m_parser.Write("\r");
                }
                

                SelvoVelTrackPoint starTP = null;

                // Producing any SelvoVel track point discards the RX8 parser, so later calls use
                // only the SelvoVel parser.
                while ((starTP = m_parser.NextTrackPoint()) != null)
                {
                    m_parserRX8 = null;
                    m_TranslateFromDevice(starTP);
                }
            }
        }

        /// <summary>
        /// Logs in with the message's client address as MSISDN before parsing. It then drains every
        /// track point the message yields and processes pending commands with the message text.
        /// </summary>
        public override void TranslateFromDevice(ProviderMessage msg)
        {
            NmeaConnection.Login("msisdn", msg.ClientAddress, null);

            if (msg != null)
            {
                m_parser.Write(msg.ToByteArray());

                // only sms: no /r/n at end
                if (msg.GetType().Equals(typeof(SmsMessage)))
                {
                    m_parser.SetMSISDN(((SmsMessage)msg).MSISDN);
                    m_parser.Write(new byte[] { 13 });
                }

                SelvoVelTrackPoint starTP = null;

                while ((starTP = m_parser.NextTrackPoint()) != null)
                {
                    m_TranslateFromDevice(starTP);
                }
            }
            ProcessPendingCommand(msg.Message);
        }

        /// <summary>
        /// Shared end of both input paths: logs the raw message, logs in with the track point,
        /// adjusts the timestamp of an invalid fix and forwards the result.
        /// </summary>
        private void m_TranslateFromDevice(SelvoVelTrackPoint starTP)
        {
            m_nlog.Info("SelvoVel: {0}", starTP.OriginalMessage);

            // Checked before Login, so the user setting is read only on the call that starts a
            // session.
            var bNewSession = (NmeaConnection.Session == null);

            NmeaConnection.Login(starTP);

            TrackPoint tp = starTP;

            if (bNewSession)
            {
                var us = new UserSettings();
                // Loaded for the gate user under this protocol's StringID. A missing value
                // defaults to false.
                us.LoadByKey(StringID, ((User)NmeaConnection.GateUser).ID, "UseServerTimeForInvalid");
                m_bUseServerTimeForInvalid = (bool)us.GetValue("UseServerTimeForInvalid", null, typeof(bool), false);
            }

            // With the setting on, an invalid fix keeps its position and velocity but takes the
            // server's current UTC time, and it stays invalid.
            if (m_bUseServerTimeForInvalid && !tp.Valid)
            {               
                tp = new TrackPoint(tp.Position, tp.Velocity, DateTime.UtcNow, false);
            }

            // An invalid fix with an implausible time is corrected here. Implausible means a year
            // of 2004 or earlier, or more than one hour ahead of the server. Such a fix takes the
            // time of the device's last track point, or the server time if that is
            // DateTime.MinValue. For example, an invalid point dated 2000-01-01 from a device
            // whose last point was at 10:00 UTC becomes 10:00 UTC. With the setting above on, the
            // time is already current, so this step only takes effect when the setting is off.
            if (!tp.Valid && (tp.UTC.Year <= 2004 || tp.UTC > DateTime.UtcNow.AddHours(1)))
            {
                var utc = NmeaConnection.Device.TrackPoint.UTC;
                if (utc == DateTime.MinValue)
                {
                    utc = DateTime.UtcNow;
                }
                tp = new TrackPoint(tp.Position, tp.Velocity, utc, tp.Valid);
            }
                
            ToWelmeRel(tp, starTP.Status);
            if (NmeaConnection.Transport != "sms")
            {
                ProcessPendingCommand(starTP.OriginalMessage);
            }
        }

        public override string StringID
        {
            get { return "SelvoVel"; }
        }

        /// <summary>
        /// Returns arrData unchanged when it is longer than one byte and ends with a carriage
        /// return (13); otherwise it returns a copy with 13 appended. A one-byte array is always
        /// extended, so {13} becomes {13, 13}.
        /// </summary>
        public byte[] CheckCr(byte[] arrData)
        {
            byte[] bytes = arrData;
            if (arrData.Length > 1 && arrData[arrData.Length - 1] == 13)
            {
                // cr at end, ok!
            }
            else
            {
                bytes = new byte[arrData.Length + 1];
                Array.Copy(arrData, bytes, arrData.Length);
                bytes[bytes.Length - 1] = 13;
            }
            return bytes;
        }
    }    
}
