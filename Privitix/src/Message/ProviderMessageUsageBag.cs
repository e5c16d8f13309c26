/*
 * Read-only record of one usage figure, as returned by ProviderMessageReader.GetUsage: the number
 * of messages that share a delivery status, a direction and a transport.
 */
namespace Privitix.Message {
	public class ProviderMessageUsageBag {

		private DeliveryStatus m_delStatus	= DeliveryStatus.Unknown;
		private bool m_bOutgoing			= false;
		private string m_strTransport		= null;
		private int m_iMessageCount			= 0;

		public ProviderMessageUsageBag(DeliveryStatus delStatus, bool bOutgoing, string strTransport, int iMessageCount) {
			m_delStatus		= delStatus;
			m_bOutgoing		= bOutgoing;
			m_strTransport	= strTransport;
			m_iMessageCount	= iMessageCount;
		}

		public DeliveryStatus DeliveryStatus { get { return m_delStatus; } }
		public bool Outgoing { get { return m_bOutgoing; } }
		public string Transport { get { return m_strTransport; } }
		public int MessageCount { get { return m_iMessageCount; } }
	}
}
