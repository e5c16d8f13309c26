/*
 * Represents the $FRPOS position report: latitude and longitude with hemisphere letters, altitude,
 * speed in knots, heading, UTC date and time, and a username in fields 1 to 10. It can be built
 * from a Position and Velocity, a TrackPoint or an RMC, or parsed from a received sentence.
 */
namespace Privitix.Nmea
{
	using System;
	using Privitix.Geo;

	public class FRPOS : NmeaBase
	{
		private DateTime						m_dtUTC;

		private Privitix.Geo.Position			m_position		= null;

		private Privitix.Geo.Velocity			m_velocity		= null;

		/// <summary>
		/// This field has no access modifier, so it is private. It is filled on the first
		/// TrackPoint read and then kept.
		/// </summary>
		Privitix.Geo.TrackPoint					m_trackPoint	= null;

		private string							m_strUsername	= null;

		/// <summary>Constructor</summary>
		/// <param name="sentence">Sentence to parse</param>
		public FRPOS(Sentence sentence) : base(sentence)
		{
		}

		/// <summary>Constructor</summary>
		/// <param name="position">Position</param>
		/// <param name="velocity">Velocity</param>
		/// <param name="dtUTC">UTC</param>
		/// <param name="strUsername">Username</param>
		public FRPOS(Privitix.Geo.Position position, Privitix.Geo.Velocity velocity, DateTime dtUTC, string strUsername)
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
		public FRPOS(Privitix.Geo.TrackPoint tp, string strUsername)
		{
			m_position = tp!=null?tp.Position:null;
			m_velocity = tp!=null?tp.Velocity:null;
			// A null track point leaves position and velocity null and the time at
			// default(DateTime).
			m_dtUTC = tp!=null?tp.UTC:m_dtUTC;
			m_strUsername = strUsername;
		}


		/// <summary>
		/// rmc must be non-null, because it is dereferenced without a check.
		/// </summary>
		public FRPOS(Privitix.Nmea.RMC rmc, string strUsername)
		{
			m_position = rmc.Position;
			m_velocity = rmc.Velocity;
			m_dtUTC = rmc.UTC;
			m_strUsername = strUsername;
		}

		public static bool IsFRPOS(Sentence sentence)
		{
			// This matches GetCommand(5) against "FRPOS" rather than comparing GetCommand() with
			// "$FRPOS".
			return sentence != null && sentence.GetCommand(5) == "FRPOS";
		}
		
		public Privitix.Geo.Position Position
		{
			get { return m_position; }
		}
		
		public Privitix.Geo.Velocity Velocity
		{
			get {	return m_velocity;	}
		}

		public DateTime UTC
		{
			get {	return m_dtUTC;	}
		}

		public Privitix.Geo.TrackPoint TrackPoint
		{
			get
			{
				if ( m_trackPoint == null )
				{
					m_trackPoint = new Privitix.Geo.TrackPoint ( Position , Velocity , UTC );
				}
				return m_trackPoint;
			}
		}

		public string Username
		{
			get {	return m_strUsername;	}
		}

		protected override Sentence BuildSentence()
		{
			SentenceBuilder sb = new SentenceBuilder ();

			sb.SetLength ( 10 );
			sb.SetCommand ( "$FRPOS" );
			// Fields 1 to 5 are written only when a position is present, and fields 6 to 7 only
			// when a velocity is present. Date, time and username are written in every case.
			if(m_position != null)
			{
				sb.SetField ( 1, SentenceBuilder.BuildNmeaCoordinate( m_position.Latitude, 4, 5 ) );
				// Zero latitude counts as north, and zero longitude counts as east.
				sb.SetField ( 2, (m_position.Latitude < 0)?"S":"N" );
				sb.SetField ( 3, SentenceBuilder.BuildNmeaCoordinate( m_position.Longitude, 5, 5 ) );
				sb.SetField ( 4, (m_position.Longitude<0)?"W":"E" );
				sb.SetField ( 5, SentenceBuilder.BuildNmeaDouble ( m_position.Altitude, 0, 1 ) );
			}
			if(m_velocity != null)
			{
				// GroundSpeedWithUnit converts the stored speed to knots: a Velocity made with 10
				// m/s yields 10 * 1.943844492, about 19.44.
				sb.SetField ( 6, SentenceBuilder.BuildNmeaDouble ( m_velocity.GroundSpeedWithUnit(Privitix.Geo.SpeedUnits.Knots), 0, 3 ) );
				sb.SetField ( 7, SentenceBuilder.BuildNmeaDouble ( m_velocity.Heading, 0, 1 ) );
			}
			sb.SetField ( 8, SentenceBuilder.BuildNmeaDate ( m_dtUTC ) );
			sb.SetField ( 9, SentenceBuilder.BuildNmeaTime ( m_dtUTC ) );

			sb.SetField ( 10, m_strUsername );

			return sb.ToSentence ();
		}

		protected override void ParseSentence(Sentence sentence)
		{
			if(sentence.GetCommand(5) != "FRPOS")
			{
				throw new Privitix.Nmea.NmeaFormatException("Not a FRPOS sentence");
			}

			// Any parse failure is rethrown as an NmeaFormatException with the sentence text
			// appended. The command check above lies outside this try.
			try
			{
				double	dblLat		= Parser.ParseNmeaCoordinate( sentence.GetField(1), sentence.GetField(2) );
				double	dblLon		= Parser.ParseNmeaCoordinate( sentence.GetField(3), sentence.GetField(4) );
				double	dblAlt		= Parser.ParseNmeaDouble( sentence.GetField(5) );
				// Position takes longitude before latitude.
				m_position = new Privitix.Geo.Position ( dblLon, dblLat, dblAlt );
				double	dblSpeed	= Parser.ParseNmeaDouble ( sentence.GetField(6) );
				double	dblHead		= Parser.ParseNmeaDouble ( sentence.GetField (7) );
				// Giving Knots as the unit makes GroundSpeed return m/s again: 19.44 / 1.943844492
				// is about 10.
				m_velocity = new Privitix.Geo.Velocity ( dblSpeed, dblHead, Privitix.Geo.SpeedUnits.Knots );
				m_dtUTC		= Parser.ParseNmeaDateTime ( sentence.GetField ( 8 ), sentence.GetField ( 9 ) );
				m_strUsername		= sentence.GetField ( 10 );
			}
			catch ( Exception e )
			{
				throw new Privitix.Nmea.NmeaFormatException( e.Message + " " + sentence );
			}
		}
	}
}
