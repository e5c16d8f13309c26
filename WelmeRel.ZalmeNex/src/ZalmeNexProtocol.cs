/*
 * Translates traffic from ZalmeNex devices on one NmeaConnection. A provider message logs the
 * connection in by the sender's address and runs any pending command. Raw bytes are fed to a
 * per-instance ZalmeNexParser, and each record from its reports can log in by IMEI, run pending
 * commands and be forwarded as a track point with status.
 */
using Privitix.Message;
using WelmeRel.Online.Net;
using System;
using Buffer = Privitix.Buffer;
using NLog;

namespace WelmeRel.ZalmeNex {

    public class ZalmeNexProtocol : Protocol {
        public ZalmeNexProtocol(NmeaConnection conn)
            : base(conn) {
        }

        public override void TranslateFromDevice(ProviderMessage msg) {
            NmeaConnection.Login("MSISDN", msg.ClientAddress, null);

            ProcessPendingCommand(msg.Message);
        }

        /// <summary>
        /// Copies the given slice into its own array before writing it to the parser; for example,
        /// iStart 4 and iLength 10 copy arrData[4] through arrData[13]. The do-while handles a
        /// report's current record before Next advances, and login happens only when DeviceID is
        /// set.
        /// </summary>
        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength) {
            ZalmeNexBinaryReport binReport;
            byte[] arrValid = new byte[iLength];
            Array.Copy(arrData, iStart, arrValid, 0, iLength);
            m_parser.Write(arrValid);
            while ((binReport = m_parser.NextReport()) != null) {
                do {
                    if (binReport.DeviceID != null) {
                        NmeaConnection.Login("imei", binReport.DeviceID, null);
                    }
                    ProcessPendingCommand(binReport);
                    ToWelmeRel(binReport.TrackPoint, binReport.Status);
                } while (binReport.Next());
            }
        }

        public override string StringID {
            get {
                return "ZalmeNex";
            }
        }

        /// <summary>
        /// The parser is a field, so whatever it retains between Write calls carries over to the
        /// next chunk on this protocol instance.
        /// </summary>
        ZalmeNexParser m_parser = new ZalmeNexParser();
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
    }
}
