using System;
using System.Globalization;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.BelroVel
{
	/// <summary>
	/// The position report of the TZ-AVL text protocol (TZ-AVL02/03/05/08/09/10), fields separated by "|":
	/// 0 "$$", 2-character length and the 15-digit IMEI (without the "$$" frame, see BelroVel3Parser, the IMEI
	/// alone); 1 the alarm type (2 hex digits) followed by a $GPRMC sentence; 2 PDOP; 3 HDOP; 4 VDOP; 5 the
	/// status, 12 digits 0/1: SOS, button A, switch 1, switch 2, digital inputs 1 to 4, outputs A to C,
	/// charging; 6 the device clock yyyyMMddHHmmss; 7 battery and charge voltage (4 digits each, 1/100 V);
	/// 8 AD0 and AD1 (4 digits each, 1/100 V); 9 LAC and cell ID (4 hex digits each); 10 temperature (°C);
	/// 11 odometer (km); 12 serial number; then, in a driver card report, the RFID; last the CRC (4 hex).
	/// </summary>
	public class BelroVelReport : BelroVelBase
	{
		/// <summary>
		/// Alarm type of a driver card (RFID) report
		/// </summary>
		protected const int ALARM_DRIVER_CARD = 0x66;

		private static readonly string[] s_arrStatusNames = new string[]
		{
			"SOS", "ButtonA", "Switch1", "Switch2", "Digital1", "Digital2", "Digital3", "Digital4",
			"OutputA", "OutputB", "OutputC", "Charging"
		};

		public BelroVelReport(BelroVelSentence sentence)
			: base(sentence)
		{
		}

		/// <summary>
		/// True for a position report that is not a driver card report.
		/// </summary>
		public static bool IsReport(BelroVelSentence sentence)
		{
			int iAlarm = GetAlarmType(sentence);
			return iAlarm != -1 && iAlarm != ALARM_DRIVER_CARD;
		}

		/// <summary>
		/// The alarm type of a position report, -1 when the sentence is not one.
		/// </summary>
		protected static int GetAlarmType(BelroVelSentence sentence)
		{
			int iAlarm = -1;
			if (sentence != null && sentence.FieldCount > 11)
			{
				string strAlarm = sentence.GetField(1);
				int iValue;
				if (strAlarm != null && strAlarm.Length > 2 && strAlarm.IndexOf("GPRMC", StringComparison.Ordinal) == 3 &&
					int.TryParse(strAlarm.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out iValue))
				{
					iAlarm = iValue;
				}
			}
			return iAlarm;
		}

		protected override void Parse(BelroVelSentence sentence)
		{
			try
			{
				string strID = sentence.GetField(0).Trim();
				SetID(strID.StartsWith("$$", StringComparison.Ordinal) ? strID.Substring(4) : strID);

				// Alarm type and RMC
				string strAlarmRmc = sentence.GetField(1);
				int iAlarm = int.Parse(strAlarmRmc.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				AddStatus("AlarmType", (double)iAlarm);
				AddStatus("SOS", iAlarm == 0x01);
				AddStatus("LowBattery", iAlarm == 0x10);

				string strRmc = strAlarmRmc.Substring(2).Trim();
				int iStar = strRmc.IndexOf('*');
				if (iStar != -1)
				{
					strRmc = strRmc.Substring(0, iStar);
				}
				// $GPRMC,hhmmss.sss,A,lat,N,lon,E,speed,course,ddmmyy
				string[] arrRmc = strRmc.Split(',');
				DateTime dtUtc = Parser.ParseNmeaDateTime(arrRmc[9], arrRmc[1]);
				if (dtUtc == DateTime.MinValue)
				{
					dtUtc = BelroVelParser.BelroVelParseDateTime(sentence.GetField(6));
				}
				double dLat = Parser.ParseNmeaCoordinate(arrRmc[3], arrRmc[4]);
				double dLon = Parser.ParseNmeaCoordinate(arrRmc[5], arrRmc[6]);
				double dSpeed = Parser.ParseNmeaDouble(arrRmc[7]);
				double dCourse = Parser.ParseNmeaDouble(arrRmc[8]);
				bool bValid = arrRmc[2] == "A";
				SetTrackPoint(new TrackPoint(new Position(dLon, dLat), new Velocity(dSpeed, dCourse, SpeedUnits.Knots), dtUtc, bValid));

				double dValue;
				if (_ParseDouble(sentence.GetField(2), out dValue))
					AddStatus("PDOP", dValue);
				if (_ParseDouble(sentence.GetField(3), out dValue))
					AddStatus("HDOP", dValue);
				if (_ParseDouble(sentence.GetField(4), out dValue))
					AddStatus("VDOP", dValue);

				string strStatus = sentence.GetField(5);
				if (strStatus != null)
				{
					for (int i = 0; i < s_arrStatusNames.Length && i < strStatus.Length; i++)
					{
						bool bOn = strStatus[i] == '1';
						// SOS is also an alarm type
						AddStatus(s_arrStatusNames[i], bOn || (i == 0 && iAlarm == 0x01));
						if (i == 6)
						{
							// Digital input 3 is wired to the ignition
							AddStatus("Ignition", bOn);
						}
					}
				}

				string strVoltage = sentence.GetField(7);
				if (strVoltage != null && strVoltage.Length >= 8)
				{
					if (_ParseDouble(strVoltage.Substring(0, 4), out dValue))
						AddStatus("BatteryVoltage", dValue / 100);
					if (_ParseDouble(strVoltage.Substring(4, 4), out dValue))
						AddStatus("ChargeVoltage", dValue / 100);
				}

				string strAdc = sentence.GetField(8);
				if (strAdc != null && strAdc.Length >= 8)
				{
					if (_ParseDouble(strAdc.Substring(0, 4), out dValue))
						AddStatus("ADC0", dValue / 100);
					if (_ParseDouble(strAdc.Substring(4, 4), out dValue))
						AddStatus("ADC1", dValue / 100);
				}

				string strLacCi = sentence.GetField(9);
				int iCellID;
				if (strLacCi != null && strLacCi.Length >= 8 &&
					int.TryParse(strLacCi.Substring(4, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out iCellID))
				{
					AddStatus("CellID", (double)iCellID);
				}

				if (_ParseDouble(sentence.GetField(10), out dValue))
					AddStatus("Temperature", dValue);

				// km to m
				if (_ParseDouble(sentence.GetField(11), out dValue))
					AddStatus("OdometerAcc", dValue * 1000);
			}
			catch (Exception ex)
			{
				throw new FormatException(string.Format("Could not parse BelroVel report {0}", sentence), ex);
			}
		}

		private static bool _ParseDouble(string strField, out double dValue)
		{
			dValue = 0;
			return strField != null &&
				double.TryParse(strField.Trim(), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dValue);
		}
	}

	/// <summary>
	/// A driver card report (alarm type 0x66) of a TZ-AVL08/09: a position report whose field 13 is the RFID
	/// of the card read.
	/// </summary>
	public class BelroVelReportRfid : BelroVelReport
	{
		public BelroVelReportRfid(BelroVelSentence sentence)
			: base(sentence)
		{
		}

		public static bool IsReportRfid(BelroVelSentence sentence)
		{
			return GetAlarmType(sentence) == ALARM_DRIVER_CARD && sentence.FieldCount > 14;
		}

		protected override void Parse(BelroVelSentence sentence)
		{
			base.Parse(sentence);
			AddStatus("RFID", sentence.GetField(13).Trim());
		}
	}
}
