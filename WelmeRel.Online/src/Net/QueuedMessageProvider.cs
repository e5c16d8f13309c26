using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using System.Threading;

using NLog;

using Privitix;
using Privitix.DAO;
using Privitix.Dispatcher;
using Privitix.Message;
using Privitix.Message.Sms;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Configuration;
using Privitix.Nmea;
using Privitix.Nmea.Command;

using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net.Providers;
using WelmeRel.Online.Directory.Sms;
using WelmeRel.Online.MessageLimitations;

namespace WelmeRel.Online.Net
{
	/// <summary>
	/// Message provider that sends and receives messages through message queues.
	/// </summary>
	public abstract class QueuedMessageProvider : MessageProvider, IQueueSender
	{
		private static Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		
		private Logger m_nlogSmsQueueOut = LogManager.GetLogger("SmsQueueOut");

		private const int DEFAULT_FIRST_RETRY_INTERVAL = 120;
		private const int DEFAULT_RETRY_INTERVAL = 900;
		/// <summary>
		/// The defaults are in seconds: 2 minutes, 15 minutes and 8 hours.
		/// </summary>
		private const int DEFAULT_KILL_INTERVAL = 28800;

		private MessageQueue m_queueIn = null;
		private MessageQueue m_queueOut = null;
		private MessageQueueManager m_managerOut = null;
		private List<int> m_listThreadIncoming = new List<int>();


		#region IQueueSender implementation

		/// <summary>
		/// Users can have pending messages in the message queue even when logged off.
		/// It's important that this class is supplied with enough
		/// authorization to send messages to any user it's given without
		/// the possibility of being restricted by session rights. If any
		/// messages end up in the paused state, restart the queue which
		/// will retry to send these messages.
		/// </summary>
		/// <param name="queue"></param>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool ProcessPending(Queue queue, QueueItem item, object oArgument)
		{
			/* throw exception so that pending messages will not be paused and never sent again. */
			throw new NotImplementedException("QueuedMessageProvider.ProcessPending() The method or operation is not implemented.");
		}

		public virtual bool Send(Queue queue, QueueItem item)
		{
			ProviderMessage provMsg = item as ProviderMessage;
			bool bSuccess = false;

			// An incoming item is delivered to listeners, and any failure becomes a
			// QueueFatalError so it is not retried.
			if ((queue != null) && (queue.Outgoing==false) && (provMsg != null))
			{
				try
				{
					base.OnMessageReceived(provMsg);
				}
				catch (Exception e)
				{
					throw new QueueFatalError(e.Message, e);
				}

				bSuccess = true;
			}
			else if (queue.Outgoing)
			{
				// An empty message is fatal, because retrying would never succeed.
				if((provMsg != null) && (String.IsNullOrEmpty(provMsg.Message))) throw new QueueFatalError("Message is empty");
				bSuccess = this.SendOutgoing(provMsg);
			}

			return bSuccess;
		}


		public virtual bool IsOnline(Queue queue)
		{
			return true;
		}

		#endregion


		protected override void DoStart()
		{
		}

		protected override void DoStop()
		{
			if (m_managerOut != null)
			{
				m_managerOut.Stop();
				m_managerOut = null;
			}
		}


		protected virtual void SetIncomingQueue(MessageQueue queue)
		{
			m_queueIn = queue;
		}

		protected override void OnMessageReceived(ProviderMessage msgIncomming)
		{
			if (m_queueIn != null)
			{
				// A round trip is started and ended only if none is active yet, so an outer round
				// trip stays open for its owner.
				bool firstRounTrip = DAOFactory.HasRoundTrip;
				try
				{
					if (!firstRounTrip)
						DAOFactory.StartRoundTrip();
					// The thread is marked as incoming, so replies queued on it can run
					// asynchronously in AsyncOnReply mode. The list is shared by all threads, so it is locked.
					lock (m_listThreadIncoming) m_listThreadIncoming.Add(Thread.CurrentThread.ManagedThreadId);
					// Runs synchronously, so the delivery status can be checked as soon as this
					// returns.
					m_queueIn.QueueItem(this, msgIncomming, QueueExecuteMode.ForceSync, false, 0, 0, 0);
					// Check for messages that weren't processed and report as error
					if (msgIncomming.DeliveryStatus == DeliveryStatus.PermanentFailure)
					{
						if (msgIncomming.Error != null)
						{
							if (msgIncomming.Error.InnerException != null)
							{
								// The inner exception is rethrown when present, so the caller sees
								// the original cause and not the queue's wrapper.
								throw msgIncomming.Error.InnerException;
							}
							else throw msgIncomming.Error;
						}
					}
				}
				finally
				{
					lock (m_listThreadIncoming) m_listThreadIncoming.Remove(Thread.CurrentThread.ManagedThreadId);
					if (!firstRounTrip)
						DAOFactory.EndRoundTrip(null);
				}
			}
			else
			{
				m_nlog.Error("Incoming queue not registered. Incoming messages discarded!");
			}
		}


