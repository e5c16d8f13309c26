using System;
using System.Collections.Generic;
using Privitix.Geo;

namespace WelmeRel.Holux
{
	/// <summary>
	/// One record of a Holux binary packet (see HoluxBinaryParser), 20 bytes, big-endian:
	/// [0] event (HoluxEventType value), [1] fix (0x80 valid) and satellite count (low 7 bits),
	/// [2..5] UTC seconds since 2000-01-01, [6..9] latitude and [10..13] longitude in millionths
	/// of a degree, [14..15] speed km/h, [16..17] heading, [18] battery level, [19] GSM level.
	/// </summary>
	public class HoluxBinaryBase
	{
		public const int RECORD_LENGTH = 20;

		private long m_lIMEI = 0;
		private HoluxEventType m_eventType = HoluxEventType.Unknown;
		private TrackPoint m_tp = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		public HoluxBinaryBase(long lIMEI, byte[] arrData, int iStart)
		{
			m_lIMEI = lIMEI;

			// A value outside the enum is an unknown event.
			int iEvent = arrData[iStart];
			m_eventType = Enum.IsDefined(typeof(HoluxEventType), iEvent) ? (HoluxEventType)iEvent : HoluxEventType.Unknown;

			bool bValid = (arrData[iStart + 1] & 0x80) != 0;
			DateTime dtUtc = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(m_ReadUInt32(arrData, iStart + 2));
			double dLat = (int)m_ReadUInt32(arrData, iStart + 6) / 1000000.0;
			double dLon = (int)m_ReadUInt32(arrData, iStart + 10) / 1000000.0;
			double dSpeed = (arrData[iStart + 14] << 8) | arrData[iStart + 15];
			double dHeading = (arrData[iStart + 16] << 8) | arrData[iStart + 17];
			m_tp = new TrackPoint(new Position(dLon, dLat), new Velocity(dSpeed, dHeading, SpeedUnits.Kph), dtUtc, bValid);

			if (m_eventType != HoluxEventType.Unknown)
			{
				m_dicStatus["EventType"] = m_eventType.ToString();
				m_dicStatus[m_eventType.ToString()] = true;
			}
			m_dicStatus["SatelliteCount"] = (double)(arrData[iStart + 1] & 0x7F);
			m_dicStatus["BatteryLevel"] = (double)arrData[iStart + 18];
			m_dicStatus["GsmSignalLevel"] = (double)arrData[iStart + 19];
		}

		private static uint m_ReadUInt32(byte[] arrData, int iStart)
		{
			return ((uint)arrData[iStart] << 24) | ((uint)arrData[iStart + 1] << 16) | ((uint)arrData[iStart + 2] << 8) | arrData[iStart + 3];
		}

		public long IMEI
		{
			get { return m_lIMEI; }
		}

		public HoluxEventType EventType
		{
			get { return m_eventType; }
		}

		public TrackPoint TrackPoint
		{
			get { return m_tp; }
		}

		public Dictionary<string, object> Status
		{
			get { return m_dicStatus; }
		}
	}
}
