using System;
using Privitix.Directory;
using Privitix.Nmea;
using NLog;
using WelmeRel.Online.MessageLimitations.Command;
using Privitix.Message;

namespace WelmeRel.Online.MessageLimitations
{
	/// <summary>
	/// Manipulates message-related settings
	/// </summary>
	public class SpamBlockManager
	{
		/// <summary>
		/// Site email message quota default
		/// </summary>
		const int DEFAULT_EMAIL_LIMIT = 30;
		/// <summary>
		/// Site sms message quota default
		/// </summary>
		const int DEFAULT_SMS_LIMIT = 10;
		/// <summary>
		/// Site message limit period default in hours
		/// </summary>
		const int DEFAULT_LIMIT_PERIOD = 1;

		protected static Logger m_nlog = LogManager.GetCurrentClassLogger();

		protected static GateUser m_guDefaultSubscriber = null;

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="itemType"></param>
		public SpamBlockManager(SpamBlockMessageType itemType)
		{
			// The item type decides which limit settings GetSettings reads.
			ItemType = itemType;
		}

		public SpamBlockMessageType ItemType
		{
			get;
			set;
		}

		/// <summary>
		/// Message limit
		/// </summary>
		public int MessageLimit
		{
			get;
			set;
		}

		/// <summary>
		/// Site Quota Alert Email
		/// </summary>
		public string SubscriberEmail
		{
			get;
			set;
		}

		/// <summary>
		/// Fetch site settings
		/// </summary>
		public virtual void GetSettings()
		{
			SiteSettings settings = SettingsManager.GetSiteSettings();
			object limit = null;

			switch (ItemType)
			{
				case SpamBlockMessageType.Email:
					limit = settings.GetValue("OUTGOING_EMAIL_LIMIT");
					if (limit == null)
					{
						limit = DEFAULT_EMAIL_LIMIT;
					}
					break;
				case SpamBlockMessageType.Sms:
					limit = settings.GetValue("OUTGOING_SMS_LIMIT");
					if (limit == null)
					{
						limit = DEFAULT_SMS_LIMIT;
					}
					break;
			}
			// Email and Sms fall back to 30 and 10 when unset; any other type leaves limit null
			// and the cap becomes 0.
			MessageLimit = limit == null ? 0 : Convert.ToInt32(limit);
			SubscriberEmail = settings.GetValue("LIMIT_ALERT_SUBSCRIBER_EMAIL") as string;
		}

		/// <summary>
		/// Notify target and registered owner about blocking and abort message execution
		/// </summary>
		/// <param name="messageType">Message type reported in the notification</param>
		/// <param name="blockTarget">Target to block</param>
		/// <param name="iDeliveredMessageCount">Total sent messages since service startup</param>
		/// <param name="dtSince">DateTime of service startup in GMT</param>
		public void AbortSpamMessageExecution(SpamBlockMessageType messageType, SpamBlockTarget blockTarget, int iDeliveredMessageCount, DateTime dtSince)
		{
			try
			{
				// Load the subscriber for site settings
				string strSubscriberEmail = SubscriberEmail;

				// Find out if already sent since dtSince to this user and type
				SpamBlockHistory notification = new SpamBlockHistory();
				// The history is keyed by ItemType, while the notice reports messageType; the two
				// can differ.
				notification.Load(ItemType.ToString(), blockTarget.UserID, dtSince);
				// A notice is sent only when no history row exists since dtSince, giving at most
				// one notice per recipient and type in that window.
				if (notification.ID <= 0)
				{
					// Load the default email target if subscriber email is not set
					GateUser gu = GetDefaultNotificationSubscriber();
					// The administrator is required even when a subscriber e-mail is configured;
					// without one, no notice is sent.
					if (gu == null || gu.ID <= 0)
						throw new Exception("System admin not found");
					if (String.IsNullOrEmpty(strSubscriberEmail))
					{
						strSubscriberEmail = gu.Email;
					}
					if (String.IsNullOrEmpty(strSubscriberEmail))
						throw new Exception("Subscriber email not found");

					SendCommand(new SpamBlockNotificationCmdBuilder(strSubscriberEmail, messageType.ToString(), blockTarget.TargetAddress, MessageLimit, iDeliveredMessageCount, dtSince));

					notification.RecipientUserID = blockTarget.UserID;
					notification.OutgoingItemType = ItemType.ToString();
					notification.NotificationTimestamp = DateTime.UtcNow;
					// The history row is written only after the command was queued, so a send
					// failure leaves no row and the next abort retries.
					notification.Update();
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException("Error sending the Spam Block Notification", ex);
			}
			finally
			{
				string strError = String.Format("Hourly {0} delivery limit exceeded for recipient: '{1}'", ItemType.ToString(), blockTarget.TargetAddress);
				Privitix.Profiling.ProfilerManager.ProfileErrorWithFileLog(strError);
				throw new QueueFatalError(strError);
			}
		}

		/// <summary>
		/// The command is sent as the system user over a direct client connection opened and closed
		/// for each call.
		/// </summary>
		protected virtual void SendCommand(FRCMD cmd)
		{
			Online.Directory.SystemUser systemUser = new Online.Directory.SystemUser();
			using (AuthenticationManager.SwitchUser(systemUser))
			{
				WelmeRel.Online.Net.Direct.WelmeRelClientDirect client = new Online.Net.Direct.WelmeRelClientDirect();
				client.Connect(systemUser);
				client.CmdToServer(cmd);
				client.Disconnect();
			}
		}

		/// <summary>
		/// The administrator is cached in a static field shared by all managers, so it is looked up
		/// at most once per process unless the lookup returns null.
		/// </summary>
		public GateUser GetDefaultNotificationSubscriber()
		{
			// Only fetch it when it is required.
			if (m_guDefaultSubscriber == null)
				m_guDefaultSubscriber = GateUser.GetDefaultSiteAdminAdministrator();
			return m_guDefaultSubscriber;
		}

	} //SpamBlockManager



	/// <summary>
	/// A mutable struct with public fields; UserID keys the notification history and TargetAddress
	/// is reported in the notice.
	/// </summary>
	public struct SpamBlockTarget
	{
		public SpamBlockTarget(int iUserID, string strTargetAddress)
		{
			m_iUserID = iUserID;
			m_strTargetAddress = strTargetAddress;
		}
		public int m_iUserID;
		public string m_strTargetAddress;

		public int UserID
		{
			get { return m_iUserID; }
		}

		public string TargetAddress
		{
			get { return m_strTargetAddress; }
		}
	}

}
