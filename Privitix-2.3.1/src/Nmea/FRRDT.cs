/*
 * Represents the $FRRDT sentence, which carries a username in field 1 and a numeric interval in
 * field 2. It is either built from values or parsed from a received sentence.
 */
namespace Privitix.Nmea
{
	using System;

	public class FRRDT : NmeaBase
	{
		private string				m_strUsername		= null;
		private double				m_dblInterval		= 0.0;

		/// <summary>Constructor to receive Sentence</summary>
		/// <param name="sentence"></param>
		public FRRDT(Sentence sentence) : base(sentence)
		{
		}

		/// <summary>Constructor</summary>
		/// <param name="strUsername"></param>
		/// <param name="dblInterval">Interval</param>
		/// <exception cref="ArgumentException">if <i>dblInterval</i> is
		/// less that 0</exception>
		public FRRDT(string strUsername, double dblInterval)
		{
			// Only this constructor rejects a negative interval; ParseSentence takes whatever
			// value field 2 holds.
			if(dblInterval < 0.0)
			{
				throw new ArgumentException("dblInterval may not be less that 0");
			}
			m_strUsername = strUsername;
			m_dblInterval = dblInterval;
		}

		public static bool IsFRRDT(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand() == "$FRRDT";
		}

		public virtual string Username
		{
			get {	return m_strUsername;	}
		}
		
		public virtual double Interval
		{
			get {	return m_dblInterval;	}
		}

		protected override Sentence BuildSentence()
		{
			SentenceBuilder sb = new SentenceBuilder ();
			sb.SetCommand ( "$FRRDT" );
			sb.SetField ( 1, m_strUsername );
			sb.SetField ( 2, SentenceBuilder.BuildNmeaDouble ( m_dblInterval, 0, 1 ) );
			return sb.ToSentence ();
		}

		protected override void ParseSentence(Sentence sentence)
		{
			// IsFRRDT compares GetCommand() with "$FRRDT", but this check compares GetCommand(5)
			// with "FRRDT".
			if(sentence.GetCommand(5) != "FRRDT")
			{
				throw new Privitix.Nmea.NmeaFormatException("Not a $FRRDT sentence");
			}
			m_strUsername	= sentence.GetField ( 1 );
			// The interval is read with Parser.ParseNmeaDouble, the counterpart of the
			// BuildNmeaDouble call in BuildSentence.
			m_dblInterval	= Parser.ParseNmeaDouble ( sentence.GetField ( 2 ) );
		}
	}
}
