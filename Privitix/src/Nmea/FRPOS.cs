using System;
using Privitix.Geo;

namespace Privitix.Nmea
{
	/// <summary>
	/// A class for handling NMEA FRPOS sentences.
	/// </summary>
	public class FRPOS : NmeaBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		public FRPOS(Sentence sentence) : base(sentence)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="position"></param>
		/// <param name="velocity"></param>
		/// <param name="dtUTC"></param>
		/// <param name="strUsername"></param>
		public FRPOS(Position position, Velocity velocity, DateTime dtUTC, string strUsername)
		{
			m_position = position;
			m_velocity = velocity;
			m_dtUTC = dtUTC;
			m_strUsername = strUsername;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tp"></param>
		/// <param name="strUsername"></param>
		public FRPOS(TrackPoint tp, string strUsername)
		{
			m_position = tp != null ? tp.Position : null;
			m_velocity = tp != null ? tp.Velocity : null;
			// With a null track point the time stays at the default DateTime value.
			m_dtUTC = tp != null ? tp.UTC : m_dtUTC;
			m_strUsername = strUsername;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="rmc"></param>
		/// <param name="strUsername"></param>
		public FRPOS(RMC rmc, string strUsername)
		{
			this.m_position = rmc.Position;
			this.m_velocity = rmc.Velocity;
			this.m_dtUTC = rmc.UTC;
			this.m_strUsername = strUsername;
		}

		/// <summary>
		/// Checks if the given sentence is a FRPOS sentence
		/// </summary>
		/// <param name="sentence"></param>
		/// <returns>true if it is an FRPOS Sentence, false otherwise</returns>
		public static bool IsFRPOS(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand(5) == "FRPOS";
		}

		/// <summary>
		/// Returns the position of the FRPOS sentence
		/// </summary>
		public Position Position
		{
			get { return m_position; }
		}

		/// <summary>
		/// Returns the velocity of the FRPOS sentence
		/// </summary>
		public Velocity Velocity
		{
			get { return m_velocity; }
		}

		/// <summary>
		/// Returns the time tag of the FRPOS sentence
		/// </summary>
		public DateTime UTC
		{
			get { return m_dtUTC; }
		}

		/// <summary>
		/// Returns the track point object of the FRPOS sentence.
		/// </summary>
		public TrackPoint TrackPoint
		{
			get
			{
				// The track point is built once on first read and cached; later changes to the
				// fields will not show in it.
				if (m_trackPoint == null)
				{
					m_trackPoint = new TrackPoint(Position, Velocity, UTC, m_bValid);
				}
				return m_trackPoint;
			}
		}

		/// <summary>
		/// Returns the username of the track point
		/// </summary>
		public string Username
		{
			get { return m_strUsername; }
		}


		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <returns></returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder sentenceBuilder = new SentenceBuilder();

			// The length is fixed at ten fields so that empty position or velocity fields still
			// keep the username in field 10.
			sentenceBuilder.SetLength(10);
			sentenceBuilder.SetCommand("$FRPOS");

			//Add position
			if (m_position != null)
			{
				sentenceBuilder.SetField(1, SentenceBuilder.BuildNmeaCoordinate(m_position.Latitude, 4, 5));
				sentenceBuilder.SetField(2, m_position.Latitude < 0 ? "S" : "N");
				sentenceBuilder.SetField(3, SentenceBuilder.BuildNmeaCoordinate(m_position.Longitude, 5, 5));
				sentenceBuilder.SetField(4, m_position.Longitude < 0 ? "W" : "E");
				sentenceBuilder.SetField(5, SentenceBuilder.BuildNmeaDouble(m_position.Altitude, 0, 1));
			}

			//Add velocity
			if (m_velocity != null)
			{
				// Speed is always written in knots, matching the unit used when parsing.
				sentenceBuilder.SetField(6, SentenceBuilder.BuildNmeaDouble(m_velocity.GroundSpeedWithUnit(SpeedUnits.Knots), 0, 3));
				sentenceBuilder.SetField(7, SentenceBuilder.BuildNmeaDouble(m_velocity.Heading, 0, 1));
			}

			//Add utc
			sentenceBuilder.SetField(8, SentenceBuilder.BuildNmeaDate(m_dtUTC));
			sentenceBuilder.SetField(9, SentenceBuilder.BuildNmeaTime(m_dtUTC));

			//Add username
			sentenceBuilder.SetField(10, m_strUsername);

			return sentenceBuilder.ToSentence();
		}

		/// <summary>
		/// Parses the given sentence and fills the fields of the parameters given to the constructor.
		/// </summary>
		/// <param name="sentence"></param>
		protected override void ParseSentence(Sentence sentence)
		{
			bool bFRCMD = FRCMD.IsFRCMD(sentence) || FRRET.IsFRRET(sentence);
			if (!IsFRPOS(sentence) && !bFRCMD)
			{
				throw new NmeaFormatException("Not a FRPOS or FRCMD sentence");
			}
			// A FRCMD or FRRET reply carries the same position fields shifted right by three, so
			// one parser serves all three sentence types.
			try
			{
				int iOffset = bFRCMD ? 3 : 0;
				//nmea's NS = y. So in our case lat
				double dblLat = Parser.ParseNmeaCoordinate(sentence.GetField(iOffset + 1), sentence.GetField(iOffset + 2));
				//nmea's EW = x. So in our case lon
				double dblLon = Parser.ParseNmeaCoordinate(sentence.GetField(iOffset + 3), sentence.GetField(iOffset + 4));
				double dblHeight = Parser.ParseNmeaDouble(sentence.GetField(iOffset + 5));
				// An empty altitude field parses to NaN; it is stored as zero so the position
				// stays usable.
				if (Double.IsNaN(dblHeight)) dblHeight = 0;

				// Position takes longitude first, then latitude, then height.
				m_position = new Position(dblLon, dblLat, dblHeight);

				double dblGroundSpeed = Parser.ParseNmeaDouble(sentence.GetField(iOffset + 6));
				if (Double.IsNaN(dblGroundSpeed)) dblGroundSpeed = 0;

				double dblHeading = Parser.ParseNmeaDouble(sentence.GetField(iOffset + 7));
				if (Double.IsNaN(dblHeading)) dblHeading = 0;

				//Ignore negative speed values
				if (dblGroundSpeed < 0) dblGroundSpeed = 0;

				m_velocity = new Velocity(dblGroundSpeed, dblHeading, SpeedUnits.Knots);

				// An all-zero date field means no time is known and maps to DateTime.MinValue
				// instead of failing in the date parser.
				if (sentence.GetField(iOffset + 8) == "000000")
				{
					m_dtUTC = System.DateTime.MinValue;
				}
				else
				{
					m_dtUTC = Parser.ParseNmeaDateTime(sentence.GetField(iOffset + 8), sentence.GetField(iOffset + 9));
				}
				if (bFRCMD)
				{
					//Special tratment for FRCMD sentences
					m_bValid = sentence.GetField(iOffset + 10) == "1";
				}
				else
				{
					m_strUsername = sentence.GetField(iOffset + 10);
					m_bValid = true;
				}
			}
			catch (Exception ex)
			{
				// Any parse failure is rethrown as NmeaFormatException with the raw sentence
				// appended, so callers only need to catch one type.
				throw new NmeaFormatException(ex.Message + " " + sentence.ToString());
			}
		}

		private DateTime m_dtUTC;
		private Position m_position = null;
		private Velocity m_velocity = null;
		private TrackPoint m_trackPoint = null;
		private string m_strUsername = null;
		private bool m_bValid = true;
	}
}
