/*
 * Turns one ATrack CAN bus report sentence into named status values and a track point. IsATCANBus
 * accepts the sentence only if its report ID is 251, 252 or 254. ParseSentence then reads the
 * fixed-position GPS and I/O fields and decodes a hex payload with ConvertHexStringToByteArray. It
 * hands the payload bytes to one of three big-endian CAN decoders, chosen by the ReportID status
 * stored earlier in the same call. Last, it reads trailing fields named by a %-separated key list.
 * Values build up through the inherited AddStatus and Status, and the call ends with
 * SetTrackPoint.
 */
using System;
using System.Globalization;
using Privitix.Geo;
using Privitix.Nmea;
		

namespace WelmeRel.ATrack
{
	public class ATrackCANBusReport : ATrackReport
	{
		public ATrackCANBusReport(ATrackSentence sen)
			: base(sen, null)
		{
			
		}		

		public static bool IsATCANBus(ATrackSentence sen)
		{
			// An IMEI in the sentence shifts every field index by five, so the report ID is read
			// from field 6 without an IMEI and from field 11 with one.
			int i = sen == null || sen.IMEI == null ? 0 : 5;
			// The null check short-circuits before any field access. A non-numeric report ID field
			// makes int.Parse throw instead of returning false.
			return sen != null && 
				IsReport( sen ) && 
				((int.Parse( sen.GetField(6+i) ) == 251) || (int.Parse( sen.GetField(6+i) ) == 252) ||
				  int.Parse( sen.GetField(6+i) ) == 254);
		}

