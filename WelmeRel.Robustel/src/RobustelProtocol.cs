using System.Text;
using NLog;
using Privitix.Message;
using Privitix.Nmea;
using WelmeRel.Online.Net;

namespace WelmeRel.Robustel
{
    /// <summary>
    /// Robustel devices forward NMEA 0183 sentences ('$' ... '*hh' CR LF, XOR checksum). The
    /// proprietary sentence "$PRBID,&lt;device ID&gt;*hh" names the device and logs it in; RMC
    /// sentences (any talker) become positions; other sentences are passed to pending commands
    /// only. Over SMS the sender number identifies the device. Commands to the device go out as
    /// "$PRBCMD,&lt;text&gt;*hh" CR LF (see WrapResponse).
    /// </summary>
    public class RobustelProtocol : Protocol
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private Parser m_parser = new Parser();

        public RobustelProtocol(NmeaConnection conn)
            : base(conn)
        {
        }

        public override void TranslateFromDevice(ProviderMessage msg)
        {
            NmeaConnection.Login("MSISDN", msg.ClientAddress, null);

            m_parser.Write(msg.ToByteArray());
            Sentence sen = null;
            while ((sen = m_parser.NextSentence()) != null)
            {
                if (RMC.IsRMC(sen))
                    ToWelmeRel(new RMC(sen).TrackPoint, null);
            }

            ProcessPendingCommand(msg.Message);
        }

        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            m_parser.Write(arrData, iStart, iLength);

            Sentence sen = null;
            while ((sen = m_parser.NextSentence()) != null)
            {
                if (sen.GetCommand() == "$PRBID")
                {
                    NmeaConnection.Login("IMEI", sen.GetField(1), null);
                }
                else if (RMC.IsRMC(sen))
                {
                    // Positions from a device that has not named itself are not stored.
                    if (NmeaConnection.Session == null)
                        throw new Privitix.Directory.AuthenticationException("Device sends positions without $PRBID");

                    ToWelmeRel(new RMC(sen).TrackPoint, null);
                }
                else
                {
                    m_nlog.Info("Robustel: {0}", sen);
                }

                ProcessPendingCommand(sen);
            }
        }

        /// <summary>
        /// Data that is already a sentence (starts with '$') goes out as it is; anything else, such
        /// as a command text, is wrapped as "$PRBCMD,&lt;text&gt;*hh" CR LF.
        /// </summary>
        public byte[] WrapResponse(byte[] arrData)
        {
            if (arrData == null || arrData.Length == 0 || arrData[0] == (byte)'$')
                return arrData;

            string strBody = "PRBCMD," + Encoding.ASCII.GetString(arrData).TrimEnd('\r', '\n');
            byte bChecksum = 0;
            foreach (byte b in Encoding.ASCII.GetBytes(strBody))
                bChecksum ^= b;

            return Encoding.ASCII.GetBytes("$" + strBody + "*" + bChecksum.ToString("X2") + "\r\n");
        }

        public override string StringID
        {
            get { return "Robustel"; }
        }
    }
}
