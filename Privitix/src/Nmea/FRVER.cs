using System;

namespace Privitix.Nmea
{
	/// <summary>
	/// A class for handling NMEA FRVER sentences.
	/// </summary>
	public class FRVER : NmeaBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		public FRVER(Sentence sentence) : base(sentence)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="version"></param>
		/// <param name="strAppName"></param>
		public FRVER(Version version, string strAppName) 
		{
			this.m_version = version;
			this.m_strAppName = strAppName;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="iMajor"></param>
		/// <param name="iMinor"></param>
		public FRVER(int iMajor, int iMinor) 
		{
			// This constructor leaves the application name null.
			this.m_version = new Version(iMajor, iMinor);
		}
	
		/// <summary>
		/// static check if sentence is a FRVER.
		/// </summary>
		/// <param name="sentence"></param>
		/// <returns>true if sentece is $FRVER, false otherwise.</returns>
		public static bool IsFRVER(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand() == "$FRVER";
		}

		/// <summary>
		/// Version
		/// </summary>
		public virtual Version Version
		{
			get { return m_version; }
		}

		/// <summary>
		/// Application name
		/// </summary>
		public virtual string ApplicationName
		{
			get { return m_strAppName; }
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <returns></returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder builder = new SentenceBuilder();
			builder.SetCommand("$FRVER");

			// Only major and minor are sent; build and revision numbers are dropped.
			builder.SetField(1, this.m_version.Major.ToString());
			builder.SetField(2, this.m_version.Minor.ToString());
			builder.SetField(3, m_strAppName);
			return builder.ToSentence();
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <param name="sentence"></param>
		protected override void ParseSentence(Sentence sentence)
		{
			if (sentence.GetCommand(5) != "FRVER")
			{
				throw new NmeaFormatException("Not a $FRVER sentence");
			}
			int iMajor = Parser.ParseNmeaInt(sentence.GetField(1));
			int iMinor = Parser.ParseNmeaInt(sentence.GetField(2));

			// Parsed versions therefore always have only major and minor parts.
			m_version = new Version(iMajor, iMinor);
			m_strAppName = sentence.GetField(3);
		}

		private Version m_version = null;
		private string m_strAppName = null;
	}
}
