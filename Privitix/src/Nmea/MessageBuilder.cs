using System;
using System.Collections;

namespace Privitix.Nmea
{
	/// <summary>
	/// A class for splitting up large or small messages
	/// </summary>
	public class MessageBuilder
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="iMessageLength">The maximal size of the messages</param>
		public MessageBuilder(int iMessageLength)
		{
			m_iMessageLength = iMessageLength;
		}

		/// <summary>
		/// Adds a message to the parser. Messages are concatenated if possible.
		/// </summary>
		/// <param name="strShortMessage">The message</param>
		public void AddSmallMessage(string strShortMessage)
		{
			if (strShortMessage == null)
			{
				return;
			}
			// A single message longer than the maximum can never fit and is rejected.
			if (strShortMessage.Length > m_iMessageLength)
			{
				throw new InvalidOperationException("Small message may not be longer than long message.");
			}
			if (m_listLargeMessages.Count == 0)
			{
				m_listLargeMessages.Add(strShortMessage);
			}
			else
			{
				string strLastMessage = (string)m_listLargeMessages[m_listLargeMessages.Count - 1];
				// Messages are only appended to the last large message, so order is kept but
				// earlier gaps are not refilled.
				if (strLastMessage.Length + strShortMessage.Length <= m_iMessageLength)
				{
					m_listLargeMessages[m_listLargeMessages.Count - 1] = strLastMessage + strShortMessage;
				}
				else
				{
					m_listLargeMessages.Add(strShortMessage);
				}
			}
		}

		/// <summary>
		/// Retrives the next large message in the list. Returns null if there are no more messages.
		/// </summary>
		/// <returns>The message</returns>
		public string NextLargeMessage()
		{
			// Messages come out in the order they were added; null means the queue is empty.
			string strNext = null;
			if (m_listLargeMessages.Count > 0)
			{
				strNext = (string) m_listLargeMessages[0];
				m_listLargeMessages.RemoveAt(0);
			}
			return strNext;
		}

		/// <summary>
		/// Returns the number of large messages available
		/// </summary>
		public int Count
		{
			get { return m_listLargeMessages.Count; }
		}

		private int m_iMessageLength = 0;
		private ArrayList m_listLargeMessages = new ArrayList();
	}
}
