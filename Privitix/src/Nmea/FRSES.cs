namespace Privitix.Nmea
{
	/// <summary>
	/// A class for handling NMEA FRSES sentences.
	/// </summary>
	public class FRSES : NmeaBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		public FRSES(Sentence sentence) : base(sentence)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strSessionKey"></param>
		public FRSES(string strSessionKey) 
		{
			m_strSessionKey = strSessionKey;
		}

		/// <summary>
		/// SessionKey
		/// </summary>
		public virtual string SessionKey
		{
			get { return m_strSessionKey; }
		}
	
		/// <summary>
		/// static check if sentence is a FRSES.
		/// </summary>
		/// <param name="sentence"></param>
		/// <returns>true if sentence is $FRSES, false otherwise.</returns>
		public static bool IsFRSES(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand() == "$FRSES";
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <returns></returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder builder = new SentenceBuilder();
			builder.SetCommand("$FRSES");

			builder.SetField(1, m_strSessionKey);

			return builder.ToSentence();
		}

		/// <summary>
		///  <see cref="NmeaBase"/>
		/// </summary>
		/// <param name="sentence"></param>
		protected override void ParseSentence(Sentence sentence)
		{
			if (sentence.GetCommand(5) != "FRSES")
			{
				throw new NmeaFormatException("Not a $FRSES sentence");
			}
			m_strSessionKey = sentence.GetField(1);
		}
                                             
		private string m_strSessionKey = null;
	}
}
