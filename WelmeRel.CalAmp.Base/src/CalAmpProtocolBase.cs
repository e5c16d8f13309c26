/*
 * Connects device traffic to the platform. For raw data it parses a report, logs the connection in
 * by mobile ID, passes the report to pending-command handling, forwards the track point and status
 * values, and sends back any acknowledgement the report produced. Provider messages instead log in
 * by client address and continue in the base class.
 */
using NLog;

using System.Net.Sockets;

using Privitix;
using Privitix.Geo;
using Privitix.Reflection;
using Privitix.Message;

using WelmeRel.Online.Command;
using WelmeRel.Online.Net;

namespace WelmeRel.CalAmp.Base
{
    public abstract class CalAmpProtocolBase : WelmeRel.Online.Net.Protocol
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private CalAmpParser m_parser = new CalAmpParser();

        #region Constructor
        public CalAmpProtocolBase(NmeaConnection conn) : base(conn) { }
        #endregion

        #region Protocol Overrides
        public override void TranslateFromDevice(ProviderMessage msg)
        {
            NmeaConnection.Login("MSISDN", msg.ClientAddress, null);
            ProcessPendingCommand(msg.Message);
            base.TranslateFromDevice(msg);
        }

        public override void TranslateFromDevice(
            byte[] arrData,
            int iStart,
            int iLength)
        {
            // A parse failure propagates here as FormatException, before login or forwarding
            // happens.
            CalAmpLMU msgInfo = CalAmpParser.ParseReport(arrData);

            if ((msgInfo != null) && (msgInfo.MobileID != null))
            {
                NmeaConnection.Login("IMEI", msgInfo.MobileID, null);
            }

            ProcessPendingCommand(msgInfo);

            if (msgInfo != null)
            {
                ToWelmeRel(msgInfo.TrackPoint, msgInfo.Status);

                if (msgInfo.Response != null)
                {
                    // Only reports with service type 1 carry a response.
                    NmeaConnection.ProtocolToDevice(msgInfo.Response);
                }
            }
        }
        #endregion
    }
}
