/*
 * Business-object wrapper over one message_quota row, which stores message types as their enum
 * names. ApplicationQuotaManager loads the row for today and checks IsNew and NotificationSent. On
 * a new row it fills in the key fields, and it then saves the row.
 */
using System;
using Privitix.DAO;
using WelmeRel.Online.MessageLimitations.DAO;

namespace WelmeRel.Online.MessageLimitations
{
	/// <summary>
	/// Message quota history of an application and message type
	/// </summary>
	public class QuotaHistoryWriter : BOItem
	{
		/// <summary>
		/// CTOR
		/// </summary>
		public QuotaHistoryWriter()
		{
			SetDaoObject(new QuotaHistoryWriterDAOSQL());
		}

		public int ApplicationID
		{
			get { return DAO.ApplicationID; }
			set { DAO.ApplicationID = value; }
		}
		public SpamBlockMessageType MessageType
		{
			// Parsing ignores case, so a stored "sms" reads back as Sms. A null or unknown value
			// makes Enum.Parse throw.
			get { return (SpamBlockMessageType)Enum.Parse(typeof(SpamBlockMessageType), DAO.MessageType, true); }
			set { DAO.MessageType = value.ToString(); }
		}
		public int Count
		{
			get { return DAO.Count; }
			set { DAO.Count = value; }
		}
		public DateTime Timestamp
		{
			// The stored time is returned after a ToUniversalTime conversion.
			get { return DAO.Timestamp.ToUniversalTime(); }
			set { DAO.Timestamp = value; }
		}
		public bool NotificationSent
		{
			get { return DAO.NotificationSent; }
			set { DAO.NotificationSent = value; }
		}

		public void LoadByAppTypeTimestamp(int iAppID, SpamBlockMessageType type, System.DateTime dtSince)
		{
			DAO.LoadByAppTypeTimestamp(iAppID, type.ToString(), dtSince);
		}

		/// Data access object
		internal QuotaHistoryWriterDAOSQL DAO
		{
			get { return (QuotaHistoryWriterDAOSQL)DaoBaseObject; }
		}
	}
}
