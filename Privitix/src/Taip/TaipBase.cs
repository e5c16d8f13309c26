/*
 * Base for TAIP messages built on the NMEA base class, holding a vehicle ID, a track point and a
 * data age that subclasses fill through the protected setters.
 */
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Functional;

namespace Privitix.Taip
{
	public abstract class TaipBase : NmeaBase
	{
		private string m_strVehicleID	= null;
		private TrackPoint m_tp	= null;
		private TaipAgeOfData m_age = TaipAgeOfData.NotAvailable;

		protected TaipBase( string strVehicleID )
		{
			m_strVehicleID = strVehicleID;
		}

		protected TaipBase( TaipSentence sentence ) : base( sentence )
		{
		}
		
		public string VehicleID
		{
			get
			{
				// Objects built from a sentence get no ID in the constructor, so the first read
				// takes it from ToSentence() and keeps it.
				if( m_strVehicleID == null )
				{
					m_strVehicleID = ( (TaipSentence)ToSentence() ).VehicleID;
				}

				return m_strVehicleID;
			}
		}

		public virtual TrackPoint TrackPoint
		{
			get
			{
				return m_tp;
			}
		}
		
		protected void SetTrackPoint( TrackPoint tp )
		{
			m_tp = tp;
		}

		public virtual TaipAgeOfData Age
		{
			get
			{
				return m_age;
			}
		}

		protected void SetAge( TaipAgeOfData age )
		{
			m_age = age;
		}

		public TaipSentence TaipSentence
		{
			get
			{
				return (TaipSentence)ToSentence();
			}
		}
	}
}
