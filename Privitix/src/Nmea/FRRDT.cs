using System;

namespace Privitix.Nmea
{
	/// <summary>
	/// A class for handling NMEA FRRDT sentences.
	/// </summary>
	public class FRRDT : NmeaBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		public FRRDT(Sentence sentence) : base(sentence)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strUsername"></param>
		/// <param name="dblInterval"></param>
		public FRRDT(string strUsername, double dblInterval) 
		{
			// Only negative intervals are rejected; zero is allowed.
			if (dblInterval < 0.0) 
			{
				throw new ArgumentException("dblInterval may not be less that 0");
			}
			m_strUsername = strUsername;
			m_dblInterval = dblInterval;
		}

		/// <summary>
		/// static check if sentence is a FRRDT.
		/// </summary>
		/// <param name="sentence"></param>
		/// <returns>true if sentece is $FRRDT, false otherwise.</returns>
		public static bool IsFRRDT(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand() == "$FRRDT";
		}

		/// <summary>
		/// Username
		/// </summary>
		public virtual string Username
		{
			get { return m_strUsername; }
		}

		/// <summary>
		/// Update interval
		/// </summary>
		public virtual double Interval
		{
			get { return m_dblInterval; }
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <returns></returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder builder = new SentenceBuilder();
			builder.SetCommand("$FRRDT");

			builder.SetField(1, m_strUsername);
			builder.SetField(2, SentenceBuilder.BuildNmeaDouble(m_dblInterval, 0, 1));

			return builder.ToSentence();
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <param name="sentence"></param>
		protected override void ParseSentence(Sentence sentence)
		{
			if (sentence.GetCommand(5) != "FRRDT")
			{
				throw new NmeaFormatException("Not a $FRRDT sentence");
			}
			m_strUsername = sentence.GetField(1);
			// An empty interval field is not rejected here and is stored as whatever the parser
			// returns for it.
			m_dblInterval = Parser.ParseNmeaDouble(sentence.GetField(2));
		}

		private string m_strUsername = null;
		private double m_dblInterval = 0;
	}
}