		/// <summary>
		/// Reset the outgoing message queue for a certain device, so that
		/// its message delivery time doesn't increase indefenitely while
		/// a device is offline.
		/// </summary>
		/// <param name="iDeviceID"></param>
		public void ResetOutgoingQueue(int iDeviceID)
		{
			if (m_queueOut != null)
			{
				m_queueOut.ResetQueue(iDeviceID);
			}
		}


		/// <summary>
		/// Queue outgoing message, so the message will be sent as soon as possible.
		/// Note! Method is named QueueMessageForSending() to not clash with an existing API, QueueSms().
		/// </summary>
		/// <param name="provMsg">The ProviderMessage to send. Must be an instance of a ProviderMessage</param>
		/// <param name="devTarget">The recipient</param>
		/// <param name="userSender">Opionally, if this message was triggered by a user, otherwise null</param>
		/// <returns>true if successfully queued, false if message queued to be sent later.</returns>
		/// <exception cref="ProviderNotFoundException">If no message queue is set up.</exception>
		public virtual bool QueueMessageForSending(ProviderMessage provMsg, Device devTarget, User userSender)
		{
			if (provMsg == null) throw new ArgumentNullException("provMsg", "provMsg is null.");
			if (devTarget == null) throw new ArgumentNullException("devTarget", "devTarget is null.");
			
			// A false result means the item was only stored for later. The manager is then told to
			// pick up new items.
			bool bSent = true;

			if (m_queueOut != null)
			{
				/* Fire & Forget or Fire & Wait message semantics */
				QueueExecuteMode executeMode = QueueExecuteMode.DoNotCare;
				switch (QueueSendMode)
				{
					case QueueSendMode.AsyncOnReply:
						// the provider decides which run mode is used, not the session; async is only used when already on an incoming thread
						lock (m_listThreadIncoming) executeMode = m_listThreadIncoming.IndexOf(Thread.CurrentThread.ManagedThreadId) != -1 ? QueueExecuteMode.ForceAsync : QueueExecuteMode.DoNotCare;
						break;
					case QueueSendMode.ForceAsync:
						executeMode = QueueExecuteMode.ForceAsync;
						break;
					case QueueSendMode.ForceSync:
						executeMode = QueueExecuteMode.ForceSync;
						break;
				}

				bSent = m_queueOut.QueueItem(this, provMsg, executeMode, 
					false, devTarget.ID, devTarget.DeviceOwnerID, (userSender!=null) ? userSender.ID : 0);
		
				if (bSent == false)
				{
					// m_managerOut is only assigned by RegisterOutgoingQueue. A queue set without
					// it would fail here.
					m_managerOut.ExecuteNewItems();
				}
			}
			else
			{
				throw new ProviderNotFoundException("No Message Queue (e.g. SMS Proxy) setup.");
			}

			return bSent;
		}


		/// <summary>
		/// ONLY USED FOR OUTGOING! NOT INCOMING!
		/// </summary>
		protected virtual QueueSendMode QueueSendMode
		{
			get
			{
				return QueueSendMode.ForceAsync;
			}
		}


		#region MessageFromProvider/ToProvider

		protected virtual bool SendOutgoing(ProviderMessage provMsg)
		{
			throw new NotImplementedException("QueuedMessageProvider.SendOutgoing(). You must override the " +
				"Send method for outgoing messages!");
		}

		protected void RegisterOutgoingQueue(MessageQueue msgQueue)
		{
			this.m_queueOut = msgQueue;
			// The quota checks are hooked in before the manager is started, so every queued item
			// gets checked.
			m_queueOut.ItemQueuing += new Queue.ItemQueuingHandler(QueueOut_ItemQueuing);

			SiteSettings siteSettings = new SiteSettings();
			siteSettings.LoadByNamespace(Settings.WelmeRelServerNamespace);
			// These settings are in seconds and are read once, when the queue is registered. A
			// later change needs the queue to be registered again.
			int iFirstRetryInterval = (int) siteSettings.GetValue("SMS_FIRST_RETRY_INTERVAL", null, typeof(int), DEFAULT_FIRST_RETRY_INTERVAL);
			int iRetryInterval = (int) siteSettings.GetValue("SMS_RETRY_INTERVAL", null, typeof(int), DEFAULT_RETRY_INTERVAL);
			int iKillInterval = (int) siteSettings.GetValue("SMS_KILL_INTERVAL", null, typeof(int), DEFAULT_KILL_INTERVAL);

			m_managerOut = new MessageQueueManager(
				new TimeSpan(0, 0, iFirstRetryInterval), new TimeSpan(0, 0, iRetryInterval), 
				new TimeSpan(0, 0, iKillInterval), m_queueOut.Sender, msgQueue);
			m_managerOut.Start();
		}

