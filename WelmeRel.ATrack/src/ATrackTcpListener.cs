/*
 * Registers the ATrack TCP listener as an installable component and prepares the database for it.
 * Starting installs the ATrack protocol with no connection before the base listener starts, and
 * every accepted socket becomes an ATrackTcpConnection. Install and Upgrade both write a VIN
 * message field. Upgrade also runs version-gated SQL migrations through the nested UpgradeDAO
 * before delegating to the base.
 */
using Unit = Privitix.Unit;
using System;

using Privitix.Message;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Nmea;

using WelmeRel.Online;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;

using System.Net.Sockets;

namespace WelmeRel.ATrack
{
    [Loadable(Installable = true, Description = "ATrack Protocol over TCP/IP")]
    public class ATrackTcpListener : TcpNmeaListener
    {
        #region Overridden methods

        protected override void OnStart()
        {
            ATrackProtocol prot = new ATrackProtocol(null);
            prot.InstallProtocol();

            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            return new ATrackTcpConnection(socket);
        }

        public override void Install(LoadableType typeInfo)
        {
            // New installs listen on port 6000 and are enabled, and both values are set before
            // base.Install runs.
            this.ServerPort = 6000;
            this.Enabled = true;
            m_InstallWelmeRelVariables();
            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get
            {
                return "ATrack";
            }
        }

        public override void Upgrade(LoadableType typeInfo)
        {
            // Each migration runs only when upgrading from a version below its threshold. new
            // Version throws if OldVersion is not a valid version string, which aborts the whole
            // upgrade.
            if (new Version(typeInfo.OldVersion) < new Version(3, 1, 0, 4364))
            {
                UpgradeDAO upgradeDAO = new UpgradeDAO();
                upgradeDAO.Upgrade4364();
            }
            if (new Version(typeInfo.OldVersion) <= new Version(4, 0, 0, 763))
            {
                try
                {
                    UpgradeDAO upgradeDAO = new UpgradeDAO();
                    upgradeDAO.Upgrade4_0_0_763();
                }
                catch (Exception)
                { //Failing upgrade due to already existing relations and such is not prohibitive for the upgrade
                }
            }
            m_InstallWelmeRelVariables();

            base.Upgrade(typeInfo);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Installs the welmeRel variables
        /// </summary>
        private void m_InstallWelmeRelVariables()
        {
            // Add a WelmeRel variable
            MessageNamespace msgns = MessageNamespace.GetDefaultNamespace();

            MessageFieldWriter writer = new MessageFieldWriter();
            writer.Add(new MessageField(0, msgns.ID, "VIN", "", typeof(string), Unit.NONE, "VIN"));
            writer.Update();
        }

        #endregion

        #region Nested types

        private class UpgradeDAO : DAOBase
        {
            public UpgradeDAO()
                : base((string)null)
            {
            }

            public void Upgrade4364()
            {
                // Marks the ATrack Ignition field as save-changes-only, both in device definition
                // fields and in dictionary entries that take it as input.
                ExecuteNonQuery("UPDATE device_def_field SET save_changes_only = 1 WHERE msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'ATrack' AND mf.name IN ('Ignition'))");
                ExecuteNonQuery("UPDATE msg_field_dictionary_entry SET save_changes_only = 1 WHERE in_msg_field_id IN (SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id WHERE ns.name = 'ATrack' AND mf.name IN ('Ignition'))");
            }

            public void Upgrade4_0_0_763()
            {
                // Renames Input1..Input8 to Input0..Input7 in ascending order. At i = 0 Input1
                // becomes Input0, which frees Input1 for Input2 at i = 1, and so on, so no step
                // targets a name still in use.
                for (int i = 0; i < 8; i++)
                {
                    ExecuteNonQuery("UPDATE msg_field SET name = 'Input" + i + "' WHERE name = 'Input" + (i + 1).ToString() +
                        "' AND msg_ns_id IN (SELECT ns.msg_ns_id FROM msg_namespace ns WHERE ns.name = 'ATrack')");
                }
            }
        }

        #endregion
    }
}
