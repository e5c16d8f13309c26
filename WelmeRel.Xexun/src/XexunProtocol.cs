/*
 * Decodes Xexun tracker traffic arriving either as SMS messages or as raw bytes, and forwards each
 * decoded track point and status to WelmeRel. Byte data is fed to three parsers for the TCP, TK103
 * and hash formats. The first one that yields a report switches the other two off for the life of
 * this instance, since the flags are instance fields. Each report logs the device in by IMEI when
 * no session exists, is forwarded, and then lets pending commands go out; hash-format devices also
 * get an acknowledgement.
 */
using System;
using System.Text;
using WelmeRel.Online.Net;
using System.Globalization;
using WelmeRel.Online.Directory;
using Privitix.Nmea;
using Privitix.Geo;
using Privitix.Message;

namespace WelmeRel.Xexun
{
    public class XexunProtocol : Protocol
    {
        public XexunProtocol(NmeaConnection conn)
            : base(conn)
        {

        }

        private XexunTcpParser m_tcpParser = new XexunTcpParser();
        private bool m_bUseTcpParser = true;
        private XexunTK103Parser m_tk103Parser = new XexunTK103Parser();
        private bool m_bUseTK103Parser = true;
        private XexunHashParser m_hashParser = new XexunHashParser();
        private bool m_bUseHashParser = true;
        private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public override void TranslateFromDevice(Privitix.Message.ProviderMessage msg)
        {
            // SMS messages identify the device by sender number, so login uses the MSISDN type
            // with the client address.
            NmeaConnection.Login("MSISDN", msg.ClientAddress,null);

            XexunSmsReport sms = new XexunSmsReport(msg.Message,System.DateTime.UtcNow);
            ToWelmeRel(sms.TrackPoint, sms.Status);
            ProcessPendingCommand(msg.Message);
        }

        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            XexunReport xRep = null;
            bool bInBetweenResponses = false;

            // The slice is copied so the parsers and the reply scans below see only this call's
            // bytes.
            byte[] arrChunk = new byte[iLength];
            Array.Copy(arrData, iStart, arrChunk, 0, iLength);
            arrData = arrChunk;
            string messString = System.Text.Encoding.ASCII.GetString(arrData);
            m_nlog.Info("Data: {0}", messString);
            if (m_bUseTK103Parser)
            {
                m_tk103Parser.Write(arrData);
            }
            if (m_bUseTcpParser)
            {
                m_tcpParser.Write(arrData);
            }
            if (m_bUseHashParser)
            {
                m_hashParser.Write(arrData);
            }

