/*
 * Runs read-only reporting queries over provider_message. GetUsage counts messages per delivery
 * status, direction and transport within a time window. GetQueueList and GetQueueListByDevice list
 * messages joined with device name, username and provider name, highest message id first. Each
 * method sets its SQL with SetSqlCommand, iterates Execute() and maps every IDataReader row to a
 * bag. Because they are iterator methods, no query runs until the caller starts enumerating the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using NLog;

using Privitix.Configuration;
using Privitix.DAO;

namespace Privitix.Message.DAO
{
	public class ProviderMessageReaderDAO : QueueItemReaderDAO
	{
		/// <summary>
		/// Provides an IEnumerable which will be used to get IDataReader and transform
		/// them into ProviderMessageUsagebag
		/// </summary>
		public IEnumerable<ProviderMessageUsageBag> GetUsage(DateTime dtStart, DateTime dtEnd)
		{
			// The window is half-open, so a message queued exactly at dtEnd falls into the next
			// window and is not counted twice.
			string strSQL = string.Format(
				@"SELECT delivery_status, outgoing, transport, count(*) as message_count FROM provider_message " +
				@" WHERE timestamp_queued >= {0} AND timestamp_queued < {1} " +
				@" GROUP BY delivery_status,outgoing,transport;",
				DAOBase.BuildDateTimeString(dtStart),
				DAOBase.BuildDateTimeString(dtEnd)
			);

			// Setting the command and running it happen on the first MoveNext, not when GetUsage
			// is called.
			this.SetSqlCommand(strSQL);
			foreach (IDataReader reader in this.Execute())
			{
				yield return m_ReaderToUsageBag(reader);
			}	
		}
		/// <summary>
		/// These column names must match the aliases in GetUsage's SELECT, where message_count is
		/// the count(*) alias.
		/// </summary>
		private ProviderMessageUsageBag m_ReaderToUsageBag(IDataReader reader)
		{		
			return new ProviderMessageUsageBag(
				(DeliveryStatus)DAOReaderBase.GetInteger(reader, "delivery_status"),
				DAOReaderBase.GetBool(reader, "outgoing"),
				DAOReaderBase.GetString(reader, "transport"),
				DAOReaderBase.GetInteger(reader, "message_count")
			);
		}

		/// <summary>
		/// Provides an IEnumerable which will be used to get IDataReader and transform
		/// them into ProviderMessageBag
		/// </summary>
		public IEnumerable<ProviderMessageBag> GetQueueList(DateTime dtStartTime,
			DateTime dtEndTime,
			List<DeliveryStatus> statusList,
			string strFullText,
			string strCommand
		)
		{
			// The filter text is inserted between the last join and ORDER BY.
			string strFilter = this.BuildFilter(dtStartTime, dtEndTime, statusList, strFullText, strCommand);

			// The inner joins to the queue and provider tables drop any message whose queue or
			// provider row is missing. The left joins to device and users can leave device_name
			// and username null.
			string strSQL = @"SELECT q.*, 
						 d.device_name, 
						 u.username,
						 mp.msg_prov_name
					FROM provider_message q
						 INNER JOIN provider_message_queue pmq
						   ON pmq.provider_message_queue_id = q.queue_id
						 INNER JOIN message_provider mp
						   ON mp.msg_prov_id = pmq.msg_prov_id
						 LEFT JOIN device d 
						   ON d.device_id = q.client_device_id
						 LEFT JOIN users u 
						   ON u.user_id = q.client_user_id " + strFilter + @"
				   ORDER BY q.provider_message_id DESC";

			this.SetSqlCommand(strSQL);
			foreach(IDataReader reader in this.Execute())
			{
				yield return m_ReaderToBag(reader);
			}			
		}

		/// <summary>
		/// Provides an IEnumerable which will be used to get IDataReader and transform
		/// them into ProviderMessageBag
		/// </summary>
		public IEnumerable<ProviderMessageBag> GetQueueListByDevice(int iDeviceID)
		{
			// Unlike GetQueueList, device is inner-joined, while user is left-joined so a message
			// without a user still appears.
			string strSQL = @"SELECT q.*, 
						 d.device_name, 
						 u.username,
						 mp.msg_prov_name
					FROM provider_message q
						 INNER JOIN provider_message_queue pmq
						   ON pmq.provider_message_queue_id = q.queue_id
						 INNER JOIN message_provider mp
						   ON mp.msg_prov_id = pmq.msg_prov_id
						 INNER JOIN device d 
						   ON d.device_id = q.client_device_id
						 LEFT JOIN users u 
						   ON u.user_id = q.client_user_id
				   WHERE q.client_device_id = " + iDeviceID + @"
				   ORDER BY q.provider_message_id DESC";

			this.SetSqlCommand(strSQL);
			foreach (IDataReader reader in this.Execute())
			{
				yield return m_ReaderToBag(reader);
			}						
		}

		/// <summary>
		/// The status integer goes through Enum.Parse as a string, so a number with no matching
		/// DeliveryStatus name still yields that numeric value instead of failing.
		/// </summary>
		private ProviderMessageBag m_ReaderToBag(IDataReader reader)
		{
			return new ProviderMessageBag(
				DAOReaderBase.GetString(reader, "client_address"),
				DAOReaderBase.GetString(reader, "message"),
				DAOReaderBase.GetInteger(reader, "client_device_id"),
				DAOReaderBase.GetString(reader, "device_name"),
				DAOReaderBase.GetInteger(reader, "client_user_id"),
				DAOReaderBase.GetString(reader, "username"),
				(DeliveryStatus)Enum.Parse(typeof(DeliveryStatus), DAOReaderBase.GetInteger(reader, "delivery_status").ToString()),
				DAOReaderBase.GetBool(reader, "outgoing"),
				DAOReaderBase.GetUTCDateTime(reader, "timestamp_client"),
				DAOReaderBase.GetUTCDateTime(reader, "timestamp_queued"),
				DAOReaderBase.GetUTCDateTime(reader, "timestamp_delivered"),
				DAOReaderBase.GetUTCDateTime(reader, "timestamp_last_try"),
				DAOReaderBase.GetInteger(reader, "retry_count"),
				DAOReaderBase.GetInteger(reader, "queue_id"),
				DAOReaderBase.GetString(reader, "msg_prov_name")
			);
		}

		/// <summary>
		/// This reports the same table name that the queries above hard-code.
		/// </summary>
		protected override string TableName { get { return "provider_message"; } }
	} // end class
} // end namespace
