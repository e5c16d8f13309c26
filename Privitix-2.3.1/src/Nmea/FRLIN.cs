/*
 * Represents the $FRLIN login sentence, with domain, username and password in fields 1 to 3. The
 * password passes through InvertString in both directions: BuildSentence transforms the stored
 * value and ParseSentence transforms the received one back. As a result, Password holds the
 * untransformed text in both cases.
 */
namespace Privitix.Nmea
{
	using System.Text;

	/// <summary>
	/// <see cref="NmeaBase">NMEA Sentence</see> to log in.
	/// </summary>
	public class FRLIN : NmeaBase
	{
		private string				m_strDomain		= null;
		private string				m_strUsername	= null;
		private string				m_strPassword	= null;

		/// <summary>Constructor meant for the login process</summary>
		/// <param name="sentence"></param>
		public FRLIN(Sentence sentence) : base(sentence)
		{
		}

		/// <summary>Constructor</summary>
		/// <param name="strUsername">Username</param>
		/// <param name="strPassword">Password</param>
		public FRLIN(string strUsername, string strPassword) : this ( null, strUsername, strPassword ) {}

		/// <summary>Constructed before sending to server</summary>
		/// <param name="strDomain">Domain or null</param>
		/// <param name="strUsername">Username</param>
		/// <param name="strPassword">Password</param>
		public FRLIN(string strDomain, string strUsername, string strPassword)
		{
			m_strDomain		= strDomain;
			m_strUsername	= strUsername;
			m_strPassword	= strPassword;
		}

		public static bool IsFRLIN(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand() == "$FRLIN";
		}

		public virtual string Domain
		{
			get { return m_strDomain;	}
		}
		
		public virtual string Username
		{
			get { return m_strUsername;	}
		}
		
		public virtual string Password
		{
			get {	return m_strPassword;	}
		}

		protected override Sentence BuildSentence()
		{
			SentenceBuilder sb = new SentenceBuilder ();
			sb.SetCommand ( "$FRLIN" );
			sb.SetField ( 1, m_strDomain );
			sb.SetField ( 2, m_strUsername );
			sb.SetField ( 3, InvertString(m_strPassword) );
			return sb.ToSentence ();
		}

		protected override void ParseSentence(Sentence sentence)
		{
			if(sentence.GetCommand(5) != "FRLIN")
			{
				throw new Privitix.Nmea.NmeaFormatException("Not a $FRLIN sentence");
			}
			m_strDomain		= sentence.GetField ( 1 );
			m_strUsername	= sentence.GetField ( 2 );
			m_strPassword	= InvertString(sentence.GetField ( 3 ));
		}

		/// <summary>
		/// Reverses the string and mirrors each character: a digit d becomes 9-d, and a lowercase
		/// letter becomes the uppercase letter at the same distance from the other end of the
		/// alphabet. An uppercase letter becomes the mirrored lowercase one, and anything else is
		/// kept. For example, "a1Z" is read back as Z, 1, a and becomes "a8Z". Applying the method
		/// twice returns the input, which is how ParseSentence undoes BuildSentence. Null gives
		/// null.
		/// </summary>
		public static string InvertString(string strToInvert)
		{
			string strRet = null;

			if(strToInvert != null)
			{
				int iCount = strToInvert.Length;
				StringBuilder sb = new StringBuilder(iCount);
				// Run through the whole string in reverse and invert any character.
				for(int i=iCount-1; i>=0; --i )
				{
					char c = strToInvert[i];
					if(c >= '0' && c <= '9')
					{
						sb.Append((char)((9 - (c - '0')) + '0'));
					}
					else if(c >= 'a' && c <= 'z')
					{
						// 'b' is 1 past 'a', so it maps to 25-1=24 past 'A', which is 'Y'.
						sb.Append((char)((25 - (c - 'a')) + 'A'));
					}
					else if(c >= 'A' && c <= 'Z')
					{
						sb.Append((char)((25 - (c - 'A')) + 'a'));
					}
					else
					{
						sb.Append(c);
					}
				}
				strRet = sb.ToString();
			}

			return strRet;
		}
	}
}
