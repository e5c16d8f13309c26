/*
 * Holds the delivery state of one item in a message queue: its IDs, direction, status, timestamps,
 * retry count, client and sender IDs and last error. Init loads all of it at once and remembers
 * the calling thread, which AbortItem later aborts and then waits on through QueueManager.WaitOne.
 * Subclasses supply the client timestamp and ToBag, which turns the item into its QueueItemBag
 * form.
 */
using System;
using System.Threading;

namespace Privitix.Message
{
	public abstract class QueueItem
	{
		private long m_longID = 0;
		private int m_iQueueID = 0;
		private DeliveryStatus m_deliverStatus = DeliveryStatus.Unknown;
		private bool m_bOutgoing = false;
		private DateTime m_dtQueued = DateTime.MinValue;
		private DateTime m_dtDelivered = DateTime.MinValue;
		private DateTime m_dtLastTry = DateTime.MinValue;
		private int m_iRetryCount = 0;
		private int m_iClientDeviceID = 0;
		private int m_iClientUserID = 0;
		private int m_iSenderUserID = 0;

		private Exception m_ex = null;
		/// <summary>
		/// Thread that Init ran on; the target of AbortItem.
		/// </summary>
		private Thread m_threadCreatedIn = null;
		private bool m_bAborted = false;

		private string m_strErrorDesc = null;

		private bool m_bItemDirty = false;

		protected QueueItem()
		{
		}

		public abstract DateTime TimestampClient
		{
			get;
		}

		public abstract QueueItemBag ToBag();

		internal void Init(long longID, int iQueueID, DeliveryStatus status, bool bOutgoing, DateTime dtQueued, DateTime dtDelivered, DateTime dtLastTry, 
			int iRetryCount, int iClientDeviceID, int iClientUserID, int iSenderUserID, string strErrorDesc)
		{
			m_longID = longID;
			m_iQueueID = iQueueID;
			m_deliverStatus = status;
			m_bOutgoing = bOutgoing;
			m_dtQueued = dtQueued;
			m_dtDelivered = dtDelivered;
			m_dtLastTry = dtLastTry;
			m_iRetryCount = iRetryCount;
			m_iClientDeviceID = iClientDeviceID;
			m_iClientUserID = iClientUserID;
			m_iSenderUserID = iSenderUserID;
			m_strErrorDesc = strErrorDesc;
			m_threadCreatedIn = Thread.CurrentThread;
			// An item with ID 0 starts dirty; one with a nonzero ID starts clean.
			m_bItemDirty = (m_longID == 0);
		}

		public virtual void AbortItem()
		{
			m_bAborted = true;
			if (m_threadCreatedIn != null)
			{
				// After the abort, waits up to 5000 ms for that thread's QueueManager run to
				// finish its cleanup; WaitOne returns at once if the thread is not in a run and
				// throws InvalidOperationException on timeout.
				m_threadCreatedIn.Abort();
				Privitix.Message.QueueManager.WaitOne(m_threadCreatedIn.ManagedThreadId, 5000);
			}
			// Cleared after the wait, so a later call does not abort the thread again.
			m_threadCreatedIn = null;
		}

		public virtual bool Aborted
		{
			get
			{
				return m_bAborted;
			}
		}

		public virtual void OnPermanentFailure()
		{
		}

		public virtual void OnFailureNotificationRequired()
		{
		}

		/// <summary>
		/// ex must not be null. Messages over 255 characters are cut: a 300-character message keeps
		/// its first 255.
		/// </summary>
		public virtual void SetError(Exception ex)
		{
			m_ex = ex;
			if (ex.Message != null && ex.Message.Length > 255)
				m_strErrorDesc = ex.Message.Substring(0, 255);
			else
				m_strErrorDesc = ex.Message;
		}

		public bool ItemDirty
		{
			get
			{
				return m_bItemDirty;
			}
			set
			{
				m_bItemDirty = value;
			}
		}

		public Exception Error
		{
			get
			{
				return m_ex;
			}
		}

		public string ErrorDesc
		{
			get
			{
				return m_strErrorDesc;
			}
		}

		public long ID
		{
			get
			{
				return m_longID;
			}
		}

		public int QueueID
		{
			get
			{
				return m_iQueueID;
			}
		}

		public DeliveryStatus DeliveryStatus
		{
			get
			{
				return m_deliverStatus;
			}
		}

		public bool Outgoing
		{
			get
			{
				return m_bOutgoing;
			}
		}

		public DateTime TimestampQueued
		{
			get
			{
				return m_dtQueued;
			}
		}

		public DateTime TimestampDelivered
		{
			get
			{
				return m_dtDelivered;
			}
		}

		public DateTime TimestampLastTry
		{
			get
			{
				return m_dtLastTry;
			}
		}

		public int RetryCount
		{
			get
			{
				return m_iRetryCount;
			}
		}

		public int ClientDeviceID
		{
			get
			{
				return m_iClientDeviceID;
			}
			set
			{
				// Write-once while zero: setting 5 and then 7 leaves 5, while setting 0 leaves the
				// value still open to a later set.
				if (m_iClientDeviceID == 0)
					m_iClientDeviceID = value;
			}
		}

		public int ClientUserID
		{
			get
			{
				return m_iClientUserID;
			}
			set
			{
				// Same write-once rule as ClientDeviceID.
				if (m_iClientUserID == 0)
					m_iClientUserID = value;
			}
		}

		public int SenderUserID
		{
			get
			{
				return m_iSenderUserID;
			}
			set
			{
				// Same write-once rule as ClientDeviceID.
				if (m_iSenderUserID == 0)
					m_iSenderUserID = value;
			}
		}

	    /// <summary>
	    /// Returns the current status unless a subclass overrides it to report another one.
	    /// </summary>
	    public virtual DeliveryStatus ChangeStatusForPending
	    {
	        get { return DeliveryStatus; }
	    }
	}
}
