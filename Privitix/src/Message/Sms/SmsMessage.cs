namespace Privitix.Message.Sms
{
	using System;
	using System.Data;
	using System.Text;

	using Privitix.Threading;
	using Privitix.Message.DAO;
	using Privitix.Message.Sms.DAO;

	using Privitix.Message;

	/// <summary>
	/// Status for an SMS message.
	/// </summary>
	public class SmsMessage : ProviderMessage
	{
		/// <summary>
		/// Create an SMS Message.
		/// </summary>
		/// <param name="strMessage">The text of the SMS message.</param>
		/// <param name="numClient">The phone number of the sender.</param>
		public SmsMessage(String strMessage, MSISDN numClient)
			: this(strMessage, numClient, DateTime.MinValue)
		{
		}

		private String m_strMessage = null;
		/// <summary>
		/// A parsed placeholder ensures the field is never an unparsed number, even before a
		/// constructor assigns it.
		/// </summary>
		private MSISDN m_numClient = MSISDN.Parse("+00000000000"); // Must be a valid MSISDN
		private DateTime m_dtClient = DateTime.MinValue;

		/// <summary>
		/// Create an SMS Message.
		/// </summary>
		/// <param name="strMessage">The text of the SMS message.</param>
		/// <param name="numClient">The phone number of the sender.</param>
		/// <param name="dtClient">The timestamp at the client when the message was submitted.</param>
		public SmsMessage(String strMessage, MSISDN numClient, DateTime dtClient)
		{
			m_strMessage = strMessage;
			m_numClient = numClient;
			m_dtClient = dtClient;
		}

		/// <summary>
		/// Create an SMS Message with the supplied byte array.
		/// </summary>
		/// <param name="arrMessage">A byte array containing a SMS.</param>
		/// <param name="numClient">The phone number of the sender.</param>
		public SmsMessage(Byte[] arrMessage, MSISDN numClient)
			: this(arrMessage, numClient, DateTime.MinValue)
		{
		}

		/// <summary>
		/// Create an SMS Message with the supplied byte array.
		/// </summary>
		/// <param name="arrMessage">A byte array containing a SMS.</param>
		/// <param name="numClient">The phone number of the sender.</param>
		/// <param name="dtClient">The timestamp at the client when the message was submitted.</param>
		public SmsMessage(Byte[] arrMessage, MSISDN numClient, DateTime dtClient)
		{
			// Decodes the whole array as UTF-8. A null array throws here.
			m_strMessage = System.Text.Encoding.UTF8.GetString(arrMessage, 0, arrMessage.Length);
			m_numClient = numClient;
			m_dtClient = dtClient;
		}

		/// <summary>
		/// Construct from proxy.
		/// </summary>
		/// <param name="proxyMsg">The proxy message with the corresponding information.</param>
		public SmsMessage(ProxyMessage proxyMsg)
		{
			string strAddr = proxyMsg.ClientAddress.Trim();
			// Adds a leading "+" when missing so MSISDN.Parse gets the international form. An
			// empty or blank address throws at Substring.
			if (strAddr.Substring(0, 1) != "+")
			{
				strAddr = "+" + strAddr;
			}
			m_strMessage = proxyMsg.Message;
			m_numClient = MSISDN.Parse(strAddr);
			m_dtClient = proxyMsg.TimestampClient;
		}

		/// <summary>
		/// A clone of some members of this message class.
		/// </summary>
		/// <returns>Clone.</returns>
		public override ProviderMessage Copy()
		{
			// Only text, number, client time and both route labels are carried over. Other
			// inherited state starts fresh.
			SmsMessage clone = new SmsMessage(Message, MSISDN, TimestampClient);
			clone.SetIncomingRouteLabel(IncomingRouteLabel);
			clone.SetOutgoingRouteLabel(this.OutgoingRouteLabel);
			return clone;
		}

		/// <summary>
		/// The phone number of the sender.
		/// </summary>
		public MSISDN MSISDN
		{
			get
			{
				return m_numClient;
			}
		}

		#region ABSTRACT IMPLEMENTATIONS

		/// <summary>
		/// The text of the message.
		/// </summary>
		public override string Message
		{
			get
			{
				return m_strMessage;
			}
		}

		/// <summary>
		/// The phone number of the sender.
		/// </summary>
		public override string ClientAddress
		{
			get
			{
				return m_numClient.ToString();
			}
		}

		/// <summary>
		/// Timestamp at the client when the SMS was transmitted to the SMSC. 
		/// </summary>
		public override DateTime TimestampClient
		{
			get
			{
				return m_dtClient;
			}
		}

		/// <summary>
		/// The transport type.
		/// </summary>
		public override string Transport
		{
			get => "sms";
		}

		#endregion
	}
}
