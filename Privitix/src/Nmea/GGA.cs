using System;
using Privitix.Geo;

namespace Privitix.Nmea
{
	/// <summary>
	/// A class for handling NMEA GGA sentences.
	/// </summary>
	public class GGA : NmeaBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		public GGA(Sentence sentence)
		{
			// GGA carries only a time of day, so the date is taken from the current UTC date
			// unless one is given.
			this.m_dtYearMonthDay = DateTime.UtcNow;
			// The base constructor is not used, so the stored sentence stays null and ToSentence
			// rebuilds it from the parsed values.
			ParseSentence(sentence);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		/// <param name="dtYearMonthDay">Date value for the year month day decoding</param>
		public GGA(Sentence sentence, DateTime dtYearMonthDay)
		{
			this.m_dtYearMonthDay = dtYearMonthDay;
			ParseSentence(sentence);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="position"></param>
		/// <param name="dtUTC"></param>
		/// <param name="bValid"></param>
		/// <param name="iSatsInView"></param>
		/// <param name="dblHDOP"></param>
		public GGA(Position position, DateTime dtUTC, bool bValid, int iSatsInView, double dblHDOP)
		{
			m_position = position;
			m_dtUTC = dtUTC;
			// The position time's own date is used to build the date part.
			this.m_dtYearMonthDay = dtUTC;
			m_bValid = bValid;
			m_iSatsInView = iSatsInView;
			m_dblHDOP = dblHDOP;
		}

		/// <summary>
		/// Checks if the given sentence is a GGA sentence
		/// </summary>
		/// <param name="sentence"></param>
		/// <returns>true if it is an GGA Sentence, false otherwise</returns>
		public static bool IsGGA(Sentence sentence)
		{
			// Only the last three characters of the command are checked, so any talker prefix such
			// as GP is accepted.
			return sentence != null && sentence.GetCommand(3) == "GGA";
		}

		/// <summary>
		///  Returns the position of the GGA sentence or null if not valid
		/// </summary>
		public Position Position
		{
			get { return m_position; }
		}

		/// <summary>
		/// Returns the time tag of the GGA sentence
		/// </summary>
		public DateTime UTC
		{
			get { return m_dtUTC; }
		}

		/// <summary>
		/// Valid tells if position is valid or not
		/// </summary>
		public bool Valid
		{
			get { return m_bValid; }
		}

		/// <summary>
		/// Returns the number of SatellitesInView in the sentence
		/// </summary>
		public int SatellitesInView
		{
			get { return m_iSatsInView; }
		}

		/// <summary>
		/// Horizontal dilution of precision
		/// </summary>
		public double HDOP
		{
			get { return m_dblHDOP; }
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <returns></returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder sentenceBuilder = new SentenceBuilder();
			// Fourteen fields are reserved so the sentence has the full GGA layout even when the
			// position is missing.
			sentenceBuilder.SetLength(14);
			sentenceBuilder.SetCommand("$GPGGA");

			sentenceBuilder.SetField(1, SentenceBuilder.BuildNmeaTime(m_dtUTC));
			if (m_position != null)
			{
				sentenceBuilder.SetField(2, SentenceBuilder.BuildNmeaCoordinate(m_position.Latitude, 4, 5));
				sentenceBuilder.SetField(3, m_position.Latitude < 0 ? "S" : "N");
				sentenceBuilder.SetField(4, SentenceBuilder.BuildNmeaCoordinate(m_position.Longitude, 5, 5));
				sentenceBuilder.SetField(5, m_position.Longitude < 0 ? "W" : "E");
				sentenceBuilder.SetField(9, SentenceBuilder.BuildNmeaDouble(m_position.Altitude, 0, 1));
				// Altitude is always written in metres.
				sentenceBuilder.SetField(10, "M");
			}
			// Fix quality is written only as 1 or 0, though parsing accepts any positive number as
			// valid.
			sentenceBuilder.SetField(6, m_bValid ? 1 : 0);
			sentenceBuilder.SetField(7, m_iSatsInView);
			sentenceBuilder.SetField(8, SentenceBuilder.BuildNmeaDouble(m_dblHDOP, 0, 1));

			return sentenceBuilder.ToSentence();
		}

		/// <summary>
		/// Parses the given sentence and fills the fields of the parameters given to the constructor.
		/// </summary>
		/// <param name="sentence"></param>
		protected override void ParseSentence(Sentence sentence)
		{
			if (sentence.GetCommand(3) != "GGA")
			{
				throw new NmeaFormatException("Not a GGA sentence");
			}
			try
			{
				m_dtUTC = Parser.ParseNmeaDateTime(SentenceBuilder.BuildNmeaDate(this.m_dtYearMonthDay), sentence.GetField(1));
				//nmea's NS = y. So in our case lat
				double dblLat = Parser.ParseNmeaCoordinate(sentence.GetField(2), sentence.GetField(3));
				//nmea's EW = x. So in our case lon
				double dblLon = Parser.ParseNmeaCoordinate(sentence.GetField(4), sentence.GetField(5));
				double dblHeight = Parser.ParseNmeaDouble(sentence.GetField(9));
				string strUnit = sentence.GetField(10);
				// An empty unit is accepted; any unit other than M, ignoring case, is rejected.
				if (strUnit.Length > 0 && string.Compare(strUnit,"M",true) != 0)
				{
					throw new NmeaFormatException("Unexpected unit '" + sentence.GetField(10) + "' for altitude");
				}
				m_position = new Position(dblLon, dblLat, dblHeight);
				// Any fix quality above zero counts as a valid position.
				m_bValid = Parser.ParseNmeaInt(sentence.GetField(6)) > 0;
				m_iSatsInView = Parser.ParseNmeaInt(sentence.GetField(7));
				m_dblHDOP = Parser.ParseNmeaDouble(sentence.GetField(8));
			}
			catch (Exception ex)
			{
				throw new NmeaFormatException(ex.Message + " " + sentence.ToString());
			}
		}

		private DateTime m_dtUTC;
		private DateTime m_dtYearMonthDay;
		private Position m_position = null;
		private bool m_bValid = false;
		private int m_iSatsInView = 0;
		private double m_dblHDOP = 0;
	}
}
