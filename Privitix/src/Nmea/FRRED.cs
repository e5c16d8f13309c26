namespace Privitix.Nmea
{
	/// <summary>
	/// A class for handling NMEA FRRED sentences.
	/// </summary>
	public class FRRED : NmeaBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		public FRRED(Sentence sentence) : base(sentence)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strServer"></param>
		/// <param name="iPort"></param>
		public FRRED(string strServer, int iPort)
		{
			m_strServer = strServer;
			m_iPort = iPort;
		}

		/// <summary>
		/// static check if sentence is a FRRED.
		/// </summary>
		/// <param name="sentence"></param>
		/// <returns>true if sentece is $FRRED, false otherwise.</returns>
		public static bool IsFRRED(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand() == "$FRRED";
		}

		/// <summary>
		/// Server
		/// </summary>
		public string Server
		{
			get { return m_strServer; }
		}

		/// <summary>
		/// Server port
		/// </summary>
		public int Port
		{
			get { return m_iPort; }
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <returns></returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder builder = new SentenceBuilder();
			builder.SetCommand("$FRRED");

			builder.SetField(1, m_strServer);
			// The port is passed as an int, so it is formatted by the builder rather than here.
			builder.SetField(2, m_iPort);

			return builder.ToSentence();
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <param name="sentence"></param>
		protected override void ParseSentence(Sentence sentence)
		{
			if (sentence.GetCommand(5) != "FRRED")
			{
				throw new NmeaFormatException("Not a $FRRED sentence");
			}
			m_strServer = sentence.GetField(1);
			// The port is not range checked; any integer the parser accepts is stored.
			m_iPort = Parser.ParseNmeaInt(sentence.GetField(2));
		}

		private string m_strServer = null;
		private int m_iPort = 0;
	}
}
