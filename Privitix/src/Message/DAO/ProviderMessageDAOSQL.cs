/*
 * Maps rows of the provider_message table onto the queue-item base class. On save it copies the
 * message text (cut to 255 characters), client address and transport into their columns for new
 * items only. LoadNext selects the single oldest message that is due for delivery, skipping
 * devices that already have a pending message, and LoadPending loads pending rows. CreateItem then
 * rebuilds a ProviderMessage from the loaded columns. TopLimit places the row limit as MSSQL "TOP"
 * or as a trailing "LIMIT", depending on DAOFactory.DatabaseType.
 */
using System;
using NLog;

using Privitix.Configuration;
using Privitix.DAO;

namespace Privitix.Message.DAO
{
	/// <summary>
	/// Summary description for ProviderMessageDAOSQL.
	/// </summary>
	public class ProviderMessageDAOSQL : QueueItemDAOSQL
	{
		private const string TABLE_NAME = "provider_message";

		/// <summary>
		/// The table name also fixes the key column the base class reads, here
		/// "provider_message_id".
		/// </summary>
		public ProviderMessageDAOSQL() : base(TABLE_NAME)
		{
			// Empty
		}

		#region Overrides

		protected override void OnSaveItem(QueueItem item)
		{
			ProviderMessage telItem = item as ProviderMessage;
			// Only unsaved items (ID 0) get these columns, so later saves of an existing row keep
			// the stored message, address and transport.
			if ((telItem != null) && (telItem.ID == 0))
			{
				string strMessage = telItem.Message;
				// A 300-character message is stored as its first 255 characters, while a null
				// message passes through unchanged.
				if ((strMessage != null) && (strMessage.Length > 255))
				{
					strMessage = strMessage.Substring(0, 255);
				}
				this.Message = strMessage;
				this.ClientAddress = telItem.ClientAddress;
				this.Transport = telItem.Transport;
			}
		}

		protected string Message
		{
			get
			{
				return GetString("message");
			}
			set
			{
				SetString("message", value);
			}
		}

		protected string ClientAddress
		{
			get
			{
				return GetString("client_address");
			}
			set
			{
				SetString("client_address", value);
			}
		}

		protected string Transport
		{
			get
			{
				return GetString("transport");
			}
			set
			{
				SetString("transport", value);
			}
		}

		/// <summary>
		/// Each query calls this twice, once after SELECT with true and once at the end with false.
		/// On MSSQL (matched case-insensitively) that gives "TOP 1" and "". On any other type it
		/// gives "" and "LIMIT 0,1", so the limit lands in exactly one place.
		/// </summary>
		protected virtual string TopLimit(int iCount, bool bMSSQLstyle)
		{
			if (String.Compare(DAOFactory.DatabaseType, "MSSQL", true) == 0)
			{
				return (bMSSQLstyle ? "TOP " + iCount : "");
			}
			else
			{
				return (bMSSQLstyle ? "" : "LIMIT 0," + iCount);
			}
		}

		/// <summary>
		/// Kronologisk ordning, enstaka first fail (om max_retry = 1)
		/// </summary>
		protected override void LoadNext(int iQueueID, TimeSpan tsFirstRetry, TimeSpan tsRetry, bool bOutgoing, int iDeviceID)
		{
			// There are two cutoffs. With tsRetry of 10 minutes and tsFirstRetry of 1 minute, a
			// message tried once 2 minutes ago is due, but one tried three times 2 minutes ago
			// waits until 10 minutes have passed. A null last try is always due.
			DateTime dtLastFailed = (DateTime.UtcNow.Subtract(tsRetry));
			DateTime dtFirstFailed = (DateTime.UtcNow.Subtract(tsFirstRetry));

			// The subquery drops every message of a device that already has a Pending message in
			// the same queue and direction. A device ID of -1 means any device, and the id in
			// ORDER BY breaks ties between equal queue times.
			string strSQL = "SELECT " + TopLimit(1, true) + " pm.* " +
				"FROM provider_message pm " +
				"WHERE delivery_status IN (1, 6) " +
				"AND queue_id = " + iQueueID + " " +
				"AND (timestamp_last_try IS NULL OR timestamp_last_try <= " + BuildDateTimeString(dtLastFailed) + " OR (retry_count <= 1 AND timestamp_last_try <= " + BuildDateTimeString(dtFirstFailed) + ")) " +
				(iDeviceID != -1 ? " AND client_device_id = " + iDeviceID + " " : " ") +
				"AND outgoing = " + (bOutgoing ? "1 " : "0 ") +
				"AND pm.client_device_id NOT IN " +
					"(SELECT pm2.client_device_id FROM provider_message pm2 " +
						"WHERE pm2.delivery_status = " + (int)DeliveryStatus.Pending + " " +
						"AND pm2.client_device_id = pm.client_device_id " +
						"AND pm2.queue_id = " + iQueueID + " " +
						"AND pm2.outgoing = " + (bOutgoing ? "1 " : "0 ") +
					") " +
				"ORDER BY timestamp_queued, pm.provider_message_id " + TopLimit(1, false);

			// When no row matches, the base stays empty and GetNextItem returns null.
			Fill(strSQL);
		}

		protected override void LoadPending(int iQueueID, bool bOutgoing, int iDeviceID)
		{
			string strSQL = "SELECT * " +
				"FROM provider_message " +
				"WHERE delivery_status = " + (int)DeliveryStatus.Pending + " " +
				"AND queue_id = " + iQueueID + " " +
				(iDeviceID != -1 ? " AND client_device_id = " + iDeviceID + " " : " ") +
				"AND outgoing = " + (bOutgoing ? "1 " : "0 ");

			// This query has no row limit or ordering, unlike LoadNext.
			Fill(strSQL);
		}

		protected override void LoadLast(int iQueueID, bool bOutgoing, int iDeviceID)
		{
			throw new NotImplementedException("ProviderMessageDAOSQL.LoadLast() not implemented.");
		}

		/// <summary>
		/// This reads the columns of the last Fill, and the base class then calls Init for the
		/// common queue fields.
		/// </summary>
		protected override QueueItem CreateItem()
		{
			return new ProviderMessage(this.ClientAddress, this.Message, this.TimestampClient, this.Transport);
		}
		#endregion // Overrides

	}
}
