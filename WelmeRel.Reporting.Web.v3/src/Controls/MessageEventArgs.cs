/*
 * Carries one message string to event handlers; ToString returns that same message.
 */
using System;

namespace WelmeRel.Reporting.Web.v3.Controls
{
	public class MessageEventArgs : EventArgs
	{
		private string m_strMessage;

		public MessageEventArgs(string message)
		{
			m_strMessage = message;
		}

		public string Message
		{
			get { return m_strMessage; }
		}
		
		public override string ToString()
		{
			return Message;
		}
	}
}
