/*
 * Abstract DAO over protocol_version. It loads one row either by numeric ID or by client name plus
 * major and minor version, and throws ProtocolVersionNotFoundException when the query returns
 * nothing. Its properties then read and write the loaded row's version, client name and owning
 * protocol ID.
 */
using System;
using Privitix.DAO;
using NLog;

namespace WelmeRel.Online.Net.DAO
{
	/// <summary>
	/// Loads protocol versions, based on the database table protocol_version
	/// </summary>
	public abstract class ProtocolVersionDAOSQL : DAOItem
	{
		#region Protected

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		private const string m_strTableName = "protocol_version";

		#endregion

		public ProtocolVersionDAOSQL() : base("protocol_version")
		{
		}

		/// <summary>
		/// Loads a protocol version by ID
		/// </summary>
		public override void LoadByID(int iID)
		{
			string strSql = "SELECT * FROM protocol_version WHERE protocol_version_id = " + iID;

			Fill(strSql);

			if (IsBaseEmpty)
			{
				throw new ProtocolVersionNotFoundException("ProtocolVersion was not found for ID = " + iID);
			}
		}

		/// <summary>
		/// Loads a protocol version based on version and client name
		/// </summary>
		public virtual void LoadByVersionAndClientName(System.Version verClient, string strClientName)
		{
			// Only Major and Minor are compared; build and revision are ignored, so clients 2.1.5
			// and 2.1.0 resolve to the same row. The client name goes through EscapeString before
			// being placed in quotes.
			string strSql = "SELECT * FROM protocol_version WHERE major_version = " + verClient.Major + 
					" AND minor_version = " + verClient.Minor +
					" AND client_name = '" + DAOBase.EscapeString(strClientName) + "'";

			Fill(strSql);

			if (IsBaseEmpty)
			{
				// The message carries both the client name and the full version text so the
				// failing lookup can be identified.
				throw new ProtocolVersionNotFoundException("ProtocolVersion was not found for " + 
					strClientName + " " + verClient);
			}
		}

		public virtual System.Version Version
		{
			get { return GetVersion(); }
			set { SetVersion(value); }
		}

		public virtual string ClientName
		{
			get { return GetString("client_name"); }
			set { SetString("client_name", value); }
		}

		public virtual string ProtocolID
		{
			get { return GetString("protocol_id"); }
			set { SetString("protocol_id", value); }
		}

	}
}
