/*
 * Decodes a received TK sentence into a track point with altitude and velocity; only data fields
 * starting with 'P' are decoded, and any other field leaves the track point unset.
 */
using System;
using Privitix.Geo;

namespace Privitix.Taip
{
	public class TaipTK : TaipBase
	{
		public TaipTK(TaipSentence sentence)
			: base(sentence)
		{
		}

		public static bool IsTK(TaipSentence sentence)
		{
			return (sentence != null ? sentence.GetCommand(2) == "TK" : false);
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

		protected override void ParseSentence(Privitix.Nmea.Sentence sentence)
		{
			TaipSentence taipsentence = sentence as TaipSentence;

			if (taipsentence.GetCommand() != "RTK")
				throw new TaipFormatException("Not a RTK sentence");

			try
			{
				string strField = taipsentence.GetField(1);

				string strSubField = null;

				strSubField = strField.Substring(0, 1);
				if (strSubField == "P")
				{
					// The time is a week count at 10-13 plus seconds at 14-19, with no separate
					// day field; for example, week 1 and 90000 seconds gives 8 days and 1 hour
					// after the Sunday start.
					strSubField = strField.Substring(10, 4);
					int iWeek = TaipParser.ParseTaipInt(strSubField);

					strSubField = strField.Substring(14, 6);
					int iTimeOfDay = TaipParser.ParseTaipInt(strSubField);

					DateTime dtSundayStart = new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);

					DateTime dtUTC = dtSundayStart + new TimeSpan(iWeek * 7, 0, 0, iTimeOfDay);

					strSubField = strField.Substring(22, 1);
					// A '0' at position 22 means Fresh; any other character counts as Old.
					SetAge((strSubField == "0") ? TaipAgeOfData.Fresh : TaipAgeOfData.Old);

					// Latitude at 32-41 and longitude at 42-52 have seven decimals; altitude at
					// 53-58, speed at 59-61 and heading at 62-64 are whole numbers.
					strSubField = strField.Substring(32, 10);
					double dblLatitude = TaipParser.ParseTaipDouble(strSubField, 7);

					strSubField = strField.Substring(42, 11);
					double dblLongitude = TaipParser.ParseTaipDouble(strSubField, 7);

					strSubField = strField.Substring(53, 6);
					double dblAltitude = TaipParser.ParseTaipInt(strSubField);

					strSubField = strField.Substring(59, 3);
					double dblSpeed = TaipParser.ParseTaipInt(strSubField);

					strSubField = strField.Substring(62, 3);
					double dblHeading = TaipParser.ParseTaipInt(strSubField);

					// Altitude is multiplied by 0.3048 to convert feet to metres, and speed is in
					// miles per hour.
					SetTrackPoint(new TrackPoint(new Position(dblLongitude, dblLatitude, dblAltitude * 0.3048),
						new Velocity(dblSpeed, dblHeading, SpeedUnits.Mph), dtUTC, this.Age == TaipAgeOfData.Fresh));
				}
			}
			catch (Exception ex)
			{
				throw new TaipFormatException(String.Format("Format error: {0}", sentence), ex);
			}

		}

		#endregion
	}
}
