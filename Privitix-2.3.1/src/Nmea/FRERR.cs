/*
 * Wraps a $FRERR sentence whose field 1 holds an error code and field 2 a free-text message. An
 * instance is either built from a code and a message, with BuildSentence running lazily on the
 * first ToSentence call, or parsed from a received Sentence.
 */
namespace Privitix.Nmea
{
	/// <summary>
	/// NMEA sentence
	/// </summary>
	public class FRERR : NmeaBase
	{
		/// <summary>
		/// Field initializers run before the base constructor calls ParseSentence, so these null
		/// defaults never overwrite parsed values.
		/// </summary>
		private string				m_strCode			= null;
		private string				m_strMessage		= null;

		/// <summary>Constructor</summary>
		/// <param name="sentence"></param>
		public FRERR(Sentence sentence) : base(sentence)
		{
		}

		public FRERR(string strCode, string strMessage)
		{
			m_strCode		= strCode;
			m_strMessage	= strMessage;
		}

		public static bool IsFRERR(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand() == "$FRERR";
		}

		public virtual string Code
		{
			get { return m_strCode;	}
		}
		
		public virtual string Message
		{
			get {	return m_strMessage;	}
		}

		protected override Sentence BuildSentence()
		{
			SentenceBuilder sb = new SentenceBuilder ();
			sb.SetCommand ( "$FRERR" );
			sb.SetField ( 1, m_strCode );
			sb.SetField ( 2, m_strMessage );
			return sb.ToSentence ();
		}

		protected override void ParseSentence(Sentence sentence)
		{
			// IsFRERR compares GetCommand() with "$FRERR", but this check compares GetCommand(5)
			// with "FRERR".
			if(sentence.GetCommand(5) != "FRERR")
			{
				throw new Privitix.Nmea.NmeaFormatException("Not a $FRERR sentence");
			}
			m_strCode		= sentence.GetField ( 1 );
			m_strMessage	= sentence.GetField ( 2 );
		}

		/// <summary>Error code</summary>
		public static readonly string NoRights		= "NoRights";

		/// <summary>Error code</summary>
		public static readonly string LoginError		= "LoginError";

		/// <summary>Error code</summary>
		public static readonly string CannotExecute	= "CannotExecute";

		/// <summary>Error code</summary>
		public static readonly string NotSupported	= "NotSupported";

		/// <summary>Error code</summary>
		public static readonly string Pending			= "Pending";
	}
}