		protected void QueueOut_ItemQueuing(Queue queue, QueueItem item, int iClientDeviceID, int iClientUserID, int iSenderUserID )
		{
			ProviderMessage sms = item as ProviderMessage;
			if(sms != null && queue != null && queue.Outgoing)
			{
				int iAppID = Session.CurrentSession.ApplicationID;
				ApplicationQuotaManager manager = new ApplicationQuotaManager(SpamBlockMessageType.Sms, iAppID);
				manager.GetSettings();

				/* Check recipient quota (e.g. SMS limit for each user )*/
				if (manager.MessageLimit != 0)
				{
					DateTime timeFrom = DateTime.UtcNow.AddHours(-1);
					int iQuota = queue.CountQueuedOutgoingItemsSince(sms.ClientAddress, timeFrom);
					m_nlogSmsQueueOut.Info(string.Format("[Checking SMS limit] Message Limit: {0}, Delivered: {1} to: {2} since {3}", manager.MessageLimit, iQuota, sms.ClientAddress, timeFrom));

					if (manager.MessageLimit <= iQuota)
					{
						// Aborting here is expected to stop the item from being queued.
						manager.AbortSpamMessageExecution(SpamBlockMessageType.Sms, new SpamBlockTarget(iClientUserID, sms.ClientAddress), iQuota, timeFrom);
					}
				}
				else
				{
					m_nlogSmsQueueOut.Info("[Checking SMS limit] No Limit");
				}

				/* Check application quota (e.g. total SMS limit for application) */
				if (item is SmsMessage)
				{
					// Day and month starts use the server's local calendar, converted to UTC. The
					// monthly start is the first day of the local month.
					DateTime dtToday = DateTime.Today.ToUniversalTime();
					if (manager.ApplicationMessageLimit != 0)
					{
						DateTime dtFrom;
						
						if (manager.ApplicationQuotaReset == QuotaLimitPeriod.Daily)
						{
							dtFrom = dtToday;
						}
						else
						{
							/* if monthly, calculate what first day of month is */
							dtFrom = DateTime.Today.AddDays(1 - DateTime.Today.Day).ToUniversalTime();
						}
						
						QuotaHistoryReader reader = new QuotaHistoryReader();
						int iQuota = reader.GetSentCount(iAppID, SpamBlockMessageType.Sms, dtFrom);

						if (iQuota >= manager.ApplicationMessageLimit)
						{
							manager.AbortApplicationMessageExecution(iQuota, dtFrom);
						}
					}

					/* Check owning application for the sender, if there is a owning application and
					 * how many SMS messages it has been sending. Log each message. */
					if (iAppID > 0)
					{
						try
						{
							RegisterMessageForQuota(iAppID, dtToday);
						}
						catch (UpdateDBException ex)
						{
							if (IsDuplicatePrimaryKey(ex))
								RegisterMessageForQuota(iAppID, dtToday);
							else
								throw;
						}
					}
					else
					{
						m_nlog.Info("SMS message is not logged; The session has no application.");
					}
				}
			}
		}

		private static void RegisterMessageForQuota(int iAppID, DateTime dtToday)
		{
			QuotaHistoryWriter writer = new QuotaHistoryWriter();
			writer.LoadByAppTypeTimestamp(iAppID, SpamBlockMessageType.Sms, dtToday);

			if (writer.IsNew)
			{
				writer.ApplicationID = iAppID;
				writer.Timestamp = dtToday;
				writer.Count = 1;
				writer.MessageType = SpamBlockMessageType.Sms;
				writer.NotificationSent = false;
			}
			else
			{
				writer.Count++;
				writer.NotificationSent = false;
			}

			writer.Update();
		}

		private static bool IsDuplicatePrimaryKey(UpdateDBException ex)
		{
			if (ex.InnerException != null)
			{
				int code = DAOFactory.GetErrorCode(ex.InnerException);
				// 1062 is MySQL's duplicate-entry code. Every other database type is checked
				// against 2627.
				if (String.Compare(DAOFactory.DatabaseType, "MySQL", true) == 0)
					return code == 1062;
				else
					return code == 2627;
			}
			return false;
		}

		#endregion

	}

}
