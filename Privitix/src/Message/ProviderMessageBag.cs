/*
 * Immutable, serializable snapshot of a provider message: the client address and text, a provider
 * name, and the delivery fields handed to QueueItemBag. The three constructors chain from fewest
 * to most arguments, so every one of them sets the same fields. The shorter forms fill QueueID
 * with 0 and the provider name with an empty string.
 */
using System;
using Privitix.Nmea.Command;
using Privitix.Serialization;

namespace Privitix.Message {

	/// <summary>
	/// Serializable representation of ProviderMessage
	/// Serialization example:
	///	<ProviderMessage deliveredStatus="4" timestampQueued="10/17/2007 2:58:10 PM" timestampDelivered="10/17/2007 2:58:11 PM" timestampLastTry="10/17/2007 2:58:11 PM" retryCount="1" senderDeviceID="1" senderUserID="1" encoding="iso8859-1" outgoing="false">
	///		<msisdn></msisdn>
	///		<msg>proxytest PrivitixProxyTest.AsyncSendMethods</msg>
	///	</ProviderMessage>
	/// </summary>
	[Serialize("ProviderMessage")]
	public class ProviderMessageBag : QueueItemBag {

		private string m_strClientAddress;
		private string m_strMessage;
		/// <summary>
		/// Never null when the bag is built through the 13- or 14-argument constructors, which set
		/// it to string.Empty; the 15-argument form stores whatever value it is given.
		/// </summary>
		private string m_strMessageProviderName;

		/// <summary>
		/// Shortcut for a bag with no queue ID; it forwards 0 as iQueueID.
		/// </summary>
		public ProviderMessageBag(string strClientAddress, string strMessage, int iClientDeviceID, string strClientDeviceName, int iClientUserID, string strClientUserName, DeliveryStatus deliveryStatus, bool bOutgoing, DateTime timestampClient, DateTime timestampQueued, DateTime timestampDelivered, DateTime timestampLastTry, int iRetryCount)
			:
			this(strClientAddress, strMessage, iClientDeviceID, strClientDeviceName, iClientUserID, strClientUserName, deliveryStatus, bOutgoing, timestampClient, timestampQueued, timestampDelivered, timestampLastTry, iRetryCount, 0){

		}
		public ProviderMessageBag(string strClientAddress, string strMessage, int iClientDeviceID, string strClientDeviceName, int iClientUserID, string strClientUserName, DeliveryStatus deliveryStatus, bool bOutgoing, DateTime timestampClient, DateTime timestampQueued, DateTime timestampDelivered, DateTime timestampLastTry, int iRetryCount, int iQueueID)
			:
			base(iClientDeviceID, strClientDeviceName, iClientUserID, strClientUserName, deliveryStatus, bOutgoing, timestampClient, timestampQueued, timestampDelivered, timestampLastTry, iRetryCount, iQueueID) {

			m_strClientAddress			= strClientAddress;
			m_strMessage				= strMessage;
			// Empty rather than null, so readers of MessageProviderName get a string even when no
			// provider was given.
			m_strMessageProviderName	= string.Empty;
		}

		public ProviderMessageBag(
			string strClientAddress,
			string strMessage,
			int iClientDeviceID,
			string strClientDeviceName,
			int iClientUserID,
			string strClientUserName,
			DeliveryStatus deliveryStatus,
			bool bOutgoing,
			DateTime timestampClient,
			DateTime timestampQueued,
			DateTime timestampDelivered,
			DateTime timestampLastTry,
			int iRetryCount,
			int iQueueID,
			string strMessageProviderName )
			: this(strClientAddress, strMessage, iClientDeviceID, strClientDeviceName, iClientUserID, strClientUserName, deliveryStatus, bOutgoing, timestampClient, timestampQueued, timestampDelivered, timestampLastTry, iRetryCount, iQueueID) {
			// Runs after the chained constructor, replacing its empty default.
			m_strMessageProviderName = strMessageProviderName;
		}
		/// <summary>
		/// These getters have no setters, so the serialized values are fixed at construction.
		/// </summary>
		[Serialize]
		public string ClientAddress { get { return m_strClientAddress; } }
		[Serialize]
		public string Message { get { return m_strMessage; } }

		[Serialize]
		public string MessageProviderName { get { return m_strMessageProviderName; } }

	}
}
