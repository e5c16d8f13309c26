using System;

namespace Privitix.Nmea
{
	/// <summary>
	/// RMC, recommended minimum data sentence.
	/// </summary>
	public class RMC : NmeaBase
	{
		private DateTime	m_dtUTC;
		private Privitix.Geo.Position	m_position = null;
		private double		m_dblAltitude = 0;
		private Privitix.Geo.Velocity m_velocity = null;
		private bool		m_bValid = false;
		private Privitix.Geo.TrackPoint m_trackPoint = null;
		private bool		m_bMagneticVariationUsed = false;
		private double		m_dblMagneticVariation = 0;

		/// <summary>
		/// Construct a RMC object from the given Sentence.
		/// </summary>
		/// <param name="sentence">Sentence with the parsed data.</param>
		public RMC(Sentence sentence) : base(sentence) {}
		/// <summary>
		/// Construct a RMC object from the given Sentence.
		/// </summary>
		/// <param name="sentence">Sentence with the parsed data.</param>
		/// <param name="dblAltitude">Sea level to use</param>
		public RMC(Sentence sentence, double dblAltitude)
		{
			m_dblAltitude = dblAltitude;
			ParseSentence(sentence);
		}
		
		/// <summary>
		/// Construct a RMC object from the given Privitix.Geo.TrackPoint.
		/// </summary>
		/// <param name="trackPoint">Privitix.Geo.TrackPoint with the data to user.</param>
		public RMC(Privitix.Geo.TrackPoint trackPoint)
			: this(trackPoint.Position, trackPoint.Velocity, trackPoint.UTC, trackPoint.Valid){}

		/// <summary>
		/// Construct a RMC object from data.
		/// </summary>
		/// <param name="position">Privitix.Geo.Position</param>
		/// <param name="velocity">Privitix.Geo.Velocity</param>
		/// <param name="dtUTC">UTC time</param>
		/// <param name="bValid">Validater flag</param>
		public RMC(Privitix.Geo.Position position, Privitix.Geo.Velocity velocity,
			DateTime dtUTC, bool bValid)
		{
			m_position = position;
			m_velocity = velocity;
			m_dtUTC = dtUTC;
			m_bValid = bValid;
		}
		/// <summary>
		/// Construct a RMC object from data also including magnetic variation.
		/// </summary>
		/// <param name="position">Privitix.Geo.Position</param>
		/// <param name="velocity">Privitix.Geo.Velocity</param>
		/// <param name="dtUTC">UTC time</param>
		/// <param name="bValid">Validater flag</param>
		/// <param name="dblMagneticVariation">Magnetic variation in degrees, E(east) is positive</param>
		public RMC(Privitix.Geo.Position position, Privitix.Geo.Velocity velocity,
			DateTime dtUTC, bool bValid, double dblMagneticVariation) : this(position, velocity, dtUTC, bValid)
		{
			m_dblMagneticVariation = dblMagneticVariation;
			m_bMagneticVariationUsed = true;
		}

		/// <summary>
		/// Test if a Sentence is a RMC sentence
		/// </summary>
		/// <param name="sentence">Sentence to test</param>
		/// <returns>True if sentence is of type RMC</returns>
		public static bool IsRMC(Sentence sentence)
		{
			// Only the last three characters are checked, so any talker ID such as $GPRMC or
			// $GNRMC matches.
			if(sentence != null && sentence.GetCommand(3) == "RMC")
				return true;
			else
				return false;
		}

		/// <summary>
		/// Local position
		/// </summary>
		public Privitix.Geo.Position Position
		{
			get{return m_position;}
		}

		/// <summary>
		/// Velocity
		/// </summary>
		public Privitix.Geo.Velocity Velocity
		{
			get{return m_velocity;}
		}

		/// <summary>
		/// GMT Time
		/// </summary>
		public DateTime UTC
		{
			get{return m_dtUTC;}
		}

		/// <summary>
		/// Validity of the sentence
		/// </summary>
		public bool Valid
		{
			get{return m_bValid;}
		}

		/// <summary>
		/// Magnetic variation in degrees. E(east) is positive.
		/// </summary>
		public double MagneticVariation
		{
			get{return m_dblMagneticVariation;}
		}

		/// <summary>
		/// Return a TrackPoint object with member from this.
		/// </summary>
		public Privitix.Geo.TrackPoint TrackPoint
		{
			get
			{
				// Built once and cached from the values at that moment.
				if(m_trackPoint == null)
				{
					m_trackPoint = new Privitix.Geo.TrackPoint(Position, Velocity, UTC, Valid);
				}
				return m_trackPoint;
			}
		}


		//########################## Protected methods ##########################

		/// <summary>
		/// Build a Sentence from the current data.
		/// </summary>
		/// <returns>A Sentence object.</returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder sb = new SentenceBuilder();
			// Fields 1 to 11 follow the command in field 0.
			sb.SetLength(12);	//There will be 12 fields in this Sentence

