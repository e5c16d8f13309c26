/*
 * Decodes a received GP sentence into a track point with velocity. Unlike the other decoders, it
 * slices the full sentence text and uses the NMEA parsing helpers instead of reading field 1.
 */
using System;
using Privitix.Geo;

namespace Privitix.Taip
{
	public class TaipGP : TaipBase
	{
		public TaipGP(TaipSentence sentence)
			: base(sentence)
		{
		}

		public static bool IsGP(TaipSentence sentence)
		{
			return (sentence != null ? sentence.GetCommand(2) == "GP" : false);
		}

		#region TaipBase Members

		protected override Privitix.Nmea.Sentence BuildSentence()
		{
			throw new NotImplementedException("taipGP.BuildSentence() not implemented");
		}

		protected override void ParseSentence(Privitix.Nmea.Sentence sentence)
		{
			TaipSentence taipsentence = sentence as TaipSentence;

			if (taipsentence.GetCommand() != "RGP")
				throw new TaipFormatException("Not a RGP sentence");
			try
			{
				// Offsets index the whole sentence string. Two six-character pieces at 4-9 and
				// 10-15 go to ParseNmeaDateTime, characters 16 and 26 are signs mapped to N/S and
				// E/W, 17-25 is latitude, 27-36 longitude, 37-39 speed, 40-42 heading and 43 age.
				string strAll = sentence.ToString();
				DateTime dtUTC = Privitix.Nmea.Parser.ParseNmeaDateTime(strAll.Substring(4, 6), strAll.Substring(10, 6));
				double dblLatitude = Privitix.Nmea.Parser.ParseNmeaCoordinate(strAll.Substring(17, 9), strAll.Substring(16, 1) == "+" ? "N" : "S");
				double dblLongitude = Privitix.Nmea.Parser.ParseNmeaCoordinate(strAll.Substring(27, 10), strAll.Substring(26, 1) == "+" ? "E" : "W");
				double dblSpeed = Privitix.Nmea.Parser.ParseNmeaDouble(strAll.Substring(37, 3));
				double dblHeading = Privitix.Nmea.Parser.ParseNmeaDouble(strAll.Substring(40, 3));
				// Only the age character "2" marks the position as fresh.
				bool bFreshPosition = (strAll.Substring(43, 1) == "2");

				// Speed is passed in kilometres per hour here, not miles per hour.
				SetTrackPoint(new TrackPoint(new Position(dblLongitude, dblLatitude), new Velocity(dblSpeed, dblHeading, SpeedUnits.Kph), dtUTC, bFreshPosition));
			}
			catch (Exception ex)
			{
				throw new TaipFormatException(String.Format("Format error: {0}", sentence), ex);
			}
		}

		#endregion
	}
}
