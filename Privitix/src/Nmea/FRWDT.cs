namespace Privitix.Nmea
{
	/// <summary>
	/// A class for handling NMEA FRWDT sentences.
	/// </summary>
	public class FRWDT : NmeaBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		public FRWDT(Sentence sentence) : base(sentence)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strFilter"></param>
		public FRWDT(string strFilter) 
		{
			m_strFilter = strFilter;
		}


		/// <summary>
		/// Filter
		/// </summary>
		public string Filter
		{
			get { return m_strFilter; }
		}

		/// <summary>
		/// static check if sentence is a FRWDT.
		/// </summary>
		/// <param name="sentence"></param>
		/// <returns>true if sentece is $FRWDT, false otherwise.</returns>
		public static bool IsFRWDT(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand() == "$FRWDT";
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <returns></returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder builder = new SentenceBuilder();
			builder.SetCommand("$FRWDT");

			builder.SetField(1, m_strFilter);
			return builder.ToSentence();
		}

		/// <summary>
		///  <see cref="NmeaBase"/>
		/// </summary>
		/// <param name="sentence"></param>
		protected override void ParseSentence(Sentence sentence)
		{
			// Only the five command characters are checked, so any talker prefix is accepted.
			if (sentence.GetCommand(5) != "FRWDT")
			{
				throw new NmeaFormatException("Not a $FRWDT sentence");
			}

			m_strFilter = sentence.GetField(1);
		}

		private string m_strFilter = null;
	}
}
