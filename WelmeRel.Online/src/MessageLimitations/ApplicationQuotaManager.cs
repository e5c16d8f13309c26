using System;
using Privitix.Directory;
using Privitix.Nmea;
using WelmeRel.Online.MessageLimitations.Command;
namespace WelmeRel.Online.MessageLimitations
{
	/// <summary>
	/// Message quota manager for ApplicationQuotaService
	/// </summary>
	public class ApplicationQuotaManager : SpamBlockManager
	{
		const int DEFAULT_APPLICATION_EMAIL_LIMIT = 0;
		const int DEFAULT_APPLICATION_SMS_LIMIT = 0;
        const QuotaLimitPeriod DEFAULT_APPLICATION_LIMIT_QUOTA_RESET = QuotaLimitPeriod.Monthly;
		
		private int m_iAppID;
		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="itemType"></param>
		/// <param name="iAppID"></param>
		public ApplicationQuotaManager(SpamBlockMessageType itemType, int iAppID)
			: base(itemType)
		{
			m_iAppID = iAppID;
		}
		/// <summary>
		/// Application message quota
		/// </summary>
		public int ApplicationMessageLimit
		{
			get;
			set;
		}
		/// <summary>
		/// Application Quota Alert Email
		/// </summary>
		public string ApplicationSubscriberEmail
		{
			get;
			set;
		}
        /// <summary>
        /// Application quota reset setting
        /// </summary>
        public QuotaLimitPeriod ApplicationQuotaReset
        {
            get;
            set;
        }

		/// <summary>
		/// Fetch application site settings
		/// </summary>
		public override void GetSettings()
		{
			base.GetSettings();
			ApplicationSettings settings = SettingsManager.GetApplicationSettings(m_iAppID);
			object limit = null;
			object quotaReset = null;
			switch (ItemType)
			{
				case SpamBlockMessageType.Email:
					limit = settings.GetValue("OUTGOING_APPLICATION_EMAIL_LIMIT");
					if (limit == null)
					{
						limit = DEFAULT_APPLICATION_EMAIL_LIMIT;
					}
					quotaReset = settings.GetValue("OUTGOING_APPLICATION_EMAIL_LIMIT_RESET");
					// Only a null or empty setting falls back here; an unrecognised name is caught
					// by the IsDefined check below.
					if (quotaReset == null || quotaReset == String.Empty)
					{
						quotaReset = QuotaLimitPeriod.Monthly;
					}
					break;
				case SpamBlockMessageType.Sms:
					limit = settings.GetValue("OUTGOING_APPLICATION_SMS_LIMIT");
					if (limit == null)
					{
						limit = DEFAULT_APPLICATION_SMS_LIMIT;
					}
					quotaReset = settings.GetValue("OUTGOING_APPLICATION_SMS_LIMIT_RESET");
					if (quotaReset == null || quotaReset == String.Empty)
					{
						quotaReset = QuotaLimitPeriod.Monthly;
					}
					break;
				default:
					throw new NotSupportedException(String.Format("Message type {0} is not supports", ItemType));
			}
			// A missing limit defaults to 0; Convert.ToInt32 throws if the stored value is not
			// numeric.
			ApplicationMessageLimit = limit == null ? 0 : Convert.ToInt32(limit);
			ApplicationSubscriberEmail = settings.GetValue("LIMIT_ALERT_APPLICATION_SUBSCRIBER_EMAIL") as string;
			// IsDefined on the string form also accepts the enum value put in as a default above,
			// since its ToString gives the member name.
			if (quotaReset != null && Enum.IsDefined(typeof(QuotaLimitPeriod), quotaReset.ToString()))
			{
				ApplicationQuotaReset = (QuotaLimitPeriod)Enum.Parse(typeof(QuotaLimitPeriod), quotaReset.ToString());
			}
			else
			{
				ApplicationQuotaReset = QuotaLimitPeriod.Monthly;
			}
		}
		/// <summary>
		/// Abort delivery for application and notify its administrator
		/// </summary>
		/// <param name="iDeliveredMessageCount">Total sent messages since service startup</param>
		/// <param name="dtSince">DateTime of service startup in GMT</param>
		public void AbortApplicationMessageExecution(int iDeliveredMessageCount, DateTime dtSince)
		{
			string strOutAppType = string.Empty;
			try
			{
				//Look up application name
				Application application = new Application();
				application.LoadByID(m_iAppID);
				strOutAppType = application.Name;

				string strSubscriberEmail = this.ApplicationSubscriberEmail;

				// now check if the notification has been sent the same day already...
				QuotaHistoryWriter qhWriter = new QuotaHistoryWriter();
				// The history row is looked up from today's midnight in local time, converted to
				// UTC, so at most one notice goes out per local day.
				qhWriter.LoadByAppTypeTimestamp(m_iAppID, ItemType, System.DateTime.Today.ToUniversalTime());
				// A notice is sent when no quota row exists yet for today, or when the existing
				// row is not yet marked.
				if (qhWriter.IsNew || !qhWriter.NotificationSent)
				{
					// Load the default email target if subscriber email is not set
					if (String.IsNullOrEmpty(strSubscriberEmail))
					{
						GateUser gu = GetDefaultNotificationSubscriber();
						if (gu == null || gu.ID <= 0)
							throw new Exception("System admin not found");
						if (string.IsNullOrEmpty(gu.Email))
							throw new Exception("Subscriber email not found");
						strSubscriberEmail = gu.Email;
					}
					SendCommand(new QuotaExceededNotificationCmdBuilder(strSubscriberEmail, ItemType.ToString(), strOutAppType, m_iAppID, this.ApplicationMessageLimit, iDeliveredMessageCount, dtSince));
					// Marked only after the command was queued, so a failed send leaves the flag
					// clear and a later abort tries again.
					if (qhWriter.IsNew)
					{
						qhWriter.ApplicationID = m_iAppID;
						qhWriter.Timestamp = System.DateTime.Today.ToUniversalTime();
						qhWriter.Count = 0;
						qhWriter.MessageType = ItemType;
					}
					qhWriter.NotificationSent = true;
					qhWriter.Update();
				}
			}
			catch (Exception ex)
			{
				// Failures in lookup or sending are logged and swallowed so the finally block can
				// still raise the abort.
				m_nlog.ErrorException("Error sending the Quota Exceeded Notification", ex);
			}
			finally
			{
				throw new Privitix.Message.QueueFatalError(
					String.Format("Application {0} (ID: {1}) attempted to exceed the message limit. Message Type: {2}, Limit: {3}. Delivered: {4} messages since {5}",
						strOutAppType,
						m_iAppID,
						ItemType.ToString(),
						this.MessageLimit,
						iDeliveredMessageCount,
						dtSince));
			}
		}
	}
}
