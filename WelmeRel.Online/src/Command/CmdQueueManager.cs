/*
 * Runs the process-wide command queue as a lazily created singleton, configured from site settings
 * and started on first access. The overrides give the base manager its pending items, its next run
 * time, a per-device send loop and a limit of four threads. Sending switches to the command's
 * sender user, sets the session application, commits the outgoing command and records its
 * progress. Failed guaranteed items can be requeued separately, and new items are executed only if
 * at least one requeue succeeded.
 */
using System;
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Configuration;
using Privitix.Directory;
using WelmeRel.Online.DAO;
using Privitix.Threading;
using NLog;

namespace WelmeRel.Online.Command
{
	public class CmdQueueManager : QueueManager
											   , IQueueSender
	{
		private static CmdQueueManager  m_qManager = null;
		private static object           m_oLockManager = new object();
		/// <summary>
		/// The first three are seconds and the startup seed is milliseconds, as the TimeSpan calls
		/// below show; 120, 900 and 28800 seconds are two minutes, fifteen minutes and eight hours.
		/// </summary>
		private static int				DEFAULT_FIRST_RETRY_INTERVAL = 120;
		private static int				DEFAULT_RETRY_INTERVAL = 900;
		private static int				DEFAULT_KILL_INTERVAL = 28800;
		private static int				STARTUP_SLEEP_SEED = 2000;
		
        private Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public static CmdQueueManager Manager
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once an instance exists,
				// and the inner test stops a thread that waited on the lock from building and
				// starting a second manager.
				if (m_qManager == null)
				{
					using (TimedLock oLock = TimedLock.Lock(m_oLockManager))
					{
						if (m_qManager == null)
						{
							SiteSettings oSiteSettings = new SiteSettings();
							oSiteSettings.LoadByNamespace(Settings.WelmeRelServerNamespace);
							
							int iFirstRetryInterval = (int)oSiteSettings.GetValue("COMMAND_FIRST_RETRY_INTERVAL", null, typeof(int), DEFAULT_FIRST_RETRY_INTERVAL);
							int iRetryInterval = (int)oSiteSettings.GetValue("COMMAND_RETRY_INTERVAL", null, typeof(int), DEFAULT_RETRY_INTERVAL);
							int iKillInterval = (int)oSiteSettings.GetValue("COMMAND_KILL_INTERVAL", null, typeof(int), DEFAULT_KILL_INTERVAL);							
							int iStartupSleepSeed = (int)oSiteSettings.GetValue("COMMAND_STARTUP_SLEEP_SEED", null, typeof(int), STARTUP_SLEEP_SEED);

							m_qManager = new CmdQueueManager(new TimeSpan(0, 0, iFirstRetryInterval), new TimeSpan(0, 0, iRetryInterval), new TimeSpan(0, 0, iKillInterval), new TimeSpan(0, 0, 0, 0, iStartupSleepSeed));
							m_qManager.Start();
						}
					}
				}
				return m_qManager;
			}
		}
		
		/// <summary>
		/// Stops and drops the current instance, so the next read of Manager reloads the settings
		/// and builds and starts a new one.
		/// </summary>
		public static void ClearSingleton()
		{
			if (m_qManager != null)
			{
				m_qManager.Stop();
			}
			m_qManager = null;
		}
		
		private CmdQueueManager(TimeSpan tsFirstRetry, TimeSpan tsRetry, TimeSpan tsKill, TimeSpan tsStartupSleepSeed) : base(tsFirstRetry, tsRetry, tsKill, tsStartupSleepSeed)
		{}
		
		protected override void DoStart()
		{
			base.DoStart();
			// Default value 2 minutes
			if (CheckFailedPendingInterval == 0)
			{
				// This runs after base.DoStart, so only a zero left in place by the base start is
				// replaced, with 1000 * 120 = 120000.
				CheckFailedPendingInterval = 1000 * 120;
			}
		}

		protected override IList<QueueItemBag> GetPendingItems()
		{
			CmdQueueItemReader iReader = new CmdQueueItemReader();
			List<DeliveryStatus> statusList = new List<DeliveryStatus>();
			statusList.Add(DeliveryStatus.Pending);

			List<QueueItemBag> queueItemList = new List<QueueItemBag>();
			// The MinValue to MaxValue range with null text and command filters asks for every
			// Pending item at any time; the items are copied into a list to match the base return
			// type.
			foreach (QueueItemBag item in iReader.GetQueueList(DateTime.MinValue, DateTime.MaxValue, statusList, null, null))
			{
				queueItemList.Add(item);
			}
			return queueItemList;
		}
		
		protected override 	DateTime NextRun(TimeSpan tsFirstRetry, TimeSpan tsRetry)
		{
			WelmeRel.Online.Command.DAO.CmdQueueItemReaderDAO cmdQueueItemReaderDAO = GateDAOFactory.GetDAOFactory().GetCmdQueueItemReaderDAO();
			DateTime dtCmdQueueNextRun = cmdQueueItemReaderDAO.GetNextRun(-1, tsFirstRetry, tsRetry, true, -1);
			
			// The computed time is logged before it is returned, so each scheduled run shows up in
			// the log.
			m_nlog.Info("Command NextRun: {0}", dtCmdQueueNextRun);
			
			return dtCmdQueueNextRun;
		}
		
		protected override void SendAllQueues(TimeSpan tsFirstRetry, TimeSpan tsRetry, TimeSpan tsKill)
		{
            if (IsStarted)
            {
				// Queue -1 is used only to ask which device has queued commands next; each
				// device's own queue is then fetched by its ID.
				CmdQueue cmdQueue = CmdQueue.GetQueue(-1);
				
				int iDeviceID = 0;
				int iLockTimeoutCount = 0;
				// Loops until the lookup returns 0, when no device has commands due under the
				// retry intervals.
				while((iDeviceID = cmdQueue.GetNextDeviceWithQueuedCommands(tsFirstRetry, tsRetry)) != 0)
				{
					CmdQueue deviceCmdQueue = CmdQueue.GetQueue(iDeviceID);
                    try
                    {
                        deviceCmdQueue.SendQueue(this, tsFirstRetry, tsRetry, tsKill);
                    }
                    catch(LockTimeoutException)
                    {
                        // Lock timeouts are swallowed and the loop goes on, but the third one in a
                        // single pass is rethrown and ends the pass: two are tolerated, and the
                        // third aborts.
                        if (++iLockTimeoutCount >= 3) throw;
                    }
				}	
            }
            else
                m_nlog.Error("SendingQueue called while QueueMananger was stopped");
		}
		
		public void SendAllFailedGuaranteed()
		{
			if (IsStarted)
			{
				CmdQueueItemReader reader = new CmdQueueItemReader();

				bool bSome = false;
				// The reader's results are collected into a list first, so requeueing does not run
				// while that sequence is still being enumerated.
				List<CmdQueueItemBag> lst = new List<CmdQueueItemBag>(reader.GetFailedGuaranteed());
				foreach (CmdQueueItemBag item in lst)
				{
					try
					{
						CmdQueue cmdQueue = CmdQueue.GetQueue(item.ClientDeviceID);
						cmdQueue.RequeueItem(this, item.ID);
						bSome = true;
					}
					catch(Exception ex)
					{
                        // A failure on one item is logged and skipped, so the remaining items are
                        // still requeued.
                        m_nlog.ErrorException(string.Format("Failed to re-queue {0}", item), ex);
					}
				}
				if (bSome)
					ExecuteNewItems();
			}
		}
		
		#region QueueManager Implementation
		protected override int MaxThreadCount
		{
			get
			{
				return 4;				
			}
		}
		
		protected override Queue GetQueue(int iQueueID, int iDeviceID)
		{
			// The queue ID argument is ignored, and queues are looked up by device ID alone.
			return CmdQueue.GetQueue(iDeviceID);
		}
		#endregion
		
		#region IQueueSender Implementation
		public virtual bool Send(Queue queue, QueueItem item)
		{
			CmdQueueItem qItem = item as CmdQueueItem;
			// This is null when the item is not a CmdQueueItem or its GateCmd is not an
			// OutgoingCmd; both cases fall through to the error log.
			WelmeRel.Online.Command.Outgoing.OutgoingCmd oCmd = qItem != null ? qItem.GateCmd as WelmeRel.Online.Command.Outgoing.OutgoingCmd : null;
			
			if (oCmd != null)
			{
				GateUser gUser = new GateUser();
				gUser.LoadByID(qItem.SenderUserID);
				// The commit and the progress update run as the sender user, with the item's
				// application set on the session; the using block disposes the user switch
				// afterwards.
				using (AuthenticationManager.SwitchUser(gUser))
				{
					// Applications matter!
					Session.CurrentSession.ApplicationID = qItem.ApplicationID;
				
					oCmd.Commit();
					qItem.UpdateProgress(oCmd.StepCurrent, oCmd.StepMax, oCmd.StepDesc, oCmd.CustomState);
				}
			}
			else
			{
				m_nlog.Error("item {0} is unexpectedly not an outgoing command.", item);
			}
			
			// Returns true in every case, including the logged case of an item that is not an
			// outgoing command.
			return true;
		}
		
		public bool ProcessPending(Queue queue, QueueItem item, object oArgument)
		{
			throw new NotImplementedException("CmdQueueManager.ProcessPending() The method or operation is not implemented.");
		}
		
		public bool IsOnline(Queue queue)
		{
			// A queue counts as online exactly while this manager is started.
			return IsStarted;
		}
		#endregion
	}
}
