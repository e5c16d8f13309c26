using System;
using System.Collections.Generic;
using Privitix.Geo;

namespace WelmeRel.Concox
{
	/// <summary>
	/// Base of the reports of the GT frames (0x78 0x78): the constructor parses the package, and a
	/// report gives the IMEI (login), a track point and named status values.
	/// </summary>
	public abstract class ConcoxGTBase
	{
		private string m_strIMEI = null;
		private TrackPoint m_tp = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		protected ConcoxGTBase(ConcoxGTPackage package)
		{
			Parse(package);
		}

		protected abstract void Parse(ConcoxGTPackage package);

		public string IMEI
		{
			get { return m_strIMEI; }
		}

		protected void SetIMEI(string strIMEI)
		{
			m_strIMEI = strIMEI;
		}

		public TrackPoint TrackPoint
		{
			get { return m_tp; }
		}

		protected void SetTrackPoint(TrackPoint tp)
		{
			m_tp = tp;
		}

		public Dictionary<string, object> Status
		{
			get { return m_dicStatus; }
		}

		/// <summary>
		/// A later value of the same name replaces the earlier one.
		/// </summary>
		protected void AddStatus(string strName, object oValue)
		{
			m_dicStatus[strName] = oValue;
		}

		/// <summary>
		/// Reads the date (byte 4) and the GPS block (from byte 10) and sets the track point and
		/// "SatelliteCount". The GPS block is: length (high nibble) and satellites (low nibble),
		/// latitude and longitude in 1/1800000 degree, speed in km/h, then course and flags (0x10
		/// positioned, 0x08 west, 0x04 north in the first byte; the low 10 bits the course).
		/// Returns the length of the GPS block, so the caller finds the data after it at 10 plus
		/// that length.
		/// </summary>
		protected int ParseGpsInfo(ConcoxGTPackage package)
		{
			byte[] buffer = package.Data;

			DateTime dtUTC = ConcoxParser.ParseDateTime(buffer, 4);

			int nGpsLength = buffer[10] >> 4;
			AddStatus("SatelliteCount", (double)(buffer[10] & 0x0F));

			double dLatitude = ConcoxParser.ParseInt32(buffer, 11) / 1800000.0;
			double dLongitude = ConcoxParser.ParseInt32(buffer, 15) / 1800000.0;
			double dSpeed = buffer[19];
			int nCourseStatus = ConcoxParser.ParseUInt16(buffer, 20);
			double dHeading = nCourseStatus & 0x3FF;
			bool bValid = (buffer[20] & 0x10) != 0;
			if ((buffer[20] & 0x04) == 0)
			{
				dLatitude = -dLatitude;
			}
			if ((buffer[20] & 0x08) != 0)
			{
				dLongitude = -dLongitude;
			}

			SetTrackPoint(new TrackPoint(new Position(dLongitude, dLatitude), new Velocity(dSpeed, dHeading, SpeedUnits.Kph), dtUTC, bValid));

			return nGpsLength;
		}
	}
}
