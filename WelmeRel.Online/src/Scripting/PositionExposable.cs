/*
 * Script view of a geographic position with longitude, latitude and altitude, plus two distance
 * overloads. Both overloads delegate to Position.Distance. One reads the other wrapper's private
 * position directly. The other builds a Position from longitude, then latitude.
 */
using Privitix.Geo;

namespace WelmeRel.Online.Scripting
{
	public class PositionExposable : Exposable
	{
    	private Position m_position = null;

		public PositionExposable(Position position)
		{
			m_position = position;
		}

		[EditorDescription("Longitude in decimal degrees.")]
		public double longitude
		{
			get
			{
				return m_position.Longitude;
			}
		}

		[EditorDescription("Latitude in decimal degrees.")]
		public double latitude
		{
			get
			{
				return m_position.Latitude;
			}
		}
	
		[EditorDescription("Altitude in meters.")]
		public double altitude
		{
			get
			{
				return m_position.Altitude;
			}
		}

		[EditorDescription("Returns great circle distance in meters to specified position.")]
		public double distance(PositionExposable position)
		{
			// Passing null for position throws when its field is read.
			return m_position.Distance(position.m_position);
		}

		[EditorDescription("Returns great circle distance in meters to position specified by arguments.")]
		public double distance(double longitude, double latitude)
		{
			// The argument order is longitude, then latitude, matching the Position constructor.
			return m_position.Distance(new Position(longitude, latitude));
		}
	}
}
