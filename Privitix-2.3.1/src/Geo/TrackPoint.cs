/*
 * Bundles a position, a velocity and a UTC time into one track point, with a validity flag and an
 * optional numeric ID. Every constructor goes through SetTrackPoint, which forces the flag to
 * false when the position is missing or lies at exactly 0,0. IsNullOrEmpty applies the same test
 * from outside. Equality compares position, velocity, time and validity, and the hash uses only
 * time and validity, so equal points hash alike. WriteXml emits a TrackPoint element holding the
 * nested position and velocity XML, when present, and a timestamp; ReadXml throws.
 */
namespace Privitix.Geo
{
	using System;
	using System.Xml;
	using Privitix.Serialization;
	using System.Xml.Serialization;
	using System.Xml.Schema;

	/// <summary>
	/// TrackPoint is a combination of position, velocity and utc
	/// </summary>
	[Serialize("trackPoint")]
	public class TrackPoint : IXmlSerializable
	{
		private DateTime	m_utc;
		private Position	m_position		= null;
		private Velocity	m_velocity		= null;
		private bool		m_bValid		= true;

		/// <summary>
		/// The ID stays 0 unless the five-argument constructor is used, and it plays no part in
		/// Equals, hashing or the XML output.
		/// </summary>
		private long		m_longID		= 0;

		/// <summary>Constructor</summary>
		/// <param name="position">Position</param>
		/// <param name="velocity">Velocity</param>
		/// <param name="utc">DateTime in UTC time</param>
		/// <param name="bValid">True if valid</param>
		/// <param name="longID">ID</param>
		public TrackPoint(Privitix.Geo.Position position, Privitix.Geo.Velocity velocity, DateTime utc, bool bValid, long longID)
		{
			SetTrackPoint ( position, velocity, utc, bValid );

			m_longID = longID;
		}

		/// <summary>Constructor</summary>
		/// <param name="position">Position</param>
		/// <param name="velocity">Velocity</param>
		/// <param name="utc">DateTime in UTC time</param>
		/// <param name="bValid">True if valid</param>
		public TrackPoint(Privitix.Geo.Position position, Privitix.Geo.Velocity velocity, DateTime utc, bool bValid)
		{
			SetTrackPoint ( position, velocity, utc, bValid );
		}

		/// <summary>Constructor</summary>
		/// <param name="position">Position</param>
		/// <param name="velocity">Velocity</param>
		/// <param name="utc">DateTime in UTC time</param>
		public TrackPoint(Privitix.Geo.Position position, Privitix.Geo.Velocity velocity, DateTime utc) : this ( position, velocity, utc, true )
		{
		}

		/// <summary>Constructor for serializable attributes</summary>
		protected TrackPoint()
		{
		}

		protected void SetTrackPoint(Privitix.Geo.Position position, Privitix.Geo.Velocity velocity, DateTime utc, bool bValid)
		{
			m_position = position;
			m_velocity = velocity;
			m_utc = utc;
			m_bValid = bValid;

			// Because && binds tighter than ||, this reads as null, or both latitude and longitude
			// zero, so a point at 0,5 stays valid. A bValid of true passed by the caller is
			// overridden here.
			if(m_position == null || m_position.Latitude == 0.0 && m_position.Longitude == 0.0)
			{
				m_bValid = false;
			}
		}

		protected void SetTrackPoint(Privitix.Geo.Position position, Privitix.Geo.Velocity velocity, DateTime utc)
		{
			SetTrackPoint ( position, velocity, utc, true );
		}

		public static bool IsNullOrEmpty(TrackPoint tp)
		{
			return (tp == null || tp.Position == null || tp.Position.Latitude == 0.0 && tp.Position.Longitude == 0.0);
		}

		[Serialize(Name="pos")]
		public Privitix.Geo.Position Position
		{
			get {	return m_position;	}
		}

		[Serialize(Name="vel")]
		public Privitix.Geo.Velocity Velocity
		{
			get { return m_velocity; }
		}

		[Serialize("utc")]
		public DateTime UTC
		{
			get { return m_utc; }
		}

		[Serialize]
		public bool Valid
		{
			get { return m_bValid; }
		}

		public long ID
		{
			get { return m_longID; }
		}

		public override string ToString()
		{
			return (Valid?"":" Invalid ")					+
				"(" + (m_position!=null?m_position.ToString():"null")	+ ") ("
				+ (m_velocity!=null?m_velocity.ToString():"null")		+ ") ("
				+ m_utc.ToString() + ")"					;
		}

		public override bool Equals(object obj)
		{
			bool bRet = false;
			// A non-TrackPoint argument makes this cast throw, while a null argument falls through
			// and gives false.
			TrackPoint tp = (TrackPoint)obj;

			if(tp != null)
			{
				// object.Equals treats two null positions, or two null velocities, as equal.
				bRet = object.Equals(tp.Position, Position);
				bRet = bRet && object.Equals(tp.Velocity, Velocity);
				bRet = bRet && tp.UTC.Equals(UTC) && Valid == tp.Valid;
			}

			return bRet;
		}

		public override int GetHashCode()
		{
			return m_utc.GetHashCode () ^ m_bValid.GetHashCode ();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("TrackPoint");
			if (Position != null)
				Position.WriteXml(writer);
			if (Velocity != null)
				Velocity.WriteXml(writer);
			writer.WriteStartElement("TimeStamp");
			// The "u" pattern with invariant info gives a culture-independent sortable string
			// ending in Z. It does no time zone conversion, so m_utc must already hold UTC.
			writer.WriteValue(UTC.ToString("u", System.Globalization.DateTimeFormatInfo.InvariantInfo));
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		public void ReadXml(XmlReader reader)
		{
			throw new Exception( "ReadXml is not implemented." );
		}

		public XmlSchema GetSchema()
		{
			return null;
		}
	}
}
