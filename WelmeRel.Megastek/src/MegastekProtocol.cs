using Privitix.Message;
using Privitix.Nmea;
using WelmeRel.Online.Net;
using NLog;

namespace WelmeRel.Megastek
{
    /// <summary>
    /// Megastek reports over TCP, UDP or SMS. Over TCP and UDP each report logs the device in by
    /// the IMEI it carries (pooled, so a device that reconnects keeps its connection); over SMS
    /// the sender number identifies the device.
    /// </summary>
    public class MegastekProtocol : PoolProtocol
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private MegastekParser m_parser = new MegastekParser();

        public MegastekProtocol(NmeaConnection conn)
            : base(conn)
        {
        }

        public override void TranslateFromDevice(ProviderMessage msg)
        {
            NmeaConnection.Login("MSISDN", msg.ClientAddress, null);

            m_parser.Write(msg.ToByteArray());

            MegastekSentence sen = null;
            while ((sen = m_parser.NextSentence() as MegastekSentence) != null)
            {
                if (MegastekReport.IsReport(sen))
                {
                    MegastekReport report = new MegastekReport(sen);
                    ToWelmeRel(report.TrackPoint, report.Status);
                }
            }

            ProcessPendingCommand(msg.Message);
        }

        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            // Drops what the parser held from the old socket after a pooled restart.
            base.TranslateFromDevice(arrData, iStart, iLength);

            m_parser.Write(arrData, iStart, iLength);

            MegastekSentence sen = null;
            while ((sen = m_parser.NextSentence() as MegastekSentence) != null)
            {
                if (MegastekReport.IsReport(sen))
                {
                    MegastekReport report = new MegastekReport(sen);

                    // The login went to another pooled connection, which now has the data.
                    if (PoolLogin(sen.ToByteArray(), report.IMEI))
                        return;

                    ToWelmeRel(report.TrackPoint, report.Status);
                }
                else
                {
                    m_nlog.Info("Not a Megastek report: {0}", sen);
                }

                ProcessPendingCommand(sen);
            }
        }

        public override string StringID
        {
            get { return "Megastek"; }
        }

        public override IPoolParser PoolParser
        {
            get { return m_parser; }
        }
    }
}
