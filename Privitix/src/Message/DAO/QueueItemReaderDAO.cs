namespace Privitix.Message.DAO
{
	using System;
	using System.Collections.Generic;

	using Privitix.DAO;

	/// <summary>
	/// summary for QueueItemReaderDAO.
	/// </summary>
	public abstract class QueueItemReaderDAO : DAOReaderBase
	{
		/// <summary>
		/// Holds the statement for the next Execute. GetNextRun overwrites it, so it must not be
		/// relied on to survive a call to GetNextRun.
		/// </summary>
		private string m_strSQL;

		/// <summary>
		/// Name of the queue table to read from.
		/// </summary>
		protected abstract string TableName
		{
			get;
		}

		/// <summary>
		/// Get the next run.
		/// </summary>
		/// <param name="iQueueID">Queue ID.</param>
		/// <param name="tsFirstRetry">Duration for first retry, eg, QueueConfig.FirstRetry.</param>
		/// <param name="tsRetry">Duration between retries, eg, QueueConfig.Retry.</param>
		/// <param name="bOutgoing">Check for incomingMessageQueues (false) or outgoingMessageQueues (true).</param>
		/// <param name="iDeviceID">Device ID. Specifing a deviceId skips queue_id.</param>
		/// <returns>The earliest scheduled retry for the queue, DateTime.MaxValue if none.</returns>
		public DateTime GetNextRun(int iQueueID, TimeSpan tsFirstRetry, TimeSpan tsRetry, bool bOutgoing, int iDeviceID)
		{
			// Get first and normal retry
			DateTime dtNextRun = DateTime.MaxValue;
			// Two passes, each taking the oldest last-try timestamp. Pass 0 covers rows with
			// retry_count 0 or 1 and adds the first-retry delay. Pass 1 covers every pending row
			// and adds the normal delay. The result is the earlier of the two.
			for (int i = 0; i < 2; i++)
			{
				// Pass 1 has no retry_count condition, so rows with retry_count 0 or 1 also appear
				// there with the normal delay added. Pass 0 only wins when tsFirstRetry gives an
				// earlier time.
				if (i == 0)
				{
					// First retry is FirstRetry from TimestampLastTry
					m_strSQL = "SELECT MIN(timestamp_last_try) AS next_run "
						+ "FROM " + TableName + " "
						+ "WHERE delivery_status IN (1, 6) " // QUEUED or OFFLINE
						+ " AND outgoing = " + ((bOutgoing == true) ? "1 " : "0 ")
						+ ((iQueueID != -1) ? " AND queue_id = " + iQueueID : "")
						+ ((iDeviceID != -1) ? " AND client_device_id = " + iDeviceID : "")
						+ " AND retry_count IN (0, 1)"; // 0 ndx; 1 retry count
				}
				else
				{
					// Normal retry is Retry from TimestampLastTry.
					m_strSQL = "SELECT MIN(timestamp_last_try) AS next_run "
						+ "FROM " + TableName + " "
						+ "WHERE delivery_status IN (1, 6) " // QUEUED or OFFLINE
						+ " AND outgoing = " + ((bOutgoing == true) ? "1 " : "0 ")
						+ ((iQueueID != -1) ? " AND queue_id = " + iQueueID : "")
						+ ((iDeviceID != -1) ? " AND client_device_id = " + iDeviceID : "");
				}

				// Each pass reuses m_strSQL through GetSqlCommand, so the statement must be
				// assigned before Execute is called.
				foreach (System.Data.IDataReader reader in Execute())
				{
					// MySQL does not support "Min(Timestamp)" queries, so read value and calculate min in the C# code.
					// If no end date, set next run as Now, to run immediately.
					DateTime dtTimeStampEnd = GetUTCDateTime(reader, "next_run");
                    // A missing value reads as DateTime.MinValue and is skipped, so a queue with
                    // nothing pending returns DateTime.MaxValue. Example: a last try at 10:00 with
                    // a 5 minute first retry gives 10:05.
                    if (dtTimeStampEnd != DateTime.MinValue)
					{
						if (i == 0)
						{
							// First retry
							dtTimeStampEnd += tsFirstRetry;
						}
						else
						{
							// Normal retry
							dtTimeStampEnd += tsRetry;
						}

						// Store in min variable
						if (dtTimeStampEnd < dtNextRun)
							dtNextRun = dtTimeStampEnd;
					}
				}
			}

			// DateTime.MaxValue means no pending row in either pass.
			return dtNextRun;
		}

		/// <summary>
		/// Set the SQL string to call in the GetSqlCommand call.
		/// </summary>
		/// <param name="strSQL">A SQL string.</param>
		protected void SetSqlCommand(string strSQL)
		{
			m_strSQL = strSQL;
		}

		/// <summary>
		/// Get the full query string.
		/// </summary>
		/// <returns>A string.</returns>
		protected sealed override string GetSqlCommand()
		{
			return m_strSQL;
		}

		/// <summary>
		/// Build filter SQL for queue history, for sms and payment.
		/// </summary>
		/// <param name="dtStartTime">Optional start time. Use DateTime.MinValue if not used.</param>
		/// <param name="dtEndTime">Optional end time. Use DateTime.MinValue if not used.</param>
		/// <param name="statusList">Optional list of requested statuses.</param>
		/// <param name="strFullText">Optional full text, query for deviceAddress, imei and user username, name, email.</param>
		/// <param name="strCommand">Optional command filter.</param>
		/// <returns>A string with SQL filter.</returns>
		protected string BuildFilter(DateTime dtStartTime, DateTime dtEndTime, List<DeliveryStatus> statusList, string strFullText, string strCommand)
		{
			#region BUILD QUERY

			// Setup query
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Each clause begins with a space and joins through m_BuildAnd, so any subset of
			// filters gives valid SQL. Start and end are both inclusive.
			if (dtStartTime != DateTime.MinValue)
			{
				// Start time (NOTE, BETWEEN is inclusive)
				sb.Append(" q.timestamp_queued >= " + DAOBase.BuildDateTimeString(dtStartTime));
			}
			// DateTime.MaxValue is also treated as "no end".
			if (dtEndTime != DateTime.MinValue && dtEndTime != DateTime.MaxValue)
			{
				// End time (NOTE, BETWEEN is inclusive)
				sb.Append(m_BuildAnd(sb) + " q.timestamp_queued <= " + DAOBase.BuildDateTimeString(dtEndTime));
			}
			if (statusList != null && statusList.Count > 0)
			{
				sb.Append(m_BuildAnd(sb) + " q.delivery_status IN (" + GetStatusFilter(statusList) + ")");
			}
			// The text is escaped for LIKE before use, so % and _ typed by the user match
			// literally.
			if (!string.IsNullOrEmpty(strFullText))
			{
				// Escape query for LIKE match. % and _ characters only. Strings are complete escaped before.
				strFullText = DAOBase.EscapeLike(strFullText);

				// Query for full string on all fields.
				sb.Append(m_BuildAnd(sb) + " (");

				// Only provider message readers search client_address. Other readers search device
				// and user fields only.
				if (this is ProviderMessageReaderDAO)
				{
					// NOTE:
					// For sms and payment: q.client_address is for sms MSISDN and payment credit card numbers - very sensetive to do a full text search on the credit card number here.
					// For payment, this column never changes for first created row (currently - this may change, a payment transaction may have multiple paymaent rows - if so, search the reverse from client_address and backwards)
					sb.Append("q.client_address LIKE '%" + strFullText + "%' OR ");
				}

				sb.Append("d.imei LIKE '%" + strFullText + "%' OR ");
				// device_name is matched by prefix only. The other fields match anywhere in the
				// value.
				sb.Append("d.device_name LIKE '" + strFullText + "%' OR ");
				sb.Append("d.phone_number LIKE '%" + strFullText + "%' OR ");

				sb.Append("u.username LIKE '%" + strFullText + "%' OR ");
				sb.Append("u.name LIKE '%" + strFullText + "%' OR ");
				sb.Append("u.email LIKE '%" + strFullText + "%'");
				sb.Append(")");
			}
			if (!string.IsNullOrEmpty(strCommand))
			{
			    // The command name is quoted and escaped as a whole string, and compared for exact
			    // equality.
			    sb.Append(m_BuildAnd(sb) + " q.gate_command_name = '" + EscapeString(strCommand) + "'");
			}

			// With no filters set this returns an empty string rather than a bare "WHERE".
			if (string.IsNullOrEmpty(sb.ToString()))
			    return string.Empty;
			
            // The result starts with "WHERE" and ends with a space, so callers append it directly
            // after the FROM/JOIN part.
            return "WHERE" + sb.ToString() + " ";

			#endregion
		}

		/// <summary>
		/// Build an " AND " string.
		/// </summary>
		/// <param name="sb">StringBuilder to check for length.</param>
		/// <returns>A string.</returns>
		private string m_BuildAnd(System.Text.StringBuilder sb)
		{
			// Returns nothing for the first clause, so the result never starts with a dangling
			// AND.
			if (string.IsNullOrEmpty(sb.ToString()))
				return string.Empty;

			return " AND";
		}

		/// <summary>
		/// Get a SQL filter built from a list of statuses.
		/// </summary>
		/// <param name="statusList">List of desired data holding delivery statuses.</param>
		/// <returns>A string.</returns>
		protected string GetStatusFilter(List<DeliveryStatus> statusList)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			int ndx = 0;
			foreach (DeliveryStatus status in statusList)
			{
				// A comma goes before every entry after the first. For example, [Queued, 3] gives
				// "1,6,3" if Queued is 1.
				if (++ndx > 1)
				{
					sb.Append(",");
				}
				sb.Append((int)status);

				// Offline rows are shown as queued, so asking for Queued also matches status 6.
				// This mirrors the "IN (1, 6)" used in GetNextRun.
				if (status == DeliveryStatus.Queued)
				{
					// Add OFFLINE status as QUEUED
					sb.Append(",");
					sb.Append(6);
				}
			}

			return sb.ToString();
		}
	}
}
