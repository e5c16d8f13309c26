/*
 * Installable TCP listener for Concox devices that creates a ConcoxTcpConnection per accepted
 * socket. OnStart installs the protocol definition before the base listener starts. Install,
 * Upgrade and Update each end by making sure the Concox site settings IdleLegacy and
 * IgnoreHeartbeat exist. ConcoxProtocol reads those settings once per process.
 */
using System;
using WelmeRel.Online.Net.Tcp;
using Privitix.Directory;
using System.Net.Sockets;
using Privitix.Reflection;
using Privitix.DAO;

namespace WelmeRel.Concox
{
    [LoadableAttribute(Installable = true, Description = "Concox Protocol over TCP/IP")]
    public class ConcoxTcpListener : TcpNmeaListener
    {
        protected override void OnStart()
        {
            ConcoxProtocol protocol = new ConcoxProtocol(null);
            protocol.InstallProtocol();	    //Protocol may not initialized yet, namely when it is newly deployed

            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            return new ConcoxTcpConnection(socket);
        }

        public override void Install(LoadableType typeInfo)
        {
            // The default port and enabled state are set before base install so they are stored
            // with it.
            ServerPort = 8821;
            Enabled = true;
            base.Install(typeInfo);
            m_InstallSettings();
        }

        public override void Upgrade(LoadableType typeInfo)
        {
            // Installations at or below this version get the database migration, which runs before
            // the base upgrade.
            if (new Version(typeInfo.OldVersion) <= new Version(4, 0, 0, 4946))
            {
                new UpgradeDAO().UpgradeFrom_4_0_0_4946();
            }
            base.Upgrade(typeInfo);
            m_InstallSettings();
        }

        public override void Update()
        {
            base.Update();
            m_InstallSettings();
        }

        private class UpgradeDAO : DAOBase
        {
            public UpgradeDAO()
                : base(null)
            {
            }

            public void UpgradeFrom_4_0_0_4946()
            {
                // Sets save_changes_only for the Concox DoorStatus field in both the device
                // definition and dictionary tables.
                ExecuteNonQuery("UPDATE device_def_field SET save_changes_only = 1 WHERE msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Concox' AND mf.name IN ('DoorStatus'))");
                ExecuteNonQuery("UPDATE msg_field_dictionary_entry SET save_changes_only = 1 WHERE in_msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'Concox' AND mf.name IN ('DoorStatus'))");
            }
        }

        /// <summary>
        /// Adds each missing setting as false and saves after each one; existing values are left
        /// unchanged, so reruns on Update keep them.
        /// </summary>
        private void m_InstallSettings()
        {
            SiteSettings settings = new SiteSettings();
            settings.LoadByNamespace("Concox");
            if (!settings.ContainsValueName("IdleLegacy"))
            {
                settings.SetValue("IdleLegacy", false);
                settings.Update();
            }

            if (!settings.ContainsValueName("IgnoreHeartbeat"))
            {
                settings.SetValue("IgnoreHeartbeat", false);
                settings.Update();
            }
        }

        #region Setup & Settings
        public override string ProtocolID
        {
            get
            {
                return "Concox";
            }
        }
        #endregion
    }
}
