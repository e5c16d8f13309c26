using System;
using System.Data;
using System.Text;
using Privitix.Nmea;
using WelmeRel.Online.Net;
using Privitix.Nmea.Command;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Serialization;
using WelmeRel.Online.Command;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// WelmeRel protocol for the Sanav report format
    /// 
    /// Each connection will have its own instance of this class.
    /// </summary>
    public class SanavProtocol : PoolProtocol
    {
        private SanavReportParser m_parser = new SanavReportParser();

        /// <summary>
        /// Initializes a new instance of the SanavProtocol class.
        /// </summary>
        /// <param name="conn">The NmeaConnection instance to attach.</param>
        public SanavProtocol(NmeaConnection conn)
            : base(conn)
        {

        }

        /// <summary>
        /// Converts message from device and sends them to WelmeRel server.
        /// Handles commands pending for the device.
        /// </summary>
        /// <param name="msg">Message object</param>
        public override void TranslateFromDevice(ProviderMessage msg)
        {
            //Login using MSISDN
            NmeaConnection.Login("MSISDN", msg.ClientAddress, null);

            SanavReport report = null;

            //First, try device types that sends sanav data over SMS
            report = SanavHumanReadableParser.ParseMessage(msg);

            // Free-text SMS takes priority. The stream parser sees the message only when it is not
            // a known text alert.
            if (report == null)
            {
                //Nope, no tricks.
                m_parser.Write(msg.Message);
                report = m_parser.NextReport();
            }
            {
                // A text that fails to parse may still be the reply to a pending command.
                if (report == null)
                {
                    //A pending command might complete here instead
                    ProcessPendingCommand(msg.Message);

                }
                else
                {
                    ProcessPendingCommand(report);
                    ToWelmeRel(report.TrackPoint, report.Status);
                }
            }
        }


        /// <summary>
        /// Implements IProtocol interface
        /// 
        /// Handle data coming in from the NmeaConnection and send it to the 
        /// WelmeRel server.
        /// </summary>
        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            // the udp and http protocol has only one packet in each data block.  new data block = new parser.
            if(NmeaConnection.Transport == "udp" || NmeaConnection.Transport == "http")
            {
                // This is set and never cleared, so once a UDP or HTTP block has been seen, this
                // parser instance treats every block as one packet.
                m_parser.OnePacket = true;
            }

            // Only the valid range of the buffer is handled
            byte[] arrValid = new byte[iLength];
            Array.Copy(arrData, iStart, arrValid, 0, iLength);
            arrData = arrValid;

            // Write it to the decoder
            m_parser.Write(arrData);

            // Try to decode the stream, this may return null if there are
            // not enough response in the decoder.
            SanavReport report = m_parser.NextReport();

            // Pool Login
            if (PoolLogin(arrData, m_parser.IMEI)) return;

            if (report != null)
            {

                // Add more status signals depending on the model
                var ddef = NmeaConnection.Device.DeviceDefinition as SanavDeviceDefinition;
                // Models that are not Sanav definitions skip the extra model-specific signals.
                if (ddef != null) ddef.AddSignals(report);

                ToWelmeRel(report.TrackPoint, report.Status);

                // Some reports carry a reply that must go back to the device.
                if (report.Response != null)
                    NmeaConnection.ProtocolToDevice(report.Response);

                ProcessPendingCommand(report);
            }
            else
            {
                //Did we get a standard response?
                string strData = Encoding.ASCII.GetString(arrData);
                // Only an exact "\r\nOK\r\n" block completes a pending command and keeps the
                // connection alive. Other unparsed data is ignored.
                if (strData == "\r\nOK\r\n")
                {
                    ProcessPendingCommand(strData);
                    NmeaConnection.KeepAlive();
                }
            }

        }


        /// <summary>
        /// Intended to be used in GUIs, String value returned as protocol type.
        /// </summary>
        public override string StringID
        {
            get { return "Sanav"; }
        }

        /// <summary>
        /// Wrap commands ready for sending to the device.
        /// </summary>
        public static byte[] WrapCommand(byte[] arrData)
        {
            // Commands not starting with '@' (byte 64), and null or empty input, are returned
            // unchanged.
            byte[] arrSendData = arrData;

            // Commands starting with '@' must be terminated with CRLF
            if (arrData != null && arrData.Length > 0 && arrData[0] == 64)
            {
                string strCommand = Encoding.ASCII.GetString(arrData);
                // The command is trimmed and given a CRLF when it lacks one, e.g. "@CMD " becomes
                // "@CMD\r\n".
                if (!(arrData.Length > 2 && strCommand.EndsWith("\r\n")))
                {
                    arrSendData = Encoding.ASCII.GetBytes(strCommand.Trim() + "\r\n");
                }
            }

            return arrSendData;
        }

        public override IPoolParser PoolParser
        {
            get { return m_parser; }
        }
    }
}
