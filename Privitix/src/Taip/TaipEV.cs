/*
 * Decodes a received EV sentence into an event code, a track point with velocity, a source and an
 * age. The time is rebuilt from a week number, a day and seconds, counted from the Sunday start
 * built in the code.
 */
using System;
using Privitix.Geo;
using Privitix.Nmea;

namespace Privitix.Taip
{
	public class TaipEV : TaipBase
	{
		public TaipEV(TaipSentence sentence)
			: base(sentence)
		{
		}

		/// <summary>
		/// Matches only the two-character command; a null sentence gives false.
		/// </summary>
		public static bool IsEV(TaipSentence sentence)
		{
			return (sentence != null ? sentence.GetCommand(2) == "EV" : false);
		}

		private int m_iEventCode = 0;
		public int EventCode
		{
			get { return m_iEventCode; }
		}

		private TaipSource m_source = TaipSource.Unknown;

		public TaipSource Source
		{
			get { return m_source; }
		}

		#region TaipBase Members

		protected override Privitix.Nmea.Sentence BuildSentence()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		protected override void ParseSentence(Sentence sentence)
		{
			TaipSentence taipsentence = sentence as TaipSentence;

			if (taipsentence.GetCommand() != "REV")
				throw new TaipFormatException("Not a REV sentence");
			try
			{
				string strField = taipsentence.GetField(1);

				string strSubField = null;

				// Field 1 layout: 0-1 event code, 2-5 week, 6 day, 7-11 seconds into the day,
				// 12-19 latitude, 20-28 longitude, 29-31 speed, 32-34 heading, 35 source, 36 age.
				strSubField = strField.Substring(0, 2);
				m_iEventCode = TaipParser.ParseTaipInt(strSubField);

				strSubField = strField.Substring(2, 4);
				int iWeek = TaipParser.ParseTaipInt(strSubField);

				strSubField = strField.Substring(6, 1);
				int iDay = TaipParser.ParseTaipInt(strSubField);

				strSubField = strField.Substring(7, 5);
				int iTimeOfDay = TaipParser.ParseTaipInt(strSubField);

				DateTime dtSundayStart = new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);

				// Days equal week*7 + day, and the seconds are added on top; for example, week 2,
				// day 3 and 3600 seconds gives 17 days and one hour after the Sunday start.
				DateTime dtUTC = dtSundayStart + new TimeSpan(iWeek * 7 + iDay, 0, 0, iTimeOfDay);

				strSubField = strField.Substring(12, 8);
				double dblLatitude = TaipParser.ParseTaipDouble(strSubField, 5);

				strSubField = strField.Substring(20, 9);
				double dblLongitude = TaipParser.ParseTaipDouble(strSubField, 5);

				Position position = new Position(dblLongitude, dblLatitude);

				// Speed and heading are parsed as whole numbers, and speed is in miles per hour.
				Velocity velocity = new Velocity(
					TaipParser.ParseTaipInt(strField.Substring(29, 3)),
					TaipParser.ParseTaipInt(strField.Substring(32, 3)),
					SpeedUnits.Mph);

				m_source = (TaipSource)TaipParser.ParseTaipInt(strField.Substring(35, 1));

				SetAge((TaipAgeOfData)TaipParser.ParseTaipInt(strField.Substring(36, 1)));

				SetTrackPoint(new TrackPoint(position, velocity, dtUTC, this.Age == TaipAgeOfData.Fresh));
			}
			catch (Exception ex)
			{
				throw new TaipFormatException(String.Format("Format error: {0}", sentence), ex);
			}
		}

		#endregion
	}
}
