using System;
using System.Collections.Generic;
using System.Configuration;

using WelmeRel.Client;
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Nmea.Command;

namespace WelmeRel.Terminal
{
    public class TerminalClient
    {
        /// <summary>
        /// Returns sessions used since dtLastUsed, always including unknown sessions, sorted newest
        /// first.
        /// </summary>
        public static IEnumerable<TerminalSessionBag> GetSessionList(DateTime dtLastUsed, bool bIncludeAuthenticated)
        {
            // client must supply time in UTC
            dtLastUsed = dtLastUsed.ToUniversalTime();

            List<TerminalSessionBag> list = new List<TerminalSessionBag>();
            SelectTerminalSessionsCmdBuilder findCmd = new SelectTerminalSessionsCmdBuilder(dtLastUsed, true, bIncludeAuthenticated);
            GenericCmd resultCmd = m_SendCommand(findCmd);
            TableCmdBuilder tblOut = new TableCmdBuilder(resultCmd);
            foreach (FRROW row in tblOut.GetRows())
            {
                list.Add(new TerminalSessionBag(row));
            }
            // Compares tsb2 to tsb1 to get descending LastUsed order.
            list.Sort(delegate(TerminalSessionBag tsb1, TerminalSessionBag tsb2) { return tsb2.LastUsed.CompareTo(tsb1.LastUsed); });
            return list;
        }

        /// <summary>
        /// Returns the latest messages of a terminal session (strType "TerminalSessionID") or of the
        /// current session of a device (strType "DeviceID") with a time stamp after dtLastUpdate.
        /// </summary>
        public static IEnumerable<TerminalMessageBag> GetMessageList(long lngID, string strType, DateTime dtLastUpdate)
        {
            // client must supply time in UTC
            dtLastUpdate = dtLastUpdate.ToUniversalTime();

            List<TerminalMessageBag> list = new List<TerminalMessageBag>();
            SelectTerminalMessagesCmdBuilder findCmd = new SelectTerminalMessagesCmdBuilder(lngID, strType);
            GenericCmd resultCmd = m_SendCommand(findCmd);
            TableCmdBuilder tblOut = new TableCmdBuilder(resultCmd);
            foreach (FRROW row in tblOut.GetRows())
            {
                TerminalMessageBag bag = new TerminalMessageBag(row);
                if (bag.TimeStamp > dtLastUpdate)
                    list.Add(bag);
            }
            return list;
        }

        /// <summary>
        /// Sends raw data to a terminal session (strType "TerminalSessionID") or to a device (any
        /// other type; lngID is then the device ID) over the given transport.
        /// </summary>
        public static void SendMessage(long lngID, string strType, string strTransport, string strData)
        {
            if (strType == "TerminalSessionID")
                m_SendCommand(new SendRawDataCmdBuilder(lngID, strTransport, strData));
            else
                m_SendCommand(new SendRawDataCmdBuilder((int)lngID, strTransport, strData));
        }

        /// <summary>
        /// Closes every connection of the terminal session.
        /// </summary>
        public static void DisconnectTerminalSession(long lngID)
        {
            m_SendCommand(new DisconnectTerminalSessionCmdBuilder(lngID));
        }

        private static GenericCmd m_SendCommand(FRCMD cmd)
        {
            // Falls back to localhost and port 30175 when the settings are missing or the port is
            // not an integer.
            String strHost = ConfigurationManager.AppSettings["ServiceAddress"];
            int iPort = 0;

            if (strHost == null)
                strHost = "localhost";
            if (!int.TryParse(ConfigurationManager.AppSettings["NmeaPort"], out iPort))
                iPort = 30175;

            WelmeRelClientCmd client = new WelmeRelClientCmd(strHost, iPort);

            // Connects with the system account and opens a new connection for every command.
            client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);

            GenericCmd resultCmd = client.CmdToServer(cmd);

            client.Disconnect();

            return resultCmd;
        }
    }
}
