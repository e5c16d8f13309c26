using System;
using System.Collections.Generic;
using System.Text;
using Privitix.Geo;

namespace WelmeRel.BelroVel
{
	/// <summary>
	/// A packet of the binary TZ protocol (TZ-AVL05 3G, TZ-AVL19), see BelroVel4Parser for the frame. The header
	/// is read here: 4-5 data type, 6-7 hardware model (HardwareModel), 8-11 firmware version, 12-19 IMEI (BCD,
	/// 16 digits, the first a pad), 20-25 device clock (yy MM dd HH mm ss, one byte each), 26-27 length of the GPS
	/// block that follows from 28 on: 0-5 GPS time (as the clock), 6 flags (bit 0 fix valid), 7-10 latitude and
	/// 11-14 longitude (signed, 1/1000000 degree), 15-16 speed (1/10 km/h), 17-18 course (degrees), 19 satellites.
	/// Without a GPS block the track point is an invalid one at the device clock's time. Subclasses parse the
	/// blocks after it (Parse).
	/// </summary>
	public abstract class BelroVel4ReportBase
	{
		private HardwareModel m_hardwareModel = HardwareModel.Unknown;
		private string m_strUnitID = null;
		private TrackPoint m_trackPoint = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		protected BelroVel4ReportBase(byte[] arrData)
		{
			try
			{
				m_hardwareModel = (HardwareModel)BelroVel4Parser.ParseUInt16(arrData, 6);
				m_strUnitID = ParseIMEI(arrData, 12);

				DateTime dtClock = ParseDateTime(arrData, 20);
				int iGpsLength = BelroVel4Parser.ParseUInt16(arrData, 26);
				if (iGpsLength >= 20)
				{
					int i = 28;
					DateTime dtGps = ParseDateTime(arrData, i);
					bool bValid = (arrData[i + 6] & 0x01) != 0;
					double dLat = BelroVel4Parser.ParseInt32(arrData, i + 7) / 1000000d;
					double dLon = BelroVel4Parser.ParseInt32(arrData, i + 11) / 1000000d;
					double dSpeed = BelroVel4Parser.ParseUInt16(arrData, i + 15) / 10d;
					double dCourse = BelroVel4Parser.ParseUInt16(arrData, i + 17);
					int iSatellites = arrData[i + 19];
					AddStatus("SatelliteCount", (double)iSatellites);
					m_trackPoint = new TrackPoint(new Position(dLon, dLat), new Velocity(dSpeed, dCourse, SpeedUnits.Kph),
						dtGps != DateTime.MinValue ? dtGps : dtClock, bValid);
				}
				else
				{
					m_trackPoint = new TrackPoint(new Position(0, 0), null, dtClock, false);
				}
			}
			catch (Exception ex)
			{
				throw new FormatException("Could not parse binary message", ex);
			}

			Parse(arrData);
		}

		/// <summary>
		/// Parses the blocks after the GPS block.
		/// </summary>
		protected abstract void Parse(byte[] arrData);

		public HardwareModel DeviceHardwareModel
		{
			get { return m_hardwareModel; }
		}

		/// <summary>
		/// The IMEI of the unit
		/// </summary>
		public string UnitID
		{
			get { return m_strUnitID; }
		}

		public TrackPoint TrackPoint
		{
			get { return m_trackPoint; }
		}

		public Dictionary<string, object> Status
		{
			get { return m_dicStatus; }
		}

		/// <summary>
		/// A repeated name overwrites the earlier value.
		/// </summary>
		protected void AddStatus(string strName, object oValue)
		{
			m_dicStatus[strName] = oValue;
		}

		/// <summary>
		/// The 15-digit IMEI from 8 BCD bytes (the first digit a pad).
		/// </summary>
		public static string ParseIMEI(byte[] arrData, int iIndex)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = iIndex; i < iIndex + 8; i++)
			{
				sb.Append((char)('0' + ((arrData[i] >> 4) & 0x0F)));
				sb.Append((char)('0' + (arrData[i] & 0x0F)));
			}
			return sb.ToString().Substring(1);
		}

		/// <summary>
		/// yy MM dd HH mm ss, one byte each; all zero gives DateTime.MinValue.
		/// </summary>
		public static DateTime ParseDateTime(byte[] arrData, int iIndex)
		{
			if (arrData[iIndex + 1] == 0 || arrData[iIndex + 2] == 0)
			{
				return DateTime.MinValue;
			}
			return new DateTime(2000 + arrData[iIndex], arrData[iIndex + 1], arrData[iIndex + 2],
				arrData[iIndex + 3], arrData[iIndex + 4], arrData[iIndex + 5], DateTimeKind.Utc);
		}
	}
}
