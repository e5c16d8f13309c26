using System;
using System.Collections.Generic;
using Privitix.Geo;

namespace WelmeRel.Concox
{
	/// <summary>
	/// GT02 position report (protocol 0x10): date (byte 16, year from 2000), latitude and longitude
	/// in 1/1800000 degree, speed in km/h, course, 3 reserved bytes, then 4 flag bytes (bit 0
	/// positioned, bit 1 north, bit 2 east). The GT02 models declare no status fields, so Status
	/// stays empty.
	/// </summary>
	public class ConcoxGT02Base
	{
		private TrackPoint m_tp = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		public ConcoxGT02Base(ConcoxGT02Package package)
		{
			Parse(package);
		}

		public static bool IsReport(ConcoxGT02Package package)
		{
			return (package == null) ? false : 0x10 == package.ProtocolNumber;
		}

		public TrackPoint TrackPoint
		{
			get { return m_tp; }
		}

		public Dictionary<string, object> Status
		{
			get { return m_dicStatus; }
		}

		protected virtual void Parse(ConcoxGT02Package package)
		{
			try
			{
				byte[] buffer = package.Data;
				int startIndex = 16;

				DateTime dtUTC = ConcoxParser.ParseDateTime(buffer, startIndex);
				startIndex += 6;
				double dLatitude = ((uint)ConcoxParser.ParseInt32(buffer, startIndex)) / 1800000.0;
				startIndex += 4;
				double dLongitude = ((uint)ConcoxParser.ParseInt32(buffer, startIndex)) / 1800000.0;
				startIndex += 4;
				double dSpeed = buffer[startIndex++];
				double dHeading = ConcoxParser.ParseUInt16(buffer, startIndex);
				startIndex += 2;
				startIndex += 3; // Reserved
				int nFlags = ConcoxParser.ParseInt32(buffer, startIndex);

				bool bValid = (nFlags & 0x01) != 0;
				if ((nFlags & 0x02) == 0)
				{
					dLatitude = -dLatitude;
				}
				if ((nFlags & 0x04) == 0)
				{
					dLongitude = -dLongitude;
				}

				m_tp = new TrackPoint(new Position(dLongitude, dLatitude), new Velocity(dSpeed, dHeading, SpeedUnits.Kph), dtUTC, bValid);
			}
			catch (Exception e)
			{
				throw new FormatException("Could not parse data", e);
			}
		}
	}
}
