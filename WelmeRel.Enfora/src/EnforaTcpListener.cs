namespace WelmeRel.Enfora
{
    using System;
    using System.Net.Sockets;

    using Privitix.Nmea;
    using Privitix.Reflection;
    using Privitix.Serialization;
    using NLog;
    using WelmeRel.Online;
    using WelmeRel.Online.Net;
    using WelmeRel.Online.Directory;
    using WelmeRel.Online.Net.Tcp;
    using Privitix.Directory;
    using Privitix.DAO;

    /// <summary>
    /// Listener for the Enfora protocol over TCP/IP.
    /// </summary>
    [Loadable(Description = "Enfora Protocol over TCP/IP", Installable = true)]
    public class EnforaTcpListener : TcpNmeaListener
    {
        /// <summary>
		/// Default constructor.
		/// </summary>
		public EnforaTcpListener()
        {
        }

        #region Methods
        /// <summary>
        /// Install the Enfora protocol when the server is started.
        /// </summary>
        protected override void OnStart()
        {
            // The protocol is installed with no connection before the base listener starts, so it
            // exists before any device connects.
            EnforaProtocol protocol = new EnforaProtocol(null);
            protocol.InstallProtocol();

            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            return new EnforaTcpConnection(socket);
        }

        /// <summary>
        /// Install the listener on its default port.
        /// </summary>
        /// <param name="typeInfo">LoadableType holding information about Loadable.</param>      
        public override void Install(LoadableType typeInfo)
        {
            // TCP and UDP listeners both default to port 1721.
            ServerPort = 1721;
            Enabled = true;
            base.Install(typeInfo);
			// Runs after base.Install, so a fresh install stores FlipGPIO true while upgrades
			// store false.
			m_SetFlipGPIO(true); // This affect how the GPIO input/output is sent/parsed
        }

		public override void Upgrade(LoadableType typeInfo)
		{
			base.Upgrade(typeInfo);
			// Existing sites get false, keeping their earlier GPIO behaviour; an already stored
			// value is never overwritten.
			m_SetFlipGPIO(false);
			// The one-time field update runs only when upgrading from a version before 3.1.0.4344.
			if (new Version(typeInfo.OldVersion) < new Version(3, 1, 0, 4344))
			{
				UpgradeDAO dao = new UpgradeDAO();
				dao.Upgrade4344();
			}
		}

		private void m_SetFlipGPIO(bool bNewInstall)
		{
			SiteSettings settings = new SiteSettings();
			settings.LoadByNamespace("Enfora");
			// Only set setting if it is not already set
			if (settings.GetValue("FlipGPIO") == null)
			{
				settings.SetValue("FlipGPIO", bNewInstall);
				settings.Update();
			}
		}

        public override string ProtocolID
        {
            get
            {
                return "Enfora";
            }
        }

        #endregion

		private class UpgradeDAO : DAOBase
		{
			public UpgradeDAO()
				:base(null)
			{}

			/// <summary>
			/// Sets save_changes_only on every device field and dictionary entry whose message
			/// field is in the Enfora namespace; running it again changes nothing further.
			/// </summary>
			public void Upgrade4344()
			{
				// Set save changes only for all Enfora msg_fields
				ExecuteNonQuery("UPDATE device_def_field SET save_changes_only = 1 WHERE msg_field_id IN (" +
						"SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id " +
					        "WHERE ns.name = 'Enfora')");
				ExecuteNonQuery("UPDATE msg_field_dictionary_entry SET save_changes_only = 1 WHERE in_msg_field_id IN (" +
						"SELECT mf.msg_field_id FROM msg_field mf INNER JOIN msg_namespace ns ON mf.msg_ns_id = ns.msg_ns_id " +
						"WHERE ns.name = 'Enfora')");
			}
		}
    }
}
