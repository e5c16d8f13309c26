/*
 * Turns a comma-separated device report whose command field (index 2) is AAA or AFF into a track
 * point plus named status values, and for AFF also prepares an acknowledgement reply.
 * ParseSentence reads every field through an offset of 1 for AFF, so that layout has one extra
 * field ahead of the event id. When the shifted field 6 is missing, it still sets a track point
 * made of zeros, DateTime.MinValue and an invalid flag, and adds no status at all. Any failure
 * inside parsing is rethrown as a FormatException that wraps the original exception.
 */
using System;
using Privitix.Nmea;
using Privitix.Geo;
using System.Globalization;
using Privitix.Message;

namespace WelmeRel.Jalneria
{
	public class Jalneria2Report : Jalneria2Base
	{
		public Jalneria2Report(Jalneria2Sentence rwSen) : base(rwSen) { }

		public static bool IsReport(Jalneria2Sentence rwSen)
		{
			// A null sentence yields false instead of throwing, so the cast in ParseSentence also
			// rejects sentences of other types.
			return (rwSen != null && ((rwSen.GetField(2) == "AAA") || (rwSen.GetField(2) == "AFF")));
		}

		protected override Sentence BuildSentence()
		{
			throw new NotImplementedException("Jalneria2Report.BuildSentence() The method or operation is not implemented.");
		}

