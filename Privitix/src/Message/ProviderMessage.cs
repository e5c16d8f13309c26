using System;
using Privitix.Nmea.Command;

namespace Privitix.Message {

	/// <summary>
	/// Represents a message that is read from a provider
	/// </summary>
	public class ProviderMessage : QueueItem {

		private string m_strMessage				= null;
		private string m_strClientAddress		= null;
		private string m_strTransport			= null;
		private DateTime m_dtTimeStampClient	= DateTime.MinValue;
		private string m_strIncomingRouteLabel	= null;
		private string m_strOutgoingRouteLabel	= null;
		private byte[] m_arrMessage				= null;

		public ProviderMessage(string strClientAddress, string strMessage, DateTime dtTimeStampClient, string strTransport) {
			m_strMessage		= strMessage;
			m_strClientAddress	= strClientAddress;
			m_strTransport		= strTransport;
			m_dtTimeStampClient	= dtTimeStampClient;
		}

		protected ProviderMessage() {

		}

		public virtual ProviderMessage Copy() {
			// The copy keeps address, text, timestamp, transport and route labels, but not queue
			// state such as ID or retry count.
			ProviderMessage result = new ProviderMessage(ClientAddress, Message, TimestampClient, Transport);

			result.SetIncomingRouteLabel(IncomingRouteLabel);
			result.SetOutgoingRouteLabel(OutgoingRouteLabel);

			return result;
		}

		/// <summary>
		/// The text in the message
		/// </summary>
		public virtual string Message { get { return m_strMessage; } }

		/// <summary>
		/// The key that identifies a client
		/// </summary>
		public virtual string ClientAddress { get { return m_strClientAddress; } }

		/// <summary>
		/// The transport type
		/// </summary>
		public virtual string Transport { get { return m_strTransport; } }

		/// <summary>
		/// The time the message was created in the client
		/// </summary>
		public override DateTime TimestampClient { get { return m_dtTimeStampClient; } }

		/// <summary>
		/// Incoming route label
		/// </summary>
		public string IncomingRouteLabel { get { return m_strIncomingRouteLabel; } }

		/// <summary>
		/// Incoming route label
		/// </summary>
		/// <param name="strLabel"></param>
		public void SetIncomingRouteLabel(string strLabel) {
			// The incoming label can be set only once; later calls are ignored while it is
			// non-null.
			if (m_strIncomingRouteLabel == null) {
				m_strIncomingRouteLabel	= strLabel;
			}
		}

		/// <summary>
		/// Outgoing route label
		/// </summary>
		public string OutgoingRouteLabel { get { return m_strOutgoingRouteLabel; } }

		/// <summary>
		/// Outgoing route label
		/// </summary>
		/// <param name="strLabel"></param>
		public void SetOutgoingRouteLabel(string strLabel) {
			// Unlike the incoming label, the outgoing label is overwritten on every call.
			m_strOutgoingRouteLabel = strLabel;
		}

		/// <summary>
		/// Creats a message bag of this provider message
		/// </summary>
		/// <returns></returns>
		public override QueueItemBag ToBag() {
			return new ProviderMessageBag(
				ClientAddress,
				Message,
				ClientDeviceID,
				null, // ClientDeviceName,
				ClientUserID,
				null, // ClientUserName
				DeliveryStatus,
				Outgoing,
				TimestampClient,
				TimestampQueued,
				TimestampDelivered,
				TimestampLastTry,
				RetryCount,
				0);
		}

		public virtual byte[] ToByteArray() {
			// Encoded once and cached; later changes to Message through overrides are not
			// reflected.
			if (m_arrMessage == null) {
				m_arrMessage = System.Text.Encoding.UTF8.GetBytes(Message);
			}
			return m_arrMessage;
		}

		public override string ToString() {
			return String.Format("{0}, {1}", ClientAddress, Message);
		}

		public override DeliveryStatus ChangeStatusForPending {
			get {
				// A stuck pending item is requeued while RetryCount is 0 or 1 and fails
				// permanently from 2 on.
				return RetryCount < 2 ? DeliveryStatus.Queued : DeliveryStatus.PermanentFailure;
			}
		}
	}
}
