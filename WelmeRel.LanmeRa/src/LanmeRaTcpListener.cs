/*
 * Plugin entry point for LanmeRa over TCP: creates a LanmeRaTcpConnection for each accepted
 * socket, registers the protocol on start, defaults the listener to port 13513 on install and
 * updates database field settings when upgrading from older versions.
 */
using System;
using System.Net.Sockets;
using WelmeRel.Online.Net.Tcp;
using Privitix.DAO;
using Privitix.Message;
using WelmeRel.Online.Net;
using Privitix.Reflection;

namespace WelmeRel.LanmeRa
{
    [LoadableAttribute(Installable = true, Description = "LanmeRa Protocol over TCP/IP")]
    public class LanmeRaTcpListener : TcpNmeaListener
    {
        protected override void OnStart()
        {
            // Registers the protocol through a protocol instance with no connection before the
            // base listener starts.
            LanmeRaProtocol protocol = new LanmeRaProtocol(null);
            protocol.InstallProtocol();

            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            return new LanmeRaTcpConnection(socket);
        }

        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
            ServerPort = 13513;
            Enabled = true;

            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get
            {
                return "LanmeRa";
            }
        }

        public override void Upgrade(Privitix.Reflection.LoadableType typeInfo)
        {
            // OldVersion must parse as a System.Version or the constructor throws; e.g. 3.1.0.4000
            // is lower and runs the update, while 3.1.0.4344 itself skips it. base.Upgrade runs in
            // either case.
            if (new Version(typeInfo.OldVersion) < new Version(3, 1, 0, 4344))
            {
                new UpgradeDAO().Upgrade4344();
            }
            base.Upgrade(typeInfo);
        }

        /// <summary>
        /// Database upgrade steps for the LanmeRa namespace.
        /// </summary>
        class UpgradeDAO : DAOBase
        {
            public UpgradeDAO() : base(null)
            {
            }

            public void Upgrade4344()
            {
                // Both statements set save_changes_only = 1 for the LanmeRa 'Ignition' field, one
                // in device field definitions and one in dictionary entries.
                base.ExecuteNonQuery("UPDATE device_def_field SET save_changes_only = 1 WHERE msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'LanmeRa' AND mf.name IN ('Ignition'))");
                base.ExecuteNonQuery("UPDATE msg_field_dictionary_entry SET save_changes_only = 1 WHERE in_msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'LanmeRa' AND mf.name IN ('Ignition'))");
            }
        }
    }
}
