using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.BelroVel
{
	/// <summary>
	/// A position message of the "*...#" dialect (see BelroVel2Parser).
	/// </summary>
	public class BelroVel2Base
	{
		private TrackPoint m_trackPoint = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		public BelroVel2Base(BelroVel2Sentence sentence)
		{
			try
			{
				// Field 11 is the date and field 3 the time.
				DateTime dtUtc = Parser.ParseNmeaDateTime(sentence.GetField(11), sentence.GetField(3));
				double dLat = Parser.ParseNmeaCoordinate(sentence.GetField(5), sentence.GetField(6));
				double dLon = Parser.ParseNmeaCoordinate(sentence.GetField(7), sentence.GetField(8));
				double dSpeed = Parser.ParseNmeaDouble(sentence.GetField(9));
				double dCourse = Parser.ParseNmeaDouble(sentence.GetField(10));
				// Position takes longitude first. Only "A" in field 4 marks the point as valid.
				m_trackPoint = new TrackPoint(new Position(dLon, dLat), new Velocity(dSpeed, dCourse, SpeedUnits.Knots),
					dtUtc, sentence.GetField(4) == "A");
			}
			catch (Exception ex)
			{
				// Any parse error surfaces as a FormatException carrying the sentence text, with
				// the cause kept as inner exception.
				throw new FormatException(string.Format("Could not parse {0}", sentence), ex);
			}
		}

		/// <summary>
		/// True when the sentence holds a position: time, A/V and the coordinates in fields 3 to 11.
		/// </summary>
		public static bool IsPosition(BelroVel2Sentence sentence)
		{
			// At least 12 fields are needed because the constructor reads field 11.
			if (sentence == null || sentence.FieldCount < 12)
				return false;
			string strValid = sentence.GetField(4);
			string strNS = sentence.GetField(6);
			string strEW = sentence.GetField(8);
			return (strValid == "A" || strValid == "V") && (strNS == "N" || strNS == "S") && (strEW == "E" || strEW == "W");
		}

		public TrackPoint TrackPoint
		{
			get { return m_trackPoint; }
		}

		public Dictionary<string, object> Status
		{
			get { return m_dicStatus; }
		}
	}
}
