/*
 * Converts in both directions between Taip PV sentences and a track point: it parses a received
 * RPV sentence, and builds an RPV sentence from a position, velocity, UTC time, source, age and
 * vehicle ID. The parser reads a 30-character data field in the same field order the builder
 * writes, and the vehicle ID travels as a separate tag field.
 */
using System;
using System.Text;
using Privitix.Geo;
using Privitix.Nmea;

namespace Privitix.Taip
{
	public class TaipPV : TaipBase
	{
		public TaipPV(TaipSentence sentence)
			: base(sentence)
		{
		}

		/// <summary>
		/// Defaults the source to GPS2D and the age to Fresh.
		/// </summary>
		public TaipPV(Position pos, Velocity vel, DateTime dtUTC, string strVehicleID)
			: this(pos, vel, dtUTC, TaipSource.GPS2D, TaipAgeOfData.Fresh, strVehicleID)
		{
		}

		public TaipPV(Position pos, Velocity vel, DateTime dtUTC, TaipSource source, TaipAgeOfData age, string strVehicleID)
			: base(strVehicleID)
		{
			// The track point is marked fresh only when the age is Fresh.
			SetTrackPoint(new TrackPoint(pos, vel, dtUTC, age == TaipAgeOfData.Fresh));
			SetAge(age);
			m_source = source;
		}

		public static bool IsPV(TaipSentence sentence)
		{
			bool bRet = false;

			if (sentence != null)
			{
				byte[] byteSentence = sentence.ToByteArray();

				foreach (byte b in byteSentence)
				{
					// A PV command alone is not enough to match: the sentence bytes must also
					// contain a '+' or '-' somewhere.
					if (b == (byte)'+' ||
						b == (byte)'-')
					{
						bRet = true;
						break;
					}
				}
			}

			return bRet && (sentence != null ? sentence.GetCommand(2) == "PV" : false);
		}

		public TaipSource Source
		{ get { return m_source; } }

		private TaipSource m_source = TaipSource.Unknown;

		/// <summary>
		/// Field order matches ParseSentence: time, latitude, longitude, speed converted to miles
		/// per hour with no decimals, heading, source and age, with the vehicle ID set as field 2.
		/// The track point must have a velocity.
		/// </summary>
		protected override Sentence BuildSentence()
		{
			TaipBuilder builder = new TaipBuilder();
			builder.SetCommand("RPV");
			StringBuilder sbField = new StringBuilder();

			sbField.Append(
				TaipBuilder.BuildTaipTimeOfDay(this.TrackPoint.UTC));
			sbField.Append(
				TaipBuilder.BuildTaipPosition(this.TrackPoint.Position));
			sbField.Append(
				SentenceBuilder.BuildNmeaDouble(this.TrackPoint.Velocity.GroundSpeedWithUnit(SpeedUnits.Mph), 3, 0));
			sbField.Append(
				SentenceBuilder.BuildNmeaDouble(this.TrackPoint.Velocity.Heading, 3, 0));
			sbField.Append(
				SentenceBuilder.BuildNmeaInt((int)this.Source, 1));
			sbField.Append(
				SentenceBuilder.BuildNmeaInt((int)this.Age, 1));
			builder.SetDataField(sbField.ToString());

			builder.SetVehicleID(VehicleID);

			return builder.ToSentence();
		}

		protected override void ParseSentence(Sentence sentence)
		{
			TaipSentence taipsentence = sentence as TaipSentence;

			if (taipsentence.GetCommand() != "RPV")
				throw new TaipFormatException("Not a RPV sentence");
			try
			{
				string strField = taipsentence.GetField(1);
				string strSubField = null;

				strSubField = strField.Substring(0, 5);
				DateTime dtUTC = TaipParser.ParseTaipTimeOfDay(strSubField);

				// Latitude at 5-12 has five decimals, so "+4512345" gives 45.12345; longitude is
				// at 13-21, speed in mph at 22-24, heading at 25-27, source at 28 and age at 29.
				strSubField = strField.Substring(5, 8);
				double dblLatitude = TaipParser.ParseTaipDouble(strSubField, 5);

				strSubField = strField.Substring(13, 9);
				double dblLongitude = TaipParser.ParseTaipDouble(strSubField, 5);

				Velocity velocity = new Velocity(
					TaipParser.ParseTaipInt(strField.Substring(22, 3)),
					TaipParser.ParseTaipInt(strField.Substring(25, 3)),
					SpeedUnits.Mph);

				m_source = (TaipSource)TaipParser.ParseTaipInt(strField.Substring(28, 1));

				SetAge((TaipAgeOfData)TaipParser.ParseTaipInt(strField.Substring(29, 1)));

				SetTrackPoint(new TrackPoint(new Position(dblLongitude, dblLatitude), velocity,
					dtUTC, Age == TaipAgeOfData.Fresh));
			}
			catch (Exception ex)
			{
				throw new TaipFormatException(String.Format("Format error: {0}", sentence), ex);
			}
		}
	}
}
