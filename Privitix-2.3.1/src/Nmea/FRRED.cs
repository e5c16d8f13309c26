/*
 * Represents the $FRRED redirect sentence, whose field 1 names a server and field 2 a port. It is
 * built from values or parsed from a received sentence.
 */
namespace Privitix.Nmea
{
	/// <summary>
	/// NMEA sentence to Redirect a client to another server.
	/// </summary>
	public class FRRED : NmeaBase
	{
		private string				m_strServer			= null;
		private int					m_iPort				= 0;

		public FRRED(Sentence sentence) : base(sentence)
		{
		}

		public FRRED(string strServer, int iPort)
		{
			m_strServer	= strServer;
			m_iPort		= iPort;
		}

		public static bool IsFRRED(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand() == "$FRRED";
		}
		
		public string Server
		{
			get {	return m_strServer;	}
		}

		public int Port
		{
			get { return m_iPort;	}
		}

		protected override Sentence BuildSentence()
		{
			SentenceBuilder sb = new SentenceBuilder ();
			sb.SetCommand ( "$FRRED" );
			sb.SetField ( 1, m_strServer );
			sb.SetField ( 2, m_iPort );
			return sb.ToSentence ();
		}

		protected override void ParseSentence(Sentence sentence)
		{
			if(sentence.GetCommand(5) != "FRRED")
			{
				throw new Privitix.Nmea.NmeaFormatException("Not a $FRRED sentence");
			}
			m_strServer	= sentence.GetField ( 1 );
			// The port is converted from text with Parser.ParseNmeaInt. BuildSentence writes it
			// through the SetField overload that takes an int.
			m_iPort		= Parser.ParseNmeaInt ( sentence.GetField ( 2 ) );
		}
	}
}
