using System;
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// RedView position report "$RVRMC,ID,..." followed by the fields of an RMC sentence: time
	/// hhmmss.sss, status A or V, latitude ddmm.mmmm and N or S, longitude dddmm.mmmm and E or W,
	/// speed in knots, course and date ddmmyy.
	/// </summary>
	public class RedViewBase : NmeaBase
	{
		private TrackPoint m_tp = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		public RedViewBase(RedViewSentence sen)
			: base(sen)
		{
		}

		public static bool IsReport(RedViewSentence sen)
		{
			return sen != null && sen.GetField(0) == "$RVRMC" && sen.FieldCount >= 11;
		}

		public TrackPoint TrackPoint
		{
			get { return m_tp; }
		}

		public Dictionary<string, object> Status
		{
			get { return m_dicStatus; }
		}

		protected override Sentence BuildSentence()
		{
			throw new NotImplementedException("RedViewBase.BuildSentence() The method or operation is not implemented.");
		}

		protected override void ParseSentence(Sentence sentence)
		{
			RedViewSentence sen = sentence as RedViewSentence;
			if (!IsReport(sen))
				throw new FormatException(string.Format("Not a RedView report {0}", sentence));

			try
			{
				DateTime dtUtc = Parser.ParseNmeaDateTime(sen.GetField(10), sen.GetField(2));
				bool bValid = sen.GetField(3) == "A";
				double dLat = Parser.ParseNmeaCoordinate(sen.GetField(4), sen.GetField(5));
				double dLon = Parser.ParseNmeaCoordinate(sen.GetField(6), sen.GetField(7));
				double dSpeed = Parser.ParseNmeaDouble(sen.GetField(8));
				double dCourse = Parser.ParseNmeaDouble(sen.GetField(9));
				m_tp = new TrackPoint(new Position(dLon, dLat), new Velocity(dSpeed, dCourse, SpeedUnits.Knots), dtUtc, bValid);
			}
			catch (Exception e)
			{
				throw new FormatException(string.Format("Could not parse {0}", sentence), e);
			}
		}
	}
}