		protected override void ParseSentence(Sentence sentence)
		{
			// All sentences are of ATrackSentence type
			ATrackSentence gpsSen = sentence as ATrackSentence;
			

			// A sentence that is not an ATrackSentence makes gpsSen null, which IsATCANBus
			// rejects. That case also ends here, and this throw sits outside the try, so it is not
			// wrapped again.
			if (!IsATCANBus(gpsSen))
			{
				throw new FormatException(string.Format("Not a ATrack CAN Bus report {0}", gpsSen));
			}
			try
			{
				// Uses the same five-field IMEI shift as IsATCANBus.
				int offset = gpsSen.IMEI == null ? 0 : 5;
				DateTime deviceUTC = ATrackParser.ParseATrackDateTime(gpsSen.GetField(0+offset));
				DateTime serverUTC = ATrackParser.ParseATrackDateTime(gpsSen.GetField(1+offset));
				DateTime gpsUTC = ATrackParser.ParseATrackDateTime(gpsSen.GetField(2 + offset));

				// The fix counts as valid when the server received it less than 60 seconds after
				// the device time. For example, 12:00:00 on the device and 12:01:30 on the server
				// gives 90 seconds and makes it invalid. A negative difference also counts as
				// valid.
				bool validGPS = (serverUTC - deviceUTC).TotalSeconds < 60;

				// Convert value by first convert it to a absolute degree value and then convert it to a degree value.
				double latitude = double.Parse(gpsSen.GetField(3 + offset)) * 0.000001;
				// Both coordinates arrive as millionths of a degree, so 121500000 becomes 121.5.
				double longitude = double.Parse(gpsSen.GetField(4 + offset)) * 0.000001;
				double speed = double.Parse(gpsSen.GetField(5 + offset), NumberStyles.Float, NumberFormatInfo.InvariantInfo);

				double heading = double.Parse(gpsSen.GetField(10 + offset), NumberStyles.Float, NumberFormatInfo.InvariantInfo);

				// The height stays 0 unless an AT key appears in the trailing status fields.
				double gpsHeight = 0;
				double val = 0;

				#region Parse GPS Status fields

				Int32 i = 0;
				// ReportID is stored as a double. The switch below reads it back through ToString
				// and int.Parse to pick the CAN decoder.
				if (Int32.TryParse(gpsSen.GetField(6 + offset), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out i))
				{
					AddStatus("ReportID", (double)i);			
					AddStatus("Report" + i.ToString(), true);
				}
				if (double.TryParse(gpsSen.GetField(7 + offset), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out val))
				{
					// A zero odometer value is not recorded at all. Otherwise it is scaled by 100,
					// so 12 becomes 1200.
					if (val != 0)
					{
						val = val * 100; //convert to meters
						AddStatus("OdometerAcc", val);
					}
				}
				if (double.TryParse(gpsSen.GetField(8 + offset), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out val))
				{
					// HDOP arrives in tenths, so 15 becomes 1.5.
					val = val * 0.1;
					AddStatus("HDOP", val);
				}

				if (Int32.TryParse(gpsSen.GetField(9 + offset), out i))
				{
					// Bit 0 is reported both as Ignition and as Input1. For example, i = 5 sets
					// Input1 and Input3 and clears Input2 and Input4.
					AddStatus("Ignition", (i & 1) != 0);
					AddStatus("Input1", (i & 1) != 0);
					AddStatus("Input2", (i & 2) != 0);
					AddStatus("Input3", (i & 4) != 0);
					AddStatus("Input4", (i & 8) != 0);
				}

				if (Int32.TryParse(gpsSen.GetField(11 + offset), out i))
				{
					AddStatus("Output1", (i & 1) != 0);
					AddStatus("Output2", (i & 2) != 0);
					AddStatus("Output3", (i & 4) != 0);					
				}

				if (double.TryParse(gpsSen.GetField(12 + offset), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out val))		
				{
					// The analog input arrives in thousandths, so 12500 becomes 12.5.
					val = val * 0.001;
					AddStatus("AnalogInput1", val);			
				}

				if (!string.IsNullOrEmpty(gpsSen.GetField(13 + offset)))
				{
					AddStatus("DriverID", gpsSen.GetField(13 + offset));
				}

				if (double.TryParse(gpsSen.GetField(14 + offset), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out val))			
				{
					
					// A raw 2000 marks the sensor as disconnected. Any other value is read in
					// tenths and kept only if strictly between -55 and 128. For example, 253 gives
					// 25.3, while 1300 gives 130 and is dropped.
					AddStatus("Temp1_Disconnected", val == 2000);
					if (val != 2000)
					{
						val = val * 0.1;
						if (val > -55 && val < 128)
						{
							AddStatus("Temperature1", val);			
						}
					}
				}

				if (double.TryParse(gpsSen.GetField(15 + offset), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out val))			
				{
					
					AddStatus("Temp2_Disconnected", val == 2000);
					if (val != 2000)
					{
						val = val * 0.1;
						if (val > -55 && val < 128)
						{
							AddStatus("Temperature2", val);			
						}
					}
				}

				
				string CAN_msg = gpsSen.GetField(16 + offset);
			
				if (!string.IsNullOrEmpty(CAN_msg))
				{
					// Quotes and 0x1A characters are stripped from both ends before hex decoding.
					// TextMessage keeps the trimmed hex text.
					CAN_msg = CAN_msg.Trim(new char[] { '"', (char)0x1a });
					Status.Add("TextMessage", CAN_msg);

					byte[] CAN_bytes = ConvertHexStringToByteArray(CAN_msg);

					// ReportID is always present here, because IsATCANBus already required that
					// field to parse as an integer.
					switch (int.Parse(Status["ReportID"].ToString()))
					{
						case 251: //CAN1Bus - Fuel Report
							{
								ParseCAN1BusMessage(CAN_bytes);

								break;
							}

						case 252: //CAN2Bus - Distance Report
							{
								ParseCAN2BusMessage(CAN_bytes);

								break;
							}

						case 254: //CAN4Bus - Counter Report
							{
								ParseCAN4BusMessage(CAN_bytes);
								break;
							}

						default:
							break;
					}
				}
				#endregion Parse GPS Status fields

				#region Parse GSM & CAN Status fields
				string status_flag = null;

				// The scan keeps the last field from index 17+offset onward that contains '%'.
				// That field is taken as the key list.
				for (int offset2 = 17 + offset; offset2 < gpsSen.FieldCount; offset2++)
				{
					if (gpsSen.GetField(offset2).IndexOf('%') != -1)
					{
						status_flag = gpsSen.GetField(offset2);
					}
				}

				if (status_flag != null)
				{
					// Keys are paired with fields counted from the end of the sentence: the last
					// key with the last field, and so on. For example, a key list "SA%MV" followed
					// by fields "9" and "125" gives SatelliteCount 9 and MainPower 12.5.
					string[] keys = status_flag.Split(new Char[] { '%' });

					//Start from the reverse order because the status field give in the reverse order
					for (int j = 0; j < keys.Length; j++)
					{
						string key = keys[keys.Length - 1 - j];
						string field = gpsSen.GetField(gpsSen.FieldCount - 1 - j);
						// A field that fails to parse leaves val or i at 0, so such a key is still
						// recorded, with value 0.
						double.TryParse(field, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out val);
						int.TryParse(field, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out i);

						switch (key)
						{
							case "CU":
								//CAN_Sta_Updated
								break;
							case "SA":
								AddStatus("SatelliteCount", val);
								break;
							case "MV":
								AddStatus("MainPower", val / 10);
								break;
							case "BV":
								AddStatus("BackupBattery", val / 10);
								break;
							case "GQ":
								AddStatus("GsmSignalLevel", val);
								break;
							case "CE":
								AddStatus("CellID", val);
								break;
							case "LC":
								AddStatus("LAC", val);
								break;
							case "CN":
								// The first three digits become MCC and the rest become MNC. For
								// example, "46692" gives 466 and 92.
								if ((field.Length >= 3) && double.TryParse(field.Substring(0, 3), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out val))
									AddStatus("MCC", val);
								if (field.Length > 3 && double.TryParse(field.Substring(3), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out val))
									AddStatus("MNC", val);
								break;
							case "RL":
								AddStatus("RXLEV", val);
								break;
							case "PC":
								AddStatus("PulseCount", val);
								break;
							case "AT":
								// Altitude goes into the track point's position, not into the
								// status values.
								gpsHeight = val;
								break;
							case "GS":
								AddStatus("GsmStatus", val);
								break;

							case "VN":
								// The VIN is stored as the raw field text, not as a number.
								AddStatus("VIN", field);
								break;

							#region Extended OBDII Status Fields
							case "RP":
								AddStatus("EngineRPM", val);
								break;
							case "MF":
								AddStatus("MassAirFlowRate", val / 100);
								break;
							case "EL":
								AddStatus("EngineLoad", val);
								break;
							case "TR":
								AddStatus("ThrottlePosition", val);
								break;
							case "ET":
								AddStatus("EngineCoolantTemperature", val);
								break;
							case "FL":
								AddStatus("FuelLevelPercent", val);
								break;
							case "ML":
								AddStatus("MIL", val == 1);
								break;
							case "FC":
								AddStatus("FuelUsed", val / 10);
								break;
							#endregion

							#region Enhanced Analog Sensor Fields
							case "AV1":
								AddStatus("AV1", val);
								break;
							case "SM":
								// Dividing by 3.6 turns 90 into 25.
								AddStatus("MaxSpeed", val / 3.6);
								break;
							case "SS": //SS0000000003
								// This is true when either of the two lowest bits is set. For
								// example, a field of "3" or "1" gives true, and "4" gives false.
								AddStatus("GpsAntennaDisconnected", (i & 3) != 0);
								break;
							#endregion
							default:
								break;
						}
					}
				}


				#endregion Parse GSM & CAN Status fields

				#region Update track point
				
				// Set the value of TrackPoint
				SetTrackPoint(new TrackPoint( new Position(latitude, longitude, gpsHeight), new Velocity(heading, speed, SpeedUnits.Kph), serverUTC, validGPS));
				#endregion
			}
			catch (Exception ex)
			{
				// Any parse or index failure inside the try, including from the CAN decoders, is
				// rethrown as a FormatException that keeps the cause as its inner exception.
				throw new FormatException(string.Format("Could not parse {0}", gpsSen), ex);
			}
		}

