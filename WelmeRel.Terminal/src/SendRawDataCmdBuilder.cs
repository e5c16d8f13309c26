/*
 * Builds the _SendRawData request for SendRawDataCmdExe. One overload addresses a device by int ID
 * and the other a terminal session by long ID, and both carry the transport name and the data to
 * send.
 */
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using Privitix.Nmea;

namespace WelmeRel.Terminal
{
    public class SendRawDataCmdBuilder : FRCMD
    {
        public SendRawDataCmdBuilder(int iDevice, string strTransport, string strData) : base(null, "_SendRawData", 0)
        {
            AddSentence(new FRVAL("DeviceID", iDevice));
            AddSentence(new FRVAL("Transport", strTransport));
            AddSentence(new FRVAL("Data", strData));
        }

        public SendRawDataCmdBuilder(long lngTerminalSessionID, string strTransport, string strData) : base(null, "_SendRawData", 0)
        {
            // Sent as text; the executor reads it back with long.Parse.
            AddSentence(new FRVAL("TerminalSessionID", lngTerminalSessionID.ToString()));
            AddSentence(new FRVAL("Transport", strTransport));
            AddSentence(new FRVAL("Data", strData));
        }
    }
}
