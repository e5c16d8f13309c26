/*
 * Decodes a received LN sentence, which carries altitude, heading, speed and a variable number of
 * digital input entries, into a track point plus a source and an age.
 */
using System;
using Privitix.Geo;
using Privitix.Nmea;

namespace Privitix.Taip
{
	public class TaipLN : TaipBase
	{
		public static bool IsLN(TaipSentence sentence)
		{
			return (sentence != null ? sentence.GetCommand(2) == "LN" : false);
		}

		private TaipSource m_source = TaipSource.Unknown;

		public TaipSource Source
		{
			get { return m_source; }
		}

		public TaipLN(TaipSentence sentence)
			: base(sentence)
		{
		}

		#region TaipBase Members

		protected override Privitix.Nmea.Sentence BuildSentence()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		protected override void ParseSentence(Sentence sentence)
		{
			TaipSentence taipsentence = sentence as TaipSentence;

			if (taipsentence.GetCommand() != "RLN")
				throw new TaipFormatException("Not a RLN sentence");
			try
			{
				string strField = taipsentence.GetField(1);

				string strSubField = null;

				// A time field of "00000" short-circuits to a track point at 0,0 with
				// DateTime.MinValue and sets neither source nor age.
				if (strField.Substring(0, 5) == "00000")
				{
					SetTrackPoint(new TrackPoint(new Position(0, 0), null, DateTime.MinValue));
				}
				else
				{
					strSubField = strField.Substring(0, 5);
					DateTime dtUTC = TaipParser.ParseTaipTimeOfDay(strSubField);

					// Offsets 5-7 are skipped; longitude at 8-17 and latitude at 18-28 have seven
					// decimals, and altitude at 29-37 has two.
					strSubField = strField.Substring(8, 10);
					double dblLongitude = TaipParser.ParseTaipDouble(strSubField, 7);

					strSubField = strField.Substring(18, 11);
					double dblLatitude = TaipParser.ParseTaipDouble(strSubField, 7);

					strSubField = strField.Substring(29, 9);
					double dblAltitude = TaipParser.ParseTaipDouble(strSubField, 2);

					strSubField = strField.Substring(38, 4);
					// Heading has no sign character and one decimal, so "1234" gives 123.4.
					double dblHeading = TaipParser.ParseTaipDouble(strSubField, 1, true);

					strSubField = strField.Substring(42, 5);
					double dblSpeed = TaipParser.ParseTaipDouble(strSubField, 1);

					strSubField = strField.Substring(47, 4);
					double dblVrate = TaipParser.ParseTaipDouble(strSubField, 1, true);

					strSubField = strField.Substring(51, 2);
					int iDigitalInputStatusCount = TaipParser.ParseTaipInt(strSubField);


					// Each digital input entry takes four characters, so source and age shift by 4
					// per entry; with a count of 2, source is at 71 and age at 72.
					m_source = (TaipSource)TaipParser.ParseTaipInt(strField.Substring(63 + iDigitalInputStatusCount * 4, 1));

					SetAge((TaipAgeOfData)TaipParser.ParseTaipInt(strField.Substring(64 + iDigitalInputStatusCount * 4, 1)));

					// Altitude is given in feet and speed in miles per hour.
					SetTrackPoint(new TrackPoint(new Position(dblLatitude, dblLongitude, dblAltitude, DistanceUnits.Foot),
						new Velocity(dblSpeed, dblHeading, SpeedUnits.Mph), dtUTC, (Age == TaipAgeOfData.Fresh)));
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
