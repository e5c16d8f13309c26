/*
 * Listens for Megastek devices over TCP and creates a MegastekTcpConnection for each accepted
 * socket. OnStart installs the Megastek protocol before the base listener starts. Install sets a
 * default port of 8000 and enables the listener before base installation runs.
 */
using System;
using Privitix.Reflection;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;
using System.Net.Sockets;
using Privitix.DAO;

namespace WelmeRel.Megastek
{
    [LoadableAttribute(Installable = true, Description = "Megastek Protocol over TCP/IP")]
    public class MegastekTcpListener : TcpNmeaListener
    {
        protected override void OnStart()
        {
            MegastekProtocol pro = new MegastekProtocol(null);
            pro.InstallProtocol();

            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            return new MegastekTcpConnection(socket);
        }

        public override void Install(LoadableType typeInfo)
        {
            this.ServerPort = 8000;
            this.Enabled = true;
            base.Install(typeInfo);
        }
        public override string ProtocolID
        {
            get { return "Megastek"; }
        }

        public override void Upgrade(LoadableType typeInfo)
        {
            // Installations upgraded from version 3.1.0.5181 or earlier get this one-off database
            // change before the base upgrade runs.
            if (new Version(typeInfo.OldVersion) <= new Version(3, 1, 0, 5181))
            {
                UpgradeDAO upgradedao = new UpgradeDAO();
                upgradedao.Upgrade5181();
            }
            base.Upgrade(typeInfo);
        }

        private class UpgradeDAO : DAOBase
        {
            public UpgradeDAO()
                : base((string)null)
            {
            }

            public void Upgrade5181()
            {
                // Both statements set save_changes_only = 1 for the ACC field of the Megastek
                // namespace, first in device field definitions and then in dictionary entries. A
                // subquery over msg_field and msg_namespace selects the field.
                base.ExecuteNonQuery("UPDATE device_def_field SET save_changes_only = 1 WHERE msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Megastek' AND mf.name IN ('ACC'))");
                base.ExecuteNonQuery("UPDATE msg_field_dictionary_entry SET save_changes_only = 1 WHERE in_msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Megastek' AND mf.name IN ('ACC'))");
            }
        }
    }
}
