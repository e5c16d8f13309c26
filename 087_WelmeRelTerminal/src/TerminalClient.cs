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
