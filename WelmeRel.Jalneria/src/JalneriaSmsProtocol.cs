/*
 * Turns SMS text from a Jalneria device into position and status updates, and prefixes some
 * outgoing replies with the device password. TranslateFromDevice tries a plain NMEA RMC sentence
 * first, then the Jalneria text report, then the Jalneria2 report, and forwards the first match to
 * ToWelmeRel. Text that matches none of them is dropped. CheckResponse works on outgoing bytes and
 * changes them only for generation-two device definitions.
 */
using System.Text;
using Privitix.Message;
using Privitix.Nmea;
using NLog;
using WelmeRel.Online;
using WelmeRel.Online.Net;

namespace WelmeRel.Jalneria
{
    //It is generation 1
    public class JalneriaSmsProtocol : JalneriaProtocol
    {
        private static Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public JalneriaSmsProtocol(NmeaConnection conn)
            : base(conn) { }

        public override void TranslateFromDevice(ProviderMessage msg)
        {
            m_nlog.Info("Jalneria: {0}", msg);
            // Login and pending-command handling run before any parsing, so they happen even for
            // text that matches no known format.
            NmeaConnection.Login("MSISDN", msg.ClientAddress, null);
            ProcessPendingCommand(msg);

            // A plain NMEA RMC sentence in the text is tried first; only when it is absent are the
            // Jalneria text formats checked.
            byte[] arrData = msg.ToByteArray();
            Parser nmea = new Parser();
            nmea.Write(arrData);

            NmeaBase nmeaRMC = null;
            Sentence sentence = nmea.NextSentence();
            if (RMC.IsRMC(sentence))
            {
                nmeaRMC = new RMC(sentence);
            }

            if (nmeaRMC != null)
            {
                ToWelmeRel(((RMC)nmeaRMC).TrackPoint, null);
            }
            //Parse as regular Jalneria SMS messages
            else if (JalneriaSmsReport.IsSmsReport(msg.Message))
            {
                JalneriaSmsReport sms = new JalneriaSmsReport(msg.Message);
                Privitix.Geo.TrackPoint tp = sms.TrackPoint;
                // A report with no usable fix, such as a bare SOS text, takes the device's last
                // known position with the report's time and is marked not valid.
                if (Privitix.Geo.TrackPoint.IsNullOrEmpty(tp))
                {
                    tp = new Privitix.Geo.TrackPoint(NmeaConnection.Device.TrackPoint.Position, null, sms.TrackPoint.UTC, false);
                }
                ToWelmeRel(tp, sms.Status);
            }
            //Parse as Jalneria2 SMS messages
            else if (Jalneria2SmsReport.IsSmsReport(msg.Message))
            {
                Jalneria2SmsReport sms2 = new Jalneria2SmsReport(msg.Message);
                ToWelmeRel(sms2.TrackPoint, sms2.Status);
            }
        }

        public byte[] CheckResponse(byte[] arrData)
        {
            byte[] arrRet = arrData;
            JalneriaDeviceDefinition devDef = NmeaConnection.Device.DeviceDefinition as JalneriaDeviceDefinition;
            // Null or one-byte data passes through unchanged, as does data for a device definition
            // that is not a Jalneria one; in those cases the same array instance is returned.
            if (arrData == null || arrData.Length < 2)
            {
            }
            else if (devDef != null)
            {
                if (devDef.ProtocolVersion == JalneriaProtocolVersion.GenerationTwo)
                {
                    // Only answers that start with an uppercase ASCII letter get the prefix: "ABC"
                    // with password "1234" becomes "1234,ABC". The configured password is used
                    // first, and the definition's default is used when it is empty.
                    if (arrData[0] >= 'A' && arrData[0] <= 'Z')
                    {
                        //Re-write the password if it is that type of answer, default password as per devDef
                        StringBuilder sb = new StringBuilder();
                        string strPassword = NmeaConnection.Device.DevicePassword;
                        if (string.IsNullOrEmpty(strPassword))
                            strPassword = devDef.DefaultDevicePassword;
                        sb.Append(strPassword);
                        sb.Append(",");
                        sb.Append(Encoding.ASCII.GetString(arrData));
                        arrRet = Encoding.ASCII.GetBytes(sb.ToString());
                    }
                }
            }
            return arrRet;
        }
    }
}
