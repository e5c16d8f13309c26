/*
 * Parses a comma-separated SMS report into a track point and a status dictionary at fixed field
 * positions. The event id comes from the header text in field 1 rather than from a numeric field.
 * The constructor parses at once, so a malformed message throws FormatException from new, and
 * TrackPoint and Status then expose the result.
 */
using System;
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Geo;
using System.Globalization;
using Privitix.Message;

namespace WelmeRel.Jalneria
{
	public class Jalneria2SmsReport
	{
		private TrackPoint m_tp = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		public Jalneria2SmsReport(string strSMS)
		{
			m_Parse(strSMS);
		}

		public static bool IsSmsReport(string strSMS)
		{
			string[] arrField = strSMS?.Split(',');
			// The only test is more than 14 comma-separated fields; the content is not checked.
			return arrField != null && arrField.Length > 14;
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
			// Setting by key lets a later value replace an earlier one, so an event flag set true
			// after the LowBattery or SOS default of false wins.
			m_dicStatus[strName] = oValue;
		}

		private void m_Parse(string strSMS)
		{
			try
			{
				string[] arrSMS = strSMS.Split(',');
				double dLon = Parser.ParseNmeaDouble(arrSMS[2]);
				double dLat = Parser.ParseNmeaDouble(arrSMS[3]);
				DateTime dtFixTime = Jalneria2Parser.Jalneria2ParseDateTime(arrSMS[4]);
				bool bValid = arrSMS[5] == "A";
				double dSpd = Parser.ParseNmeaDouble(arrSMS[8]);
				double dCou = Parser.ParseNmeaDouble(arrSMS[9]);
				double dAlt = Parser.ParseNmeaDouble(arrSMS[11]);
				SetTrackPoint(new TrackPoint(new Position(dLat, dLon, dAlt), new Velocity(dSpd, dCou, SpeedUnits.Kph), dtFixTime, bValid));

				int iEventID = Jalneria2Parser.Jalneria2SmsHeaderToEventID(arrSMS[1]);
				AddStatus("EventID", (double)iEventID);
				AddStatus("LowBattery", false);
				AddStatus("SOS", false);
				string strEvent2Status = Jalneria2Parser.Jalneria2EventIDToStatus(iEventID);
				if (strEvent2Status != null)
				{
					AddStatus(strEvent2Status, true);
				}

				double dTemp = 0.0;
				if (double.TryParse(arrSMS[10], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dTemp))
				{
					AddStatus("HDOP", dTemp);
				}

				int iIO = 0;
				// The IO field is optional and is parsed as a decimal integer in the current
				// culture, unlike the hexadecimal GPRS form. It uses the same bit layout for
				// Input1 to Input5 and Out1 to Out5.
				if (arrSMS.Length >= 19 && int.TryParse(arrSMS[18], out iIO))
				{
					AddStatus("Input1", (iIO & 0x100) != 0);
					AddStatus("Input2", (iIO & 0x200) != 0);
					AddStatus("Input3", (iIO & 0x400) != 0);
					AddStatus("Input4", (iIO & 0x800) != 0);
					AddStatus("Input5", (iIO & 0x1000) != 0);
					AddStatus("Out1", (iIO & 0x01) != 0);
					AddStatus("Out2", (iIO & 0x02) != 0);
					AddStatus("Out3", (iIO & 0x04) != 0);
					AddStatus("Out4", (iIO & 0x08) != 0);
					AddStatus("Out5", (iIO & 0x10) != 0);
				}
			}
			catch (Exception e)
			{
				throw new FormatException(string.Format("Could not parse {0}", strSMS), e);
			}
		}
	}
}
