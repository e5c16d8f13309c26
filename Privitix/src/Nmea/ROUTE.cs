using System;
using System.Globalization;

namespace Privitix.Nmea 
{
	/// <summary>
	/// Summary description for $ROUTE sentence.
	/// </summary>
	public class ROUTE : NmeaBase
	{
		private string		m_strReceiverType = null;
		private string		m_strReceiverID = null;
		private string		m_strTransport = null;
		private int			m_iAppID = 0;

		/// <summary>
		/// Construct a Privitix.Nmea.ROUTE object from the given Sentence.
		/// </summary>
		/// <param name="sentence">Sentence with the parsed data.</param>
		public ROUTE(Sentence sentence) : base(sentence) {}

		/// <summary>
		/// Construct a Privitix.Nmea.ROUTE object.
		/// </summary>
		/// <param name="strReceiverType">Type of the assited GPS receiver.</param>
		/// <param name="strReceiverID">ID of the receiver</param>
		public ROUTE(string strReceiverType, string strReceiverID)
			: this(strReceiverType, strReceiverID, null){}

		/// <summary>
		/// Construct a Privitix.Nmea.ROUTE object.
		/// Used to create a transport definition from a SMS center to a terminal.
		/// </summary>
		/// <param name="strReceiverType">Type of the assited GPS receiver.</param>
		/// <param name="strReceiverID">ID of the receiver. Phone number or IP:Port</param>
		/// <param name="strTransport">Transport ie sms gprs</param>
		public ROUTE(string strReceiverType, string strReceiverID, string strTransport)
			: this(strReceiverType, strReceiverID, strTransport, 0){}

		/// <summary>
		/// Construct a Privitix.Nmea.ROUTE object.
		/// Used to create a transport definition from/to a SMS center
		/// </summary>
		/// <param name="strReceiverType">Type of the assited GPS receiver.</param>
		/// <param name="strReceiverID">Destination ID of the receiver. Phone number or IP:Port</param>
		/// <param name="strTransport">Transport ie sms gprs, sms if null</param>
		/// <param name="iAppID">0 for SMS center, match mailbox for terminals</param>
		public ROUTE(string strReceiverType, string strReceiverID, string strTransport, int iAppID)
		{
			m_strReceiverType = strReceiverType;
			m_strReceiverID = strReceiverID;
            // A null transport becomes "sms", so Transport is never null after this constructor.
            if (strTransport != null)
                m_strTransport = strTransport;
            else
                m_strTransport = "sms";
			m_iAppID = iAppID;
		}

		/// <summary>
		/// Test if a Sentence is a ROUTE sentence
		/// </summary>
		/// <param name="sentence">Sentence to test</param>
		/// <returns>True if sentence is of type ROUTE</returns>
		public static bool IsROUTE(Sentence sentence)
		{
			// Compares the whole command, unlike ParseSentence, which only checks the last five
			// characters.
			if(sentence != null && sentence.GetCommand() == "$ROUTE")
				return true;
			else
				return false;
		}

		/// <summary>
		/// The kind of receiver the current position is associated with
		/// </summary>
		public string ReceiverType
		{
			get{return m_strReceiverType;}
		}

		/// <summary>
		/// Used to determ if a script uses CellPhone or TAG-3000
		/// </summary>
		/// <param name="strCompareTo"></param>
		/// <returns></returns>
		public bool IsReceiverType(string strCompareTo)
		{
			// Case-insensitive comparison with fixed en-US rules, so the result does not depend on
			// the machine's culture; null on either side gives false.
			return(strCompareTo != null && ReceiverType != null ? 
				string.Compare(ReceiverType, strCompareTo, true, m_ciUS)==0 : false);
		}
		
		/// <summary>
		/// The receiver id
		/// </summary>
		public string ReceiverID
		{
			get{return m_strReceiverID;}
		}

		/// <summary>
		/// The transport for e.g sms, gprs.
		/// </summary>
		public string Transport
		{
			get{return m_strTransport;}
		}

		/// <summary>
		/// Id e g sms local to sms center
		/// </summary>
		/// <param name="strCompareTo"></param>
		/// <returns></returns>
		public bool IsTransport(string strCompareTo)
		{
			// Case-insensitive but uses the current culture, unlike IsReceiverType.
			return(strCompareTo != null && Transport != null ? string.Compare(Transport, 
				strCompareTo, true)==0 : false);
		}

		/// <summary>
		/// The connection with other TAG applications.
		/// Routing info between SMS center and application.
		/// </summary>
		public int ApplicationID
		{
			get{return m_iAppID;}
		}

		//########################## Protected methods ##########################

		/// <summary>
		/// Build a Sentence from the current data.
		/// </summary>
		/// <returns>A Sentence object.</returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder sb = new SentenceBuilder();

			sb.SetCommand("$ROUTE");
			sb[1] = m_strReceiverType;
			sb[2] = m_strReceiverID;
			sb[3] = m_strTransport;
			// Zero is the default and is not written, so the sentence then has only three data
			// fields.
			if(m_iAppID != 0)
			{
				sb[4] = m_iAppID.ToString();
			}

			return sb.ToSentence();
		}

		/// <summary>
		/// Parse a nmea sentence
		/// </summary>
		/// <param name="sentence">To parse</param>
		protected override void ParseSentence(Sentence sentence)
		{
			//Validate sentence
			if(sentence.GetCommand(5) != "ROUTE")
			{
				throw new NmeaFormatException("Not a $ROUTE sentence");
			}

			//Parse it
			m_strReceiverType = sentence.GetField(1);
			m_strReceiverID = sentence.GetField(2);
			m_strTransport = sentence.GetField(3);
			// A missing field leaves the ID at 0, but an empty or non-numeric field makes
			// int.Parse throw.
			if(sentence.GetField(4) != null)
			{
				m_iAppID = int.Parse(sentence.GetField(4));
			}
		}
		/// <summary>
		/// Static, so all instances share one culture.
		/// </summary>
		private static CultureInfo m_ciUS = new CultureInfo("en-US");
	}
}
