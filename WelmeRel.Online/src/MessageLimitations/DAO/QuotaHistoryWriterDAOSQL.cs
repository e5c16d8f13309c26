/*
 * Maps one row of the message_quota table: a sent count, a timestamp and a notification flag for
 * one application and message type. The properties read and write columns of the loaded row.
 * LoadByAppTypeTimestamp fills the row from a query, and loading by ID throws
 * NotSupportedException.
 */
using System;
using Privitix.DAO;
using System.Data.Common;

namespace WelmeRel.Online.MessageLimitations.DAO
{
    internal class QuotaHistoryWriterDAOSQL : DAOItem
    {
        const string TABLE_NAME = "message_quota";

        internal QuotaHistoryWriterDAOSQL()
            : base(TABLE_NAME)
        {

        }

		public int ApplicationID
		{
			get { return GetInteger(TABLE_NAME, "application_id"); }
			set { SetInteger(TABLE_NAME, "application_id", value); }
		}
		public string MessageType
		{
			get { return GetString(TABLE_NAME, "message_type"); }
			set { SetString(TABLE_NAME, "message_type", value); }
		}
		public int Count
		{
			get { return GetInteger(TABLE_NAME, "sent_count"); }
			set { SetInteger(TABLE_NAME, "sent_count", value); }
		}
		public DateTime Timestamp
		{
			get { return GetUtcDateTime(TABLE_NAME, "timestamp"); }
			set { SetUtcDateTime(TABLE_NAME, "timestamp", value); }
		}
		public bool NotificationSent
		{
			get { return GetBool(TABLE_NAME, "notification_sent"); }
			set { SetBool(TABLE_NAME, "notification_sent", value); }
		}

		/// <summary>
		/// Loads rows at or after dtSince, which is formatted exactly as passed in.
		/// ApplicationQuotaManager passes today's date converted to UTC, so the query finds any
		/// quota row from today onward.
		/// </summary>
		internal void LoadByAppTypeTimestamp(int iAppID, string strMessageType, System.DateTime dtSince)
		{
			string query = "SELECT * FROM message_quota WHERE application_id = " + iAppID
					+ " AND message_type = '" + DAOBase.EscapeString(strMessageType) + "'"
					+ " AND timestamp >= " + DAOBase.BuildDateTimeString(dtSince);
			Fill(query);
		}

		public override void LoadByID(int iID)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// An insert error reported on the event args is thrown as an exception, so a failed insert
		/// does not pass without notice.
		/// </summary>
		protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
		{
			if (e.Errors != null)
			{
				throw e.Errors;
			}
		}

        /// <summary>
        /// No business-object type name is kept; the getter returns an empty string and the setter
        /// discards its value.
        /// </summary>
        public override string BOType
        {
            get { return string.Empty; }
            set { }
        }
    }
}
