using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.Holux
{
	/// <summary>
	/// Base of the Holux text reports (NMEA framing, '$' and XOR checksum). Field 0 is '$' and the
	/// IMEI. A status report has two more fields: the UTC time (yyyy-MM-ddTHH:mm:ssZ) and the
	/// battery level. An event report has eleven more: event code (see
	/// HoluxParser.ParseHoluxEventType), UTC time, latitude and longitude in degrees, speed in
	/// km/h, heading, fix (A or V), satellite count, battery level, GSM level and model name.
	/// </summary>
	public abstract class HoluxBase : NmeaBase
	{
		private string m_strIMEI = null;
		private TrackPoint m_tp = null;
		private HoluxEventType m_eventType = HoluxEventType.Unknown;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		/// <summary>
		/// Throws an NmeaParserException when the sentence does not fit the report layout.
		/// </summary>
		protected HoluxBase(HoluxSentence sentence) : base(sentence)
		{
		}

		public string IMEI
		{
			get { return m_strIMEI; }
		}

		public TrackPoint TrackPoint
		{
			get { return m_tp; }
		}

		public HoluxEventType EventType
		{
			get { return m_eventType; }
		}

		public Dictionary<string, object> Status
		{
			get { return m_dicStatus; }
		}

		protected void AddStatus(string strName, object oValue)
		{
			m_dicStatus[strName] = oValue;
		}

		protected override void ParseSentence(Sentence sentence)
		{
			try
			{
				m_strIMEI = sentence.GetField(0).Substring(1);

				if (sentence.FieldCount == 3)
				{
					// Status: no position of its own, only the time it was sent.
					DateTime dtUtc = HoluxParser.ParseHoluxDateTime(sentence.GetField(1));
					m_tp = new TrackPoint(new Position(0d, 0d), null, dtUtc, false);
					AddStatus("BatteryLevel", Parser.ParseNmeaDouble(sentence.GetField(2)));
				}
				else
				{
					string strEvent = sentence.GetField(1);
					m_eventType = HoluxParser.ParseHoluxEventType(strEvent);
					DateTime dtUtc = HoluxParser.ParseHoluxDateTime(sentence.GetField(2));
					double dLat = Parser.ParseNmeaDouble(sentence.GetField(3));
					double dLon = Parser.ParseNmeaDouble(sentence.GetField(4));
					double dSpeed = Parser.ParseNmeaDouble(sentence.GetField(5));
					double dHeading = Parser.ParseNmeaDouble(sentence.GetField(6));
					bool bValid = sentence.GetField(7) == "A";
					m_tp = new TrackPoint(new Position(dLon, dLat), new Velocity(dSpeed, dHeading, SpeedUnits.Kph), dtUtc, bValid);

					AddStatus("EventType", strEvent);
					// Each known event also sets its own flag field, e.g. "EM" sets SOS.
					if (m_eventType != HoluxEventType.Unknown)
						AddStatus(m_eventType.ToString(), true);
					AddStatus("SatelliteCount", Parser.ParseNmeaDouble(sentence.GetField(8)));
					AddStatus("BatteryLevel", Parser.ParseNmeaDouble(sentence.GetField(9)));
					AddStatus("GsmSignalLevel", Parser.ParseNmeaDouble(sentence.GetField(10)));
					AddStatus("ModelName", sentence.GetField(11));
				}
			}
			catch (NmeaParserException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new NmeaParserException(string.Format("Could not parse Holux report {0}", sentence), e);
			}
		}
	}
}
