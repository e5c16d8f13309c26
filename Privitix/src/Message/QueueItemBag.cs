/*
 * Carries a read-only snapshot of a queue item, adding the client device and user names and the
 * client timestamp to the values QueueItem keeps. All values are set once in the constructor and
 * exposed through getters; every property except QueueID carries the Serialize attribute from
 * Privitix.Serialization.
 */
using System;
using Privitix.Serialization;

namespace Privitix.Message
{
	public abstract class QueueItemBag
	{
		protected QueueItemBag(int iClientDeviceID, string strClientDeviceName, int iClientUserID, string strClientUserName,
			DeliveryStatus deliveryStatus, bool bOutgoing, DateTime dtClient, DateTime dtQueued, DateTime dtDelivered, 
			DateTime dtLastTry, int iRetryCount, int iQueueID)
		{
			m_iClientDeviceID = iClientDeviceID;
			m_strClientDeviceName = strClientDeviceName;
			m_iClientUserID = iClientUserID;
			m_strClientUserName = strClientUserName;
			m_deliveryStatus = deliveryStatus;
			m_bOutgoing = bOutgoing;
			m_dtClient = dtClient;
			m_dtQueued = dtQueued;
			m_dtDelivered = dtDelivered;
			m_dtLastTry = dtLastTry;
			m_iRetryCount = iRetryCount;
			m_iQueueID = iQueueID;
		}

		/// <summary>
		/// Field initializers run before the constructor body even though they appear after it, so
		/// the constructor's values are the ones kept.
		/// </summary>
		private int m_iClientDeviceID = 0;
		private string m_strClientDeviceName = null;
		private int m_iClientUserID = 0;
		private string m_strClientUserName = null;
		private DeliveryStatus m_deliveryStatus = DeliveryStatus.Unknown;
		private bool m_bOutgoing = false;
		private DateTime m_dtClient = DateTime.MinValue;
		private DateTime m_dtQueued = DateTime.MinValue;
		private DateTime m_dtDelivered = DateTime.MinValue;
		private DateTime m_dtLastTry = DateTime.MinValue;
		private int m_iRetryCount = 0;
		private int m_iQueueID = 0;

		[Serialize()]
		public int ClientDeviceID
		{
			get
			{
				return m_iClientDeviceID;
			}
		}

		[Serialize()]
        public string ClientDeviceName
		{
			get
			{
				return m_strClientDeviceName;
			}
		}

		[Serialize()]
		public int ClientUserID
		{
			get
			{
				return m_iClientUserID;
			}
		}

		[Serialize()]
        public string ClientUserName
		{
			get
			{
				return m_strClientUserName;
			}
		}

		[Serialize()]
		public DeliveryStatus DeliveryStatus
		{
			get
			{
				return m_deliveryStatus;
			}
		}

		[Serialize()]
		public bool Outgoing
		{
			get
			{
				return m_bOutgoing;
			}
		}

		[Serialize()]
		public DateTime TimestampClient
		{
			get
			{
				return m_dtClient;
			}
		}

		[Serialize()]
		public DateTime TimestampQueued
		{
			get
			{
				return m_dtQueued;
			}
		}

		[Serialize()]
		public DateTime TimestampDelivered
		{
			get
			{
				return m_dtDelivered;
			}
		}

		[Serialize()]
		public DateTime TimestampLastTry
		{
			get
			{
				return m_dtLastTry;
			}
		}

		[Serialize()]
		public int RetryCount
		{
			get
			{
				return m_iRetryCount;
			}
		}

		/// <summary>
		/// QueueManager uses this together with ClientDeviceID to find the item's queue during its
		/// failed pending check.
		/// </summary>
		public int QueueID
		{
			get
			{
				return m_iQueueID;
			}
		}

        /// <summary>
        /// Used when a bag is formatted into log text, as in QueueManager's failed pending check; a
        /// null name shows as empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("QueueItem User {0}, Device {1}", ClientUserName, ClientDeviceName);
        }
    }
}