		/// <summary>
		/// Reads big-endian fields in order, relying on C#'s left-to-right evaluation of the
		/// offset++ operands. The message needs at least 22 bytes, or indexing throws. For example,
		/// RPM bytes 0x1F 0x40 give 8000 × 0.125 = 1000.
		/// </summary>
		private void ParseCAN1BusMessage(byte[] bArrMessage)
		{
			int offset = 0;
			AddStatus("Engine_RPM", ((bArrMessage[offset++] << 8 | bArrMessage[offset++])) * 0.125);
			AddStatus("Speed", ((bArrMessage[offset++] << 8 | bArrMessage[offset++])) / 256d);
			AddStatus("FuelConsumption", (double)bArrMessage[offset++]);
			AddStatus("FuelLevel", bArrMessage[offset++] * 0.4);
			AddStatus("AxleWeight1", ((bArrMessage[offset++] << 8 | bArrMessage[offset++])) * 0.5);
			AddStatus("AxleWeight2", ((bArrMessage[offset++] << 8 | bArrMessage[offset++])) * 0.5);
			AddStatus("AxleWeight3", ((bArrMessage[offset++] << 8 | bArrMessage[offset++])) * 0.5);
			AddStatus("AxleWeight4", ((bArrMessage[offset++] << 8 | bArrMessage[offset++])) * 0.5);
			AddStatus("EngineTurbochargerBoostPressure", bArrMessage[offset++] * 2d);
			AddStatus("EngineCoolantTemperature", bArrMessage[offset++] - 40d);
			AddStatus("EngineIntakeManifold1Temperature", bArrMessage[offset++] - 40d);
			AddStatus("AcceleratorPedal", bArrMessage[offset++] * 0.4);
			AddStatus("BrakePedalPosition", bArrMessage[offset++] * 0.4);
			AddStatus("ParkingAndTrailerAirPressure", bArrMessage[offset++] * 8d);
			AddStatus("ServiceBrakeAirPressureCircuit1", bArrMessage[offset++] * 8d);
			AddStatus("ServiceBrakeAirPressureCircuit2", bArrMessage[offset++] * 8d);
		}