		protected override void ParseSentence(Sentence sentence)
		{
			Jalneria2Sentence sen = sentence as Jalneria2Sentence;
			// This rejection happens before the try block, so it is not wrapped in the "Could not
			// parse" exception.
			if (!IsReport(sen))
				throw new FormatException(string.Format("Not a Jalneria2 Report {0}", sentence));

			try
			{
				double dTemp = 0.0;
				int iTemp = 0;
				int iNbrOffset = 0;

				// For example, longitude is field 4 in an AAA report and field 5 in an AFF report.
				if (sen.GetField(2) == "AFF")
				{
					iNbrOffset = 1;
				}

				// The fix-time field marks whether the report carries position data at all.
				bool bNoReport = sen.GetField(6 + iNbrOffset) == null;

				double dLon = 0.0;
				double dLat = 0.0;
				double dAlt = 0.0;
				double dSpd = 0.0;
				double dCou = 0.0;

				DateTime dtFixTime = DateTime.MinValue;
				bool bValid = false;

				if (!bNoReport)
				{
					dLon = Parser.ParseNmeaDouble(sen.GetField(4 + iNbrOffset));
					dLat = Parser.ParseNmeaDouble(sen.GetField(5 + iNbrOffset));
					dtFixTime = Jalneria2Parser.Jalneria2ParseDateTime(sen.GetField(6 + iNbrOffset));
					bValid = sen.GetField(7 + iNbrOffset) == "A";
					// Speed and course are stored as a velocity in km/h.
					dSpd = Parser.ParseNmeaDouble(sen.GetField(10 + iNbrOffset));
					dCou = Parser.ParseNmeaDouble(sen.GetField(11 + iNbrOffset));
					dAlt = Parser.ParseNmeaDouble(sen.GetField(13 + iNbrOffset));

					// Satellite count and GSM signal are added only when they parse as
					// invariant-culture numbers; an empty or malformed field just leaves the
					// status out.
					if (double.TryParse(sen.GetField(8 + iNbrOffset), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dTemp))
						AddStatus("SatelliteCount", dTemp);
					if (double.TryParse(sen.GetField(9 + iNbrOffset), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dTemp))
						AddStatus("GsmSignal", dTemp);
				}
				// Set on both paths, so a parse that succeeds always leaves a track point.
				SetTrackPoint(new TrackPoint(new Position(dLat, dLon, dAlt), new Velocity(dSpd, dCou, SpeedUnits.Kph), dtFixTime, bValid));

				if (!bNoReport)
				{
					if (double.TryParse(sen.GetField(14 + iNbrOffset), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dTemp))
						AddStatus("OdometerAcc", dTemp);
					if (double.TryParse(sen.GetField(15 + iNbrOffset), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dTemp))
						AddStatus("RunTime", dTemp);

					// Fewer than four pipe-separated values skips all four statuses. MCC and MNC
					// parse as decimal, LAC and CellID as hexadecimal; for example '1A2B' gives
					// LAC 6699.
					string[] arrCMV = sen.GetField(16 + iNbrOffset)?.Split('|');
					if (arrCMV != null && arrCMV.Length >= 4)
					{
						if (double.TryParse(arrCMV[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dTemp))
							AddStatus("MCC", dTemp);
						if (double.TryParse(arrCMV[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dTemp))
							AddStatus("MNC", dTemp);
						if (int.TryParse(arrCMV[2], NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iTemp))
							AddStatus("LAC", (double)iTemp);
						if (int.TryParse(arrCMV[3], NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iTemp))
							AddStatus("CellID", (double)iTemp);
					}

					// LowBattery and SOS get false on every report with data; the event mapping
					// may then add its own status name with true.
					int iEventID = Parser.ParseNmeaInt(sen.GetField(3 + iNbrOffset));
					AddStatus("EventID", (double)iEventID);
					AddStatus("LowBattery", false);
					AddStatus("SOS", false);
					string strEvent2Status = Jalneria2Parser.Jalneria2EventIDToStatus(iEventID);
					if (strEvent2Status != null)
					{
						AddStatus(strEvent2Status, true);
					}
					// Only events 22 and 23 touch ExternalPower; other events leave it unset.
					if (iEventID == 22)
						AddStatus("ExternalPower", true);
					else if (iEventID == 23)
						AddStatus("ExternalPower", false);

					if (double.TryParse(sen.GetField(12 + iNbrOffset), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dTemp))
						AddStatus("HDOP", dTemp);

					int iIO = 0;
					// The IO field is hexadecimal, with bits 0x100 to 0x1000 for Input1 to Input5
					// and 0x01 to 0x10 for Out1 to Out5; for example '0301' sets Input1, Input2
					// and Out1 true.
					if (int.TryParse(sen.GetField(17 + iNbrOffset), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iIO))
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
					// Analogue values come from GetAdField as hexadecimal counts over 1024 on a
					// 6.0 range, rounded to two decimals; for example '200' is 512 and gives
					// 512/1024*6 = 3.0.
					if (int.TryParse(sen.GetAdField(0), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iTemp))
					{
						AddStatus("AD1", Math.Round((((double)iTemp / 1024) * 6.0), 2));
					}
					if (int.TryParse(sen.GetAdField(1), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iTemp))
					{
						AddStatus("AD2", Math.Round((((double)iTemp / 1024) * 6.0), 2));
					}
					if (int.TryParse(sen.GetAdField(2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iTemp))
					{
						AddStatus("AD3", Math.Round((((double)iTemp / 1024) * 6.0), 2));
					}
					if (int.TryParse(sen.GetAdField(3), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iTemp))
					{
						AddStatus("BatteryVoltage", Math.Round((((double)iTemp / 1024) * 6.0), 2));
					}
					if (int.TryParse(sen.GetAdField(4), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iTemp))
					{
						// External voltage uses a 32.0 range instead, so the same '200' gives
						// 16.0.
						AddStatus("ExternalVoltage", Math.Round((((double)iTemp / 1024) * 32.0), 2));
					}
					// The fuel field must be four hex digits: the first pair is the whole part and
					// the second pair is the fraction, padded to two digits. For example '3205'
					// gives 50 and 5, joined as '50.05'.
					if (sen.GetField(2) == "AAA" && iEventID == 35) // Port 2 config has custom fields.
					{
						int iFuel;
						int iFuelFraction = 0;
						string strFuel = sen.GetField(22);
						if (strFuel != null && strFuel.Length == 4
							&& int.TryParse(strFuel.Substring(0, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iFuel)
							&& int.TryParse(strFuel.Substring(2, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iFuelFraction))
						{
							if (double.TryParse(String.Concat(iFuel, ".", iFuelFraction.ToString("D2", NumberFormatInfo.InvariantInfo)), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dTemp))
								AddStatus("FuelPercentage", dTemp);
						}
					}
					// Events 37 and 39 store field 19 as raw text, and events 144 and 145 set
					// Ignition.
					if (iEventID == 37)
						AddStatus("RFID", sen.GetField(19 + iNbrOffset)); // Port 2 config with RFID.
					if (iEventID == 39)
						AddStatus("PictureName", sen.GetField(19 + iNbrOffset)); // Port 2 config with camera.
					if (iEventID == 144)
						AddStatus("Ignition", true);
					if (iEventID == 145)
						AddStatus("Ignition", false);
					// CustomizedData is passed through unparsed, and only when the sentence is
					// long enough to hold that field.
					if (sen.FieldCount > 20 + iNbrOffset)
					{
						AddStatus("CustomizedData", sen.GetField(20 + iNbrOffset));
					}
				}

				// The reply reuses the sentence's package flag and IMEI with the body 'AFF,1'; AAA
				// reports get no reply here.
				if (sen.GetField(2) == "AFF")
				{
					Jalneria2Builder sat = new Jalneria2Builder(sen.PackageFlag, sen.IMEI, "AFF,1");
					SetReply(sat.ToByteArray());
				}
			}
			catch (Exception e)
			{
				// Missing fields, bad numbers and bad dates all end up here, so callers only need
				// to catch FormatException.
				throw new FormatException(string.Format("Could not parse {0}", sentence), e);
			}
		}
	}
}
