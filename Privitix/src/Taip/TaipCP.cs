/*
 * Decodes a received CP sentence into a track point without velocity, plus a source code and an
 * age; building such a sentence is not supported.
 */
using System;
using Privitix.Geo;
using Privitix.Nmea;

namespace Privitix.Taip
{
	public class TaipCP : TaipBase
	{
		public TaipCP(TaipSentence sentence)
			: base(sentence)
		{
		}

		/// <summary>
		/// Matches only the two-character command returned by GetCommand(2); a null sentence gives
		/// false.
		/// </summary>
		public static bool IsCP(TaipSentence sentence)
		{
			return (sentence != null ? sentence.GetCommand(2) == "CP" : false);
		}

		private TaipSource m_source = TaipSource.Unknown;

		public TaipSource Source
		{
			get { return m_source; }
		}

		#region TaipBase Members

		protected override Privitix.Nmea.Sentence BuildSentence()
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Field 1 is fixed-width: characters 0-4 hold seconds of day, 5-11 latitude (a sign plus
		/// digits, four decimals), 12-19 longitude, 20 the source and 21 the age. The point is
		/// flagged fresh only when the age is Fresh.
		/// </summary>
		protected override void ParseSentence(Sentence sentence)
		{
			TaipSentence taipsentence = sentence as TaipSentence;

			if (taipsentence.GetCommand() != "RCP")
				throw new TaipFormatException("Not a RCP sentence");
			try
			{
				string strField = taipsentence.GetField(1);

				string strSubField = null;

				strSubField = strField.Substring(0, 5);
				DateTime dtUTC = TaipParser.ParseTaipTimeOfDay(strSubField);

				strSubField = strField.Substring(5, 7);
				double dblLatitude = TaipParser.ParseTaipDouble(strSubField, 4);

				strSubField = strField.Substring(12, 8);
				double dblLongitude = TaipParser.ParseTaipDouble(strSubField, 4);

				Position position = new Position(dblLongitude, dblLatitude);

				m_source = (TaipSource)TaipParser.ParseTaipInt(strField.Substring(20, 1));

				SetAge((TaipAgeOfData)TaipParser.ParseTaipInt(strField.Substring(21, 1)));

				SetTrackPoint(new TrackPoint(position, null, dtUTC, this.Age == TaipAgeOfData.Fresh));
			}
			catch (Exception ex)
			{
				// Any parse or substring failure, including a field that is too short, is rethrown
				// as TaipFormatException carrying the whole sentence.
				throw new TaipFormatException(String.Format("Format error: {0}", sentence), ex);
			}
		}

		#endregion
	}
}