            do
            {
                xRep = null;

                // The TCP parser is polled first; once it yields, TK103 and hash parsing are off,
                // so later iterations use only it.
                if (m_bUseTcpParser)
                {
                    xRep = m_tcpParser.NextReport();
                    if (xRep != null)
                    {
                        m_bUseTK103Parser = false;
                        m_bUseHashParser = false;
                    }
                }
                // The sentence stays null for TCP reports, so only parsed sentences reach the
                // time-zone step below.
                Privitix.Nmea.Sentence sentence = null;

                if(m_bUseTK103Parser)
                {
                    sentence = m_tk103Parser.NextSentence() as XexunTK103Sentence;
                    if(sentence != null)
                    {
                        m_bUseTcpParser = false;
                        m_bUseHashParser = false;
                        xRep = new XexunTK103Report(sentence as XexunTK103Sentence);
                    }
                }
                if(m_bUseHashParser)
                {
                    sentence = m_hashParser.NextSentence() as XexunHashSentence;
                    if(sentence != null)
                    {
                        m_bUseTcpParser = false;
                        m_bUseTK103Parser = false;
                        xRep = new XexunHashReport(sentence as XexunHashSentence);
                    }
                }

                if (xRep != null)
                {

                    m_nlog.Info("Xexun: {0}", xRep);
                    bInBetweenResponses = true;

                    // Login happens once per connection, triggered by the first report that
                    // carries an IMEI.
                    if (NmeaConnection.Session == null && !string.IsNullOrEmpty(xRep.IMEI))
                    {
                        // This might be a partial device ID.
                        string imeiToUse = xRep.IMEI;
                        // This flag is still true only when TK103 is the detected format, whose
                        // IMEI may be partial. The full IMEI is then looked up among devices
                        // registered under this protocol's StringID.
                        if (m_bUseTK103Parser)
                        {
                            WelmeRel.Online.Directory.Device device = new Device();
                            device.LoadByPartialImeiAndProtocol(imeiToUse, StringID);
                            imeiToUse = device.IMEI;
                        }
                        NmeaConnection.Login("IMEI", imeiToUse, null);
                    }

                    if (NmeaConnection.Session != null)
                    {
                        Privitix.Geo.TrackPoint trackPoint = xRep.TrackPoint;  // this becomes position

                        if (NmeaConnection.Device != null &&
                            NmeaConnection.Device.DeviceDefinition != null &&
                            sentence != null &&
                            sentence is XexunHashSentence &&
                            xRep is XexunHashReport)
                        {
                            try
                            {
                                DeviceDefinitionMetaField metaField = NmeaConnection.Device.DeviceDefinition.GetMetaFieldByName("Time Zone");
                                double timeZoneOffset;

                                // The Time Zone metafield, added with default 0.0 by
                                // XexunDeviceDefinition, is read as hours. A missing or unparsable
                                // value, or any exception, leaves the track point unchanged.
                                if ((metaField.Value != null) && double.TryParse(metaField.Value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out timeZoneOffset))
                                {
                                    // Field 2 is a local yyMMddHHmmss stamp, and subtracting the
                                    // offset gives UTC. With Time Zone 2, a local 01:30 becomes
                                    // 23:30 of the previous day. When that day is earlier than the
                                    // track point's date (built from today's UTC date by
                                    // XexunHashReport), the date is swapped while hour, minute and
                                    // second stay.
                                    DateTime sentenceTimestamp = DateTime.ParseExact(sentence.GetField(2), "yyMMddHHmmss", CultureInfo.InvariantCulture).AddHours(-timeZoneOffset);
                                    if (sentenceTimestamp.Date < trackPoint.UTC.Date)
                                    {
                                        // Need to take the date from the timezone-adjusted timestamp.
                                        DateTime timestamp = new DateTime(
                                            sentenceTimestamp.Year,
                                            sentenceTimestamp.Month,
                                            sentenceTimestamp.Day,
                                            trackPoint.UTC.Hour,
                                            trackPoint.UTC.Minute,
                                            trackPoint.UTC.Second,
                                            DateTimeKind.Utc);
                                        trackPoint = new Privitix.Geo.TrackPoint(trackPoint.Position, trackPoint.Velocity, timestamp);
                                    }
                                }
                            }
                            catch
                            {}
                        }

                        ToWelmeRel(trackPoint, xRep.Status);
                    }

                    // Hash devices get a reply after each report: LOAD if this chunk contains '#',
                    // otherwise ON.
                    if(m_bUseHashParser)
                    {
                         string sendthis = "ON";
                         foreach(byte inByte in arrData)
                         {
                             if(inByte == (byte)'#')
                             {
                                 sendthis = "LOAD";
                                 break;
                             }
                         }
                         m_nlog.Info("Reply: {0}", sendthis);
                         NmeaConnection.ProtocolToDevice(sendthis);                       
                    }

                    // Runs once per report, after forwarding and any reply.
                    ProcessPendingCommand(xRep);
                }
            }
            while (xRep != null);

		// When no report was produced in this call but a session exists and hash parsing is still
		// enabled, a chunk containing ';' is answered with a single ON.
		if(m_bUseHashParser && NmeaConnection.Session != null && !bInBetweenResponses)
		{
           	foreach(byte inByte in arrData)
           	{
               	if(inByte == (byte)';')
               	{
  			m_nlog.Info("Reply: ON");
           	        NmeaConnection.ProtocolToDevice("ON");
                   		break;
               		}
            	}
            }              
        }

        #region properties and fields

        /// <summary>
        /// Also used as the protocol key when resolving partial TK103 IMEIs.
        /// </summary>
        public override string StringID { get { return "Xexun"; } }

        #endregion

    }


}
