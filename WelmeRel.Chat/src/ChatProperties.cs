namespace WelmeRel.Chat
{
	/// <summary>
	/// What a device type supports when chatting: free text of at most MaxMessageLength
	/// characters, pop-up display, canned messages and canned responses.
	/// </summary>
	public class ChatProperties
	{
		private bool m_bSupportCannedMessages = false;
		private bool m_bSupportCannedResponses = false;
		private int m_iMaxMessageLength = 0;
		private bool m_bSupportPopupMessage = false;

		public bool SupportCannedMessages
		{
			get { return m_bSupportCannedMessages; }
			set { m_bSupportCannedMessages = value; }
		}

		public bool SupportCannedResponses
		{
			get { return m_bSupportCannedResponses; }
			set { m_bSupportCannedResponses = value; }
		}

		public int MaxMessageLength
		{
			get { return m_iMaxMessageLength; }
			set { m_iMaxMessageLength = value; }
		}

		public bool SupportPopupMessage
		{
			get { return m_bSupportPopupMessage; }
			set { m_bSupportPopupMessage = value; }
		}
	}
}
