/*
 * Decodes one fixed-layout binary packet into a track point and a status dictionary, all at
 * construction. Multi-byte values are read with BitConverter, so they follow the byte order of the
 * machine running the code. Fields from byte 28 on are added only when the packet is long enough;
 * any other shortfall or error becomes a FormatException.
 */
using System;
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.Jalneria
{
	public class JalneriaBinaryReport
	{
		private TrackPoint m_tp = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		public JalneriaBinaryReport(byte[] arrData)
		{
			m_Parse(arrData);
		}

		public TrackPoint TrackPoint
		{
			get { return m_tp; }
		}
		protected void SetTrackPoint(TrackPoint tp)
		{
			m_tp = tp;
		}

		public Dictionary<string, object> Status
		{
			get { return m_dicStatus; }
		}
		protected void AddStatus(string strName, object oValue)
		{
			m_dicStatus[strName] = oValue;
		}

		private void m_Parse(byte[] arrData)
		{
			try
			{

				// Coordinates are signed integers scaled by one million; for example 12345678
				// gives 12.345678.
				double dLon = BitConverter.ToInt32(arrData, 1) / 1000000.0;
				double dLat = BitConverter.ToInt32(arrData, 5) / 1000000.0;
				double dAlt = BitConverter.ToInt16(arrData, 22);
				// The fix time is counted in seconds from the UTC epoch set just below; for
				// example 86400 adds one day.
				int iSeconds = BitConverter.ToInt32(arrData, 9);
				DateTime dtFixTime = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				dtFixTime = dtFixTime.AddSeconds(iSeconds);
				bool bValid = arrData[13] == 1;
				double dSpd = BitConverter.ToUInt16(arrData, 16);
				double dCou = BitConverter.ToUInt16(arrData, 18);
				// A position the geo types reject is replaced by an invalid track point at 0,0
				// with no velocity, but the fix time is kept.
				try
				{
					SetTrackPoint(new TrackPoint(new Position(dLat, dLon, dAlt), new Velocity(dSpd, dCou, SpeedUnits.Kph), dtFixTime, bValid));
				}
				catch (GeoArgumentException)
				{
					// No signal. Bad fix.
					SetTrackPoint(new TrackPoint(new Position(0.0, 0.0), null, dtFixTime, false));
				}
				// Event id, satellite count and GSM signal are single bytes, while HDOP is a raw
				// signed 16-bit value with no scaling.
				AddStatus("EventID", (double)arrData[0]);
				AddStatus("SatelliteCount", (double)arrData[14]);
				AddStatus("GsmSignal", (double)arrData[15]);

				AddStatus("HDOP", (double)BitConverter.ToInt16(arrData, 20));

				AddStatus("OdometerAcc", (double)BitConverter.ToUInt32(arrData, 24));

				// Each check is on the total byte count; for example a 41-byte packet gets cell
				// data but no IO byte.
				if (arrData.Length > 32)
					AddStatus("RunTimeAcc", (double)BitConverter.ToUInt32(arrData, 28));

				if (arrData.Length > 40)
				{
					AddStatus("MCC", (double)BitConverter.ToUInt16(arrData, 32));
					AddStatus("MNC", (double)BitConverter.ToUInt16(arrData, 34));
					AddStatus("LAC", (double)BitConverter.ToUInt16(arrData, 36));
					AddStatus("CellID", (double)BitConverter.ToUInt16(arrData, 38));
				}

				if (arrData.Length > 41)
				{
					int iIO = arrData[40];
					AddStatus("Input1", (iIO & 0x01) != 0);
					AddStatus("Input2", (iIO & 0x02) != 0);
					AddStatus("Input3", (iIO & 0x04) != 0);
				}

				// Voltages are in hundredths; for example 1234 gives 12.34.
				if (arrData.Length > 44)
					AddStatus("AD1", BitConverter.ToInt16(arrData, 42) / 100.0);
				if (arrData.Length > 46)
					AddStatus("BatteryVoltage", BitConverter.ToUInt16(arrData, 44) / 100.0);
				if (arrData.Length > 47)
					AddStatus("ExternalVoltage", BitConverter.ToUInt16(arrData, 46) / 100.0);
			}
			catch (Exception e)
			{
				throw new FormatException("Could not parse binary report", e);
			}
		}
	}
}
