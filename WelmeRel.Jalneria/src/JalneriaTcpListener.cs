/*
 * Provides an installable TCP listener that accepts device sockets and hands each one to a
 * JalneriaTcpConnection. On start, it installs the Jalneria protocol before the base listener
 * starts. On install, it sets port 8500 and enables itself. On upgrade from an older build, it
 * marks most Jalneria message fields as save-changes-only in the database before the base upgrade
 * runs.
 */
using System;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Net;
using System.Net.Sockets;
using Privitix.Reflection;
using Privitix.DAO;


namespace WelmeRel.Jalneria
{
    //This is generation 2 
    [Loadable(Installable=true, Description="Jalneria Protocol over TCP/IP")]
    public class JalneriaTcpListener : TcpNmeaListener
    {
        protected override void OnStart()
        {
            // This protocol instance has no connection and is used only for InstallProtocol, which
            // runs before base.OnStart.
            JalneriaTcpProtocol prot = new JalneriaTcpProtocol(null);
            prot.InstallProtocol();
            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            return new JalneriaTcpConnection(socket);
        }

        public override void Install(LoadableType typeInfo)
        {
            // The port and enabled state are set only here, on install; Upgrade leaves them as
            // they are.
            ServerPort = 8500;
            Enabled = true;
         
            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get
            {
                return "Jalneria";
            }
        }

        public override void Upgrade(LoadableType typeInfo)
        {
            // Only installations whose previous version is below 3.1.0.4344 run the field update.
            // Constructing the Version throws if OldVersion is not a valid version string.
            if (new Version(typeInfo.OldVersion) < new Version(3, 1, 0, 4344))
            {
                UpgradeDAO dao = new UpgradeDAO();
                dao.Upgrade4344();
            }
            base.Upgrade(typeInfo);
        }

        private class UpgradeDAO : DAOBase
        {
            public UpgradeDAO()
                : base(null)
            {
            }

            /// <summary>
            /// Marks every Jalneria field and dictionary entry as save-changes-only, except event
            /// fields such as Movement or Overspeed, which keep saving every value.
            /// </summary>
            public void Upgrade4344()
            {
                ExecuteNonQuery(
                    @"UPDATE device_def_field SET save_changes_only = 1 
                    WHERE msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf 
                     INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Jalneria' 
                     AND mf.name NOT IN ('Movement', 'Geofence', 'GpsBlind', 'Impact', 'Tow', 'Overspeed', 'GpsAntennaCut', 'ExternalPowerCut', 'RFID'))");
                ExecuteNonQuery("UPDATE msg_field_dictionary_entry SET save_changes_only = 1" +
                    " WHERE in_msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf" +
                    " INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Jalneria' " +
                    " AND mf.name NOT IN ('Movement', 'Geofence', 'GpsBlind', 'Impact', 'Tow', 'Overspeed', 'GpsAntennaCut', 'ExternalPowerCut', 'RFID'))");
            }
        }
    }
}