			sb.SetCommand("$GPRMC");

			sb.SetField(1, SentenceBuilder.BuildNmeaTime(m_dtUTC));
			sb.SetField(9, SentenceBuilder.BuildNmeaDate(m_dtUTC));

			sb.SetField(2, m_bValid ? "A" : "V");

			if(m_position != null)
			{
				// Latitude takes 4 integer digits and longitude 5, for ddmm against dddmm; the
				// meaning of the digit counts follows from BuildNmeaCoordinate.
				sb.SetField(3, SentenceBuilder.BuildNmeaCoordinate(m_position.Latitude, 4, 5));
				sb.SetField(4, m_position.Latitude < 0 ? "S" : "N");

				sb.SetField(5, SentenceBuilder.BuildNmeaCoordinate(m_position.Longitude, 5, 5));
				sb.SetField(6, m_position.Longitude < 0 ? "W" : "E");
			}

			if(m_velocity != null)
			{
				sb.SetField(7, SentenceBuilder.BuildNmeaDouble(
					m_velocity.GroundSpeedWithUnit(Privitix.Geo.SpeedUnits.Knots), 0, 3));
				sb.SetField(8, SentenceBuilder.BuildNmeaDouble(m_velocity.Heading, 0, 1));
			}

			if(m_bMagneticVariationUsed)
			{
				// The sign goes into the hemisphere field, so the number itself is written as an
				// absolute value.
				sb.SetField(10, SentenceBuilder.BuildNmeaDouble(Math.Abs(m_dblMagneticVariation), 3, 1));
				sb.SetField(11, m_dblMagneticVariation >= 0 ? "E" : "W");
			}

			return sb.ToSentence();
		}

		/// <summary>
		/// Parse a nmea sentence
		/// </summary>
		/// <param name="sentence">To parse</param>
		protected override void ParseSentence(Sentence sentence)
		{
			//Validate sentence
			if(sentence.GetCommand(3) != "RMC")
			{
				throw new NmeaFormatException("Not a RMC sentence");
			}

			//Parse it
			try
			{
				//$AVRMC has its fields shifted one step
				int iIndexAdjust = 0;
				// Every field index below is raised by one for this talker.
				if(sentence.GetCommand() == "$AVRMC")
					iIndexAdjust = 1;

				//Time
				string strDateField = sentence.GetField(iIndexAdjust+9);
				// An empty or zero date gives DateTime.MinValue without reading the time field.
				if(strDateField == null || strDateField == "" || strDateField == "000000")
				{
					m_dtUTC = DateTime.MinValue;
				}
				else
				{
					m_dtUTC = Parser.ParseNmeaDateTime(strDateField, sentence.GetField(iIndexAdjust+1));
				}
				m_bValid = (sentence.GetField(iIndexAdjust+2) == "A");

				//Latitude, Longitude, GroundSpeed and Heading
				double dblLatitude = Parser.ParseNmeaCoordinate(sentence.GetField(iIndexAdjust+3),
					sentence.GetField(iIndexAdjust+4));
				double dblLongitude = Parser.ParseNmeaCoordinate(sentence.GetField(iIndexAdjust+5),
					sentence.GetField(iIndexAdjust+6));
				double dblGroundSpeed = Parser.ParseNmeaDouble(sentence.GetField(iIndexAdjust+7));
				double dblHeading = Parser.ParseNmeaDouble(sentence.GetField(iIndexAdjust+8));

				string strMagneticVariation = sentence.GetField(iIndexAdjust+10);

				//See if it is set, and set if so
				try
				{
					// An unreadable variation keeps its current value and is still marked as used
					// if the field is not empty.
					m_dblMagneticVariation = Parser.ParseNmeaDouble(strMagneticVariation);
				}
				catch(Exception)
				{
				}

				if(strMagneticVariation != null && strMagneticVariation != "")
				{
					//Note that dblMagneticVariation is initialy set to 0
					m_bMagneticVariationUsed = true;
				}

				// West variation is stored as negative, which matches BuildSentence writing W for
				// negative values.
				if(sentence.GetField(iIndexAdjust+11) == "W")
				{
					m_dblMagneticVariation = -m_dblMagneticVariation;
				}

				//Create things to return
				m_position = new Privitix.Geo.Position(dblLongitude, dblLatitude, m_dblAltitude);
				m_velocity = new Privitix.Geo.Velocity(dblGroundSpeed,
					dblHeading, Privitix.Geo.SpeedUnits.Knots);
			}
			catch(Exception e)
			{
				// Every parse error is rethrown with the whole sentence text added to the message.
				throw new NmeaFormatException(e.Message + " " + sentence.ToString(), e);
			}
		}
	}
}