		/// <summary>
		/// Uses the same layout rules: 8 ASCII bytes, then 2-, 4-, 1- and 2-byte big-endian fields,
		/// 17 bytes in all. ServiceDistance has an offset subtracted, so a raw 0 gives -160635.
		/// </summary>
		private void ParseCAN4BusMessage(byte[] bArrMessage)
		{
			int offset = 0;
			AddStatus("VehicleID", System.Text.Encoding.ASCII.GetString(bArrMessage, offset, 8));
			offset += 8;
			AddStatus("ServiceDistance", ((bArrMessage[offset++] << 8 | bArrMessage[offset++])) * 5d - 160635d);
			AddStatus("EngineHours", ((bArrMessage[offset++] << 24 | bArrMessage[offset++] << 16 | bArrMessage[offset++] << 8 | bArrMessage[offset++])) * 0.05);
			AddStatus("EngineStartedMode", (double)bArrMessage[offset++]);
			AddStatus("TimeABSActive", (double)(bArrMessage[offset++] << 8 | bArrMessage[offset++]));
		}

		/// <summary>
		/// Two 4-byte, two 1-byte and two 2-byte big-endian fields, 14 bytes in all. For example,
		/// an odometer raw value of 200000 gives 1000.
		/// </summary>
		private void ParseCAN2BusMessage(byte[] bArrMessage)
		{
			int offset = 0;
			AddStatus("Odometer", ((bArrMessage[offset++] << 24 | bArrMessage[offset++] << 16 | bArrMessage[offset++] << 8 | bArrMessage[offset++])) * 0.005);
			AddStatus("TotalFuelUsed", ((bArrMessage[offset++] << 24 | bArrMessage[offset++] << 16 | bArrMessage[offset++] << 8 | bArrMessage[offset++])) * 0.5);
			AddStatus("BrakeSwitchApplyTime", (double)bArrMessage[offset++]);
			AddStatus("ClutchSwitchApplyTime", (double)bArrMessage[offset++]);
			AddStatus("TimeCruiseActive", (double)(bArrMessage[offset++] << 8 | bArrMessage[offset++]));
			AddStatus("TimePTOActive", (double)(bArrMessage[offset++] << 8 | bArrMessage[offset++]));
		}
      
    /// <summary>
    /// Each pair of characters becomes one byte, so "0A1F" gives {0x0A, 0x1F}. An odd length is
    /// rejected, and a non-hex pair makes byte.Parse throw.
    /// </summary>
    public static byte[] ConvertHexStringToByteArray(string hexString)
    {
      if (hexString.Length % 2 != 0) {
        throw new ArgumentException ("The binary key cannot have an odd number" + 
          " of digits: {0}", hexString);
      }
      
      byte[] HexAsBytes = new byte[hexString.Length / 2];
      for (int index = 0; index < HexAsBytes.Length; index++) {
        string byteValue = hexString.Substring (index * 2, 2);
        HexAsBytes [index] = byte.Parse (byteValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
      }
      
      return HexAsBytes;
    }
	}
}
