using System;
using Privitix.Nmea.Command;

namespace Privitix.Message {

	/// <summary>
	/// Summary of Message.
	/// </summary>
	public class ProxyMessage : ProviderMessage {

		/// <summary>
		/// Creates a new message
		/// </summary>
		/// <param name="msgBuilder"></param>
		public ProxyMessage(ProxyMessageCmdBuilder msgBuilder) : this(msgBuilder.ClientAddress, msgBuilder.Message, msgBuilder.TimeStamp, msgBuilder.Transport) {
		}

		/// <summary>
		/// Creates a new message without timestamp. Implies TimeStamp.Min and Transport "sms"
		/// </summary>
		/// <param name="strClientAddress">Client address</param>
		/// <param name="strMessage">Message text</param>
		public ProxyMessage(string strClientAddress, string strMessage) : this(strClientAddress, strMessage, DateTime.MinValue, "sms") {
		}

		/// <summary>
		/// Creates a new message. Implies Transport = "sms"
		/// </summary>
		/// <param name="strClientAddress"></param>
		/// <param name="strMessage"></param>
		/// <param name="dtTimeStamp"></param>
		public ProxyMessage(string strClientAddress, string strMessage, DateTime dtTimeStamp) : this(strClientAddress, strMessage, dtTimeStamp, "sms") {
		}

		/// <summary>
		/// Creates a new message
		/// </summary>
		/// <param name="strClientAddress"></param>
		/// <param name="strMessage"></param>
		/// <param name="dtTimeStamp"></param>
		/// <param name="strTransport"></param>
		public ProxyMessage(string strClientAddress, string strMessage, DateTime dtTimeStamp, string strTransport) : base(strClientAddress, strMessage, dtTimeStamp, strTransport) {
		}
	}
}
