/*
 * Decodes one binary tracking-terminal report into named status values and a single track point.
 * Parse keeps a byte cursor `pos` that every field read moves forward by that field's width. It
 * first reads a fixed default layout, unless the format is user-defined, and then reads the
 * format's extra field codes in their listed order. Values go out through the inherited AddStatus,
 * AddCANStatus and AddFMS helpers. Position, speed, heading and the three times are held in locals
 * and combined into one TrackPoint at the end, followed by CAN bus parsing and storing the
 * consumed length. Zero-terminated text starting with "$FMS" is split into CAN values by
 * _AddSquarell.
 */
using System;
using System.Text;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.ATrack
{
	/// <summary>
	/// Each instance parses its bytes in the constructor, so a built object always holds the
	/// results of one complete, successful Parse.
	/// </summary>
	public class ATrackBinaryReport : ATrackBase
	{
		/// <summary>
		/// Set only on the last line of Parse's try block, so it is never assigned from a report
		/// that failed part-way.
		/// </summary>
		private int m_iReportLength = 0;

		/// <summary>
		/// The base gets null and the work is done by Parse right away. A malformed array makes the
		/// constructor throw FormatException, so the caller gets no instance at all.
		/// </summary>
		public ATrackBinaryReport(byte[] arrData, ReportFormat format) : base(null)
		{
			Parse(arrData, format);
		}
		/// <summary>
		/// A null format means only the fixed default layout is read: both format checks in Parse
		/// test for null before using it, so no extra fields are read.
		/// </summary>
		public ATrackBinaryReport(byte[] arrData) : this(arrData, null)
		{
			
		}

		/// <summary>
		/// Offset just past the last byte Parse consumed, including any extra fields. This tells a
		/// caller how much of the array belonged to this report.
		/// </summary>
		public virtual int ReportLength
		{
			get { return m_iReportLength;  }
		}

		/// <summary>
		/// Works strictly left to right: every field depends on `pos` being exactly where the
		/// previous field ended. A field read with the wrong width therefore shifts every later
		/// field.
		/// </summary>
		protected virtual void Parse(byte[] arrData, ReportFormat format)
		{
			try
			{
				// Default values
				ATrackBinaryParser.TimeType timeType = ATrackBinaryParser.TimeType.NotDetermined;
				// DateTime.MinValue serves as the "not set" marker. The GT, RT and ST extra fields
				// test for it to fill missing times from the one they read.
				DateTime timeGps = DateTime.MinValue,
				         timeReport = DateTime.MinValue,
				         timeServer = DateTime.MinValue;
				bool bValidGpsData = false;
				double lon = 0,
					   lat = 0,
					   elv = 0,
				       vel = 0,
					   hdg = 0;
				int inputOutput = 0;
				// Running read offset into arrData. It starts at 0, so in the user-defined case
				// the extra fields are read from the first byte.
				int pos = 0;

				// Parse variables
				int value;
				string strValue;

				// With a user-defined format the whole fixed layout is skipped. Time type then
				// stays NotDetermined until a GT, RT or ST field detects it.
				if (format != null && format.UserDefinedFormat)
				{
					
				}
				else // parse default protocol
				{
				       
					// long or unix time
					timeType = ATrackBinaryParser.DetectTimeType(arrData, 0);
					// The time type detected at offset 0 fixes the width of all three leading
					// times: 4 bytes each for unix time, 7 bytes each for long time. So they start
					// at 0, 4, 8 or at 0, 7, 14.
					timeGps = (timeType == ATrackBinaryParser.TimeType.UnixTime ? ATrackBinaryParser.ParseUnixTime(arrData, 0) : ATrackBinaryParser.ParseLongTime(arrData, 0)); // GprmcTimeD
					timeReport = (timeType == ATrackBinaryParser.TimeType.UnixTime ? ATrackBinaryParser.ParseUnixTime(arrData, 004) : ATrackBinaryParser.ParseLongTime(arrData, 007)); // UtcTimeD
					timeServer = (timeType == ATrackBinaryParser.TimeType.UnixTime ? ATrackBinaryParser.ParseUnixTime(arrData, 008) : ATrackBinaryParser.ParseLongTime(arrData, 014)); // ServerTimeD
					// First byte after the three times: 3×4 = 12 for unix time, 3×7 = 21 for long
					// time.
					pos = (timeType == ATrackBinaryParser.TimeType.UnixTime ? 12 : 21);

					// gps points
					lon = ATrackBinaryParser.ParseInt32(arrData, pos) / 1e6; pos += 4; // LongitudeF
					// Coordinates are signed 32-bit integers in millionths of a degree. For
					// example, raw 52370216 becomes 52.370216 and raw -4123456 becomes -4.123456.
					lat = ATrackBinaryParser.ParseInt32(arrData, pos) / 1e6; pos += 4; // LatitudeF
					// The raw unsigned 16-bit course is used unscaled as the heading passed to
					// Velocity.
					hdg = ATrackBinaryParser.ParseUInt16(arrData, pos); pos += 2;		// CourseD

					// sequence number
					int mask = arrData[pos++];
					// The one byte is stored twice: as the numeric ReportID and as a true flag
					// whose name ends with the byte's decimal value. Byte 3 gives ReportID 3 and
					// "Report3" = true.
					AddStatus("ReportID", (double)mask);			              // Sequence
					AddStatus("Report" + mask, true);
					
					// <unsigned long> Total travelled distance accumulated in meters
					AddStatus("OdometerAcc", ATrackBinaryParser.ParseUInt32(arrData, pos) * 100.0); pos += 4;

					// <unsigned int> The HDOP value from the GPS receiver with one decimal point
					AddStatus("HDOP", ATrackBinaryParser.ParseUInt16(arrData, pos) * 0.1); pos += 2;      

					// Input/Output
					inputOutput = arrData[pos++];
					// The input byte is decoded by the inherited ParseInput. The output byte
					// further down reuses the same local and goes to ParseOutput.
					ParseInput(inputOutput);
					// The 16-bit speed is kept raw and later given to Velocity as km/h.
					vel = ATrackBinaryParser.ParseUInt16(arrData, pos); pos += 2;  // Speed

					// The output byte comes after the two speed bytes, so inputs, speed and
					// outputs must be read in exactly this order.
					inputOutput = arrData[pos++];
					ParseOutput(inputOutput);
					
					// Static Voltage1 & fuel gauge
					AddStatus("AnalogInput1", ATrackBinaryParser.ParseUInt16(arrData, pos) * 0.001);
					// Both statuses come from the same two bytes with different scales. Raw 1250
					// gives AnalogInput1 1.25 and FuelGauge 12.5. The cursor moves past the two
					// bytes only once.
					AddStatus("FuelGauge", ATrackBinaryParser.ParseUInt16(arrData, pos) * 0.01);
					pos += 2;

					// DriverID
					strValue = ATrackBinaryParser.ParseBinaryString(arrData, pos);
					// When a string comes back, the cursor skips its characters plus one byte
					// ("AB" moves pos by 3). On null only a single byte is skipped.
					if (strValue != null)
					{
						pos += strValue.Length + 1;
						AddStatus("DriverID", strValue);
					}
					else pos++;

					// potential temperature value sensor 1
					value = ATrackBinaryParser.ParseInt16(arrData, pos); pos += 2;
					// Sensor 1 is always read as a signed 16-bit value. A report too short for it
					// throws, and the catch turns that into FormatException.
					ParseTemperature(value, 1);

					// Sensor 2 is read only when at least two more bytes remain, so reports that
					// end after sensor 1 still parse.
					if (arrData.Length >= pos + 2)
					{
						// potential temperature value sensor 2
						value = ATrackBinaryParser.ParseInt16(arrData, pos); pos += 2;
						ParseTemperature(value, 2);
					}

					// Text message
					int text_len = 0;
					// Text is accepted only if a zero byte ends it within the array. Without one,
					// no text is stored and `pos` is not moved.
					bool zeroFound = false;
					// text_len counts the bytes from `pos` up to but not including the first zero
					// byte. If arrData[pos] is already zero, text_len stays 0.
					while (arrData.Length > pos + text_len)
					{
						if (arrData[pos + text_len] == 0x00)
						{
							zeroFound = true;
							break;
						}
						text_len++;
					}
					if (zeroFound)
					{
						// The bytes are decoded as ASCII, so bytes above 127 do not come through
						// as their original characters.
						string text = Encoding.ASCII.GetString(arrData, pos, text_len);
						if (!string.IsNullOrEmpty(text))
						{
                            // Long text is split at 255 characters: a 300-character text gives
                            // TextMessage with 255 characters and TextMessage2 with the remaining
                            // 45. Shorter text sets TextMessage2 to an empty string.
                            if (text.Length <= 255) {
                                AddStatus("TextMessage", text);
                                AddStatus("TextMessage2", "");
                            }
                            else
                            {
                                AddStatus("TextMessage", text.Substring(0, 255));
                                AddStatus("TextMessage2", text.Substring(255)); 
                            }
						}

						// Extract ISO commands
						_AddSquarell(text);
						// Skips the text and its zero terminator. An empty text still moves the
						// cursor by one byte.
						pos += text_len + 1;
					}
				}
                // The codes are handled in list order, and that order must match the byte order of
                // the report, since each case moves `pos` by its own width. This block also runs
                // after the default layout when the format is not user-defined.
                if (format != null && format.ExtraFields != null)
                {
                    // A code that matches no case and does not start with JO, JH or JL consumes no
                    // bytes.
                    foreach (string s in format.ExtraFields)
                    {
                        switch (s)
                        {
                            // The IMSI is 8 bytes read as an unsigned 64-bit number and stored as
                            // its decimal string.
                            case "CB": AddStatus("IMSI", ATrackBinaryParser.ParseUInt64(arrData, pos).ToString()); pos += 8; break;
                            // Uses the same string rule as DriverID: string length plus one byte,
                            // or one byte when null.
                            case "CD": strValue = ATrackBinaryParser.ParseBinaryString(arrData, pos);
								if (strValue != null) { pos += strValue.Length + 1; AddStatus("SIM CID", strValue); }
								else pos++;
                                break;
                            // True only when the byte equals exactly 1.
                            case "PS": AddStatus("MainPowerLost", arrData[pos++] == 1); break;
                            // CU is accepted but consumes no bytes and stores nothing.
                            case "CU": break;
                            case "SA": AddStatus("SatelliteCount", (double)arrData[pos++]); break;
                            // Tenths of a volt: raw 124 gives 12.4. BackupBattery below uses the
                            // same scale.
                            case "MV": AddStatus("MainPower", ATrackBinaryParser.ParseUInt16(arrData, pos) / 10.0); pos += 2; break;
                            case "BV": AddStatus("BackupBattery", ATrackBinaryParser.ParseUInt16(arrData, pos) / 10.0); pos += 2; break;
                            case "GQ": AddStatus("GsmSignalLevel", (double)arrData[pos++]); break;
                            case "CE": AddStatus("CellID", (double)ATrackBinaryParser.ParseUInt32(arrData, pos)); pos += 4; break;
                            case "LC": AddStatus("LAC", (double)ATrackBinaryParser.ParseUInt16(arrData, pos)); pos += 2; break;
                            // One 32-bit value holds both codes: MCC = cn / 100 (integer division)
                            // and MNC = cn % 100. Raw 26201 gives MCC 262 and MNC 1.
                            case "CN": {
                                uint cn = ATrackBinaryParser.ParseUInt32(arrData, pos);
                                AddStatus("MCC", (double)(cn / 100));
                                AddStatus("MNC", (double)(cn % 100));
                                pos += 4;
                                break;
                            }
                            case "RL": AddStatus("RXLEV", (double)arrData[pos++]); break;
                            case "PC": AddStatus("PulseCount", (double)ATrackBinaryParser.ParseUInt32(arrData, pos)); pos += 4; break;
                            // Altitude goes into elv, which becomes the third coordinate of the
                            // final Position. It stays 0 when AT is absent.
                            case "AT": elv = ATrackBinaryParser.ParseUInt32(arrData, pos); pos += 4; break;
                            case "GS": AddStatus("GsmStatus", (double)arrData[pos++]); break;
                            // Leading zero bytes are skipped first. Then up to 20 non-zero bytes
                            // are taken, because the loop still runs when strLength is 19. The
                            // ending zero byte is not consumed.
                            case "VN":
                                while (pos < arrData.Length && arrData[pos] == 0) { pos++; }

								int strStart = pos;
								int strLength = 0;
								while (pos + strLength < arrData.Length && strLength <= 19 && arrData[pos + strLength] != 0)
								{
									strLength++;
								}
								pos += strLength;
                                // No VIN status is added when no non-zero byte followed.
                                if (strLength > 0) AddStatus("VIN", Encoding.ASCII.GetString(arrData, strStart, strLength));
                                break;
                            case "MF": AddStatus("MassAirFlowRate", ATrackBinaryParser.ParseUInt16(arrData, pos) / 100.0); pos += 2; break;
                            case "EL": AddStatus("EngineLoad", (double)arrData[pos++]); break;
                            case "TR": AddStatus("ThrottlePosition", (double)arrData[pos++]); break;
                            case "ET": AddStatus("EngineCoolantTemperature", (double)ATrackBinaryParser.ParseInt16(arrData, pos)); pos += 2; break;
                            case "FL": AddStatus("FuelLevelPercent", (double)arrData[pos++]); break;
                            // The byte is compared with 1.0 after promotion to double, so only an
                            // exact 1 counts as true.
                            case "ML": AddStatus("MIL", arrData[pos++] == 1.0); break;
                            // Stored through AddCANStatus rather than AddStatus, in tenths: raw
                            // 12345 gives 1234.5.
                            case "FC": AddCANStatus("FuelUsed", ATrackBinaryParser.ParseUInt32(arrData, pos) / 10.0); pos += 4; break;
                            // CI is read only to move the cursor past it; its value is thrown
                            // away.
                            case "CI":
                                {
                                    string str = ATrackBinaryParser.ParseBinaryString(arrData, pos);
                                    if (str != null) pos += str.Length + 1;
                                    else pos++;
                                    break;
                                }
                            case "AV1": AddStatus("AV1", (double)ATrackBinaryParser.ParseUInt16(arrData, pos)); pos += 2; break;
                            // Divided by 3.6, so raw 36 gives 10.
                            case "SM": AddStatus("MaxSpeed", ATrackBinaryParser.ParseUInt16(arrData, pos) / 3.6); pos += 2; break;
                            // GL and MA stop parsing. The exception is caught below and becomes
                            // the inner exception of the outer FormatException, so the whole
                            // report is rejected.
                            case "GL": throw new FormatException("Extra Field " + s + ", send Terminal data to support@helpdesk.example"); 
                            case "MA": throw new FormatException("Extra Field " + s + ", send Terminal data to support@helpdesk.example");
                            // Only the two lowest bits count: 0x01, 0x02 and 0x03 give true, while
                            // 0x04 gives false.
                            case "SS": AddStatus("GpsAntennaDisconnected", (arrData[pos++] & 0x03) != 0); break;
                            // SS1, SS2 and SS3 each use one byte, and any non-zero value counts as
                            // true.
                            case "SS1": AddStatus("GpsAntennaDisconnected", (arrData[pos++] != 0x00)); break;
                            case "SS2": AddStatus("GpsAntennaShortCircuit", (arrData[pos++] != 0x00)); break;
                            case "SS3": AddStatus("GpsSignalTimeout", (arrData[pos++] != 0x00)); break;
                            case "EG": AddStatus("EngineOn", arrData[pos++] == 1.0); break;
                            case "GT": // utc gps time
                                // When the fixed layout was skipped, the first time field found
                                // detects the type, and RT and ST reuse it. Each time takes 4
                                // bytes for unix time or 7 for long time.
                                if (timeType == ATrackBinaryParser.TimeType.NotDetermined) timeType = ATrackBinaryParser.DetectTimeType(arrData, pos);
                                timeGps = (timeType == ATrackBinaryParser.TimeType.UnixTime ? ATrackBinaryParser.ParseUnixTime(arrData, pos) : ATrackBinaryParser.ParseLongTime(arrData, pos));
							    pos += (timeType == ATrackBinaryParser.TimeType.UnixTime ? 4 : 7);
                                // Times that are still unset take the GPS time. A report with only
                                // GT ends up with all three times equal. RT and ST below fill the
                                // others in the same way.
                                timeReport = (timeReport == DateTime.MinValue ? timeGps : timeReport);
                                timeServer = (timeServer == DateTime.MinValue ? timeGps : timeServer);
                                break;
                            case "RT": // rtc report time
                                if (timeType == ATrackBinaryParser.TimeType.NotDetermined) timeType = ATrackBinaryParser.DetectTimeType(arrData, pos);
                                timeReport = (timeType == ATrackBinaryParser.TimeType.UnixTime ? ATrackBinaryParser.ParseUnixTime(arrData, pos) : ATrackBinaryParser.ParseLongTime(arrData, pos));
							    pos += (timeType == ATrackBinaryParser.TimeType.UnixTime ? 4 : 7);
                                timeGps = (timeGps == DateTime.MinValue ? timeReport : timeGps);
                                timeServer = (timeServer == DateTime.MinValue ? timeReport : timeServer);
                                break;
                            case "ST": // server time
                                if (timeType == ATrackBinaryParser.TimeType.NotDetermined) timeType = ATrackBinaryParser.DetectTimeType(arrData, pos);
                                timeServer = (timeType == ATrackBinaryParser.TimeType.UnixTime ? ATrackBinaryParser.ParseUnixTime(arrData, pos) : ATrackBinaryParser.ParseLongTime(arrData, pos));
							    pos += (timeType == ATrackBinaryParser.TimeType.UnixTime ? 4 : 7);
                                timeGps = (timeGps == DateTime.MinValue ? timeServer : timeGps);
                                timeReport = (timeReport == DateTime.MinValue ? timeServer : timeReport);
                                break;

                            // GPS data
                            case "LG": lon = ATrackBinaryParser.ParseInt32(arrData, pos) / 1e6; pos += 4; break;
                            // Same millionths-of-a-degree scale as the fixed layout. A later LG or
                            // LA overwrites values read earlier.
                            case "LA": lat = ATrackBinaryParser.ParseInt32(arrData, pos) / 1e6; pos += 4; break;
                            case "HD": hdg = ATrackBinaryParser.ParseUInt16(arrData, pos); pos += 2; break;
                            // Unlike the fixed layout, RD stores only the numeric ReportID, not
                            // the extra "Report" + number flag.
                            case "RD": AddStatus("ReportID", (double)arrData[pos++]); break;
							case "OD": AddStatus("OdometerAcc", ATrackBinaryParser.ParseUInt32(arrData, pos) * 100.0); pos += 4; break;
                            case "HP": AddStatus("HDOP", ATrackBinaryParser.ParseUInt16(arrData, pos) * 0.1); pos += 2; break;
                            
                            // input/output
                            case "IN0": AddStatus("Input0", arrData[pos] != 0); AddStatus("Ignition", arrData[pos++] != 0); break;
                            // Each input and output code uses one byte, and any non-zero value
                            // counts as true. IN0 also sets Ignition from the same byte.
                            case "IN1": AddStatus("Input1", arrData[pos++] != 0); break;
                            case "IN2": AddStatus("Input2", arrData[pos++] != 0); break;
                            case "IN3": AddStatus("Input3", arrData[pos++] != 0); break;
                            case "IN4": AddStatus("Input4", arrData[pos++] != 0); break;
                            case "IN5": AddStatus("Input5", arrData[pos++] != 0); break;
                            // Replaces the speed read by the fixed layout. The value is raw and
                            // treated as km/h.
                            case "VS": vel = ATrackBinaryParser.ParseUInt16(arrData, pos); pos += 2; break;
                            case "OP0": AddStatus("Output0", arrData[pos++] != 0); break;
                            case "OP1": AddStatus("Output1", arrData[pos++] != 0); break;
                            case "OP2": AddStatus("Output2", arrData[pos++] != 0); break;
                            case "OP3": AddStatus("Output3", arrData[pos++] != 0); break;
                            // Same double reading as the fixed layout: two bytes become both
                            // AnalogInput1 (×0.001) and FuelGauge (×0.01).
                            case "AN1": AddStatus("AnalogInput1", ATrackBinaryParser.ParseUInt16(arrData, pos) * 0.001);
                                AddStatus("FuelGauge", ATrackBinaryParser.ParseUInt16(arrData, pos) * 0.01);
                                pos += 2; break;
                            case "AN2": AddStatus("AnalogInput2", ATrackBinaryParser.ParseUInt16(arrData, pos) * 0.001); pos += 2; break;
                            case "AN3": AddStatus("AnalogInput3", ATrackBinaryParser.ParseUInt16(arrData, pos) * 0.001); pos += 2; break;
                            // Uses the same string rule as DriverID in the fixed layout.
                            case "DD": strValue = ATrackBinaryParser.ParseBinaryString(arrData, pos);
                                if (strValue != null) { pos += strValue.Length+1; AddStatus("DriverID", strValue); }
                                else pos++;
                                break;
                            // Each sensor reads two bytes as an unsigned 16-bit value and passes
                            // the sensor number to ParseTemperature.
                            case "TP1": value = ATrackBinaryParser.ParseUInt16(arrData, pos); pos += 2; ParseTemperature(value, 1); break;
                            case "TP2": value = ATrackBinaryParser.ParseUInt16(arrData, pos); pos += 2; ParseTemperature(value, 2); break;
                            case "TP3": value = ATrackBinaryParser.ParseUInt16(arrData, pos); pos += 2; ParseTemperature(value, 3); break;
                            case "TP4": value = ATrackBinaryParser.ParseUInt16(arrData, pos); pos += 2; ParseTemperature(value, 4); break;
                            // Splits at 255 characters like the fixed-layout text. This text is
                            // not passed to _AddSquarell.
                            case "MS":
                                strValue = ATrackBinaryParser.ParseBinaryString(arrData, pos);
                                if (strValue != null) {
                                    pos += strValue.Length + 1;
                                    if (strValue.Length <= 255)
                                    {
                                        AddStatus("TextMessage", strValue);
                                        AddStatus("TextMessage2", "");
                                    }
                                    else
                                    {
                                        AddStatus("TextMessage", strValue.Substring(0, 255));
                                        AddStatus("TextMessage2", strValue.Substring(255));
                                    }
                                }
                                else pos++;
                                break;
                            case "MT": AddStatus("Motion", arrData[pos++] == 1.0); break;
                            case "IP": AddStatus("Impact", arrData[pos++] == 1.0); break;
                            case "CR": AddStatus("HomeNetwork", arrData[pos++] == 1.0); break;
                            // DT skips one byte and stores nothing.
                            case "DT":
                                pos++;
                                break;
                            default:
                                {
                                    // The prefix sets the width passed with the full code to
                                    // AddFMS: JO uses 1 byte, JH uses 2 and JL uses 4.
                                    if (s.StartsWith("JO"))
                                    {
                                        AddFMS(s, arrData[pos++]);
                                    }
                                    else if (s.StartsWith("JH"))
                                    {
                                        AddFMS(s, (uint)ATrackBinaryParser.ParseUInt16(arrData, pos)); pos += 2;
                                    }
                                    else if (s.StartsWith("JL"))
                                    {
                                        AddFMS(s, ATrackBinaryParser.ParseUInt32(arrData, pos)); pos += 4;
                                    }
                                    break;
                                }
                        }
                    }
                }

				// Update the position based on all parsed data
				bValidGpsData = ((timeReport - timeGps).TotalSeconds < 60);
				// The fix counts as valid when report time minus GPS time is under 60 seconds. A
				// 30-second gap is valid, a 90-second gap is not, and a GPS time after the report
				// time gives a negative gap, which is also valid. If no time was read, both are
				// MinValue, the gap is 0 and the fix is valid.
				SetTrackPoint(new TrackPoint(new Position(lon, lat, elv), new Velocity((double)vel, hdg, SpeedUnits.Kph), timeReport, bValidGpsData));

				// Parse CAN Bus messages
				ParseCANBusData();

				// Reached only after all fields and ParseCANBusData succeed.
				m_iReportLength = pos;
			}
			catch (Exception ex)
			{
				// Any failure, such as reading past the end of the array or the GL and MA fields,
				// becomes one FormatException that carries the original exception.
				throw new FormatException("Could not parse binary message", ex);
			}
		}

        /// <summary>
        /// Handles only text that starts with "$FMS". It splits on commas and picks a layout by the
        /// variant prefix. Numbers are parsed with the invariant culture, and a field that does not
        /// parse is skipped without stopping the others. Flag fields are true only for the exact
        /// text "1".
        /// </summary>
        private void _AddSquarell(string strField)
        {
            if (strField.IndexOf("$FMS") == 0)
            {
                double d = 0;
                String[] fields = strField.Split(',');
                if (strField.IndexOf("$FMS1") == 0)
                {
                    // Needs the prefix plus 20 values. With fewer fields nothing is stored, so one
                    // short sentence cannot fill only some of its values.
                    if (fields.Length < 21) return;
                    if (double.TryParse(fields[1], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_Odometer", d * 5);
                    if (double.TryParse(fields[2], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_TotalFuel", d / 2);
                    if (double.TryParse(fields[3], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_EngineHours", d / 20);
                    if (double.TryParse(fields[4], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_ActualSpeed", d / 36);
                    if (double.TryParse(fields[5], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_ActualEngineSpeed", d / 8);
                    if (double.TryParse(fields[6], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_ActualEngineTorque", d);
                    // The switch flags compare text directly: "1" is true, and any other text,
                    // including "1.0", is false.
                    AddCANStatus("CAN_KickdownSwitch", fields[7] == "1" );
                    if (double.TryParse(fields[8], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_AcceleratorPedalPosition", d * 0.4);
                    AddCANStatus("CAN_BrakeSwitch", fields[9] == "1");
                    AddCANStatus("CAN_ClutchSwitch", fields[10] == "1");
                    AddCANStatus("CAN_CruiseActive", fields[11] == "1");
                    if (double.TryParse(fields[12], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_PTOActive", d);
                    if (double.TryParse(fields[13], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_FuelLevel", d * 0.4);
                    if (double.TryParse(fields[14], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_EngineTemperature", d);
                    if (double.TryParse(fields[15], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_TurboPressure", d * 2000);                    
                    if (double.TryParse(fields[16], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_AxleWeight0", d * 0.5);
                    if (double.TryParse(fields[17], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_AxleWeight1", d * 0.5);                    
                    if (double.TryParse(fields[18], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_AxleWeight2", d * 0.5);                    
                    if (double.TryParse(fields[19], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_AxleWeight3", d * 0.5);
                    if (double.TryParse(fields[20], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_ServiceDistance", d * 100);
                }
                else if (strField.IndexOf("$FMS2") == 0)
                {
                    // Needs the prefix plus 10 values. The vehicle ID and registration are stored
                    // as text without checking.
                    if (fields.Length < 11) return;
                    AddCANStatus("CAN_VehicleID", fields[1]);
                    AddCANStatus("CAN_VehicleRegNumber", fields[2]);
                    if (double.TryParse(fields[3], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_Year", d);
                    if (double.TryParse(fields[4], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_Month", d);
                    if (double.TryParse(fields[5], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_Day", d * 0.25);
                    if (double.TryParse(fields[6], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_Hours", d);
                    if (double.TryParse(fields[7], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_Minutes", d);
                    if (double.TryParse(fields[8], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_Seconds", d * 0.25);
                    if (double.TryParse(fields[9], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_LocalMinuteOffset", d);
                    if (double.TryParse(fields[10], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_LocalHourOffset", d);
                }
                else if (strField.IndexOf("$FMS3") == 0)
                {
                    // Needs the prefix plus 17 values. It stores the odometer and total fuel under
                    // the same names and scales as the "$FMS1" layout, so whichever sentence is
                    // parsed last sets them.
                    if (fields.Length < 18) return;
                    AddCANStatus("CAN_TachoDriveRecognise", (fields[1] == "1"));
                    if (double.TryParse(fields[2], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_TachoWorkStateDrive1", d);
                    if (double.TryParse(fields[3], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_TachoWorkStateDrive2", d);
                    AddCANStatus("CAN_TachoOverspeed", (fields[4] == "1"));
                    AddCANStatus("CAN_TachoDriver1CardPresent", (fields[5] == "1"));
                    AddCANStatus("CAN_TachoDriver2CardPresent", (fields[6] == "1"));
                    if (double.TryParse(fields[7], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_TachoTimeStateDriver1", d);
                    if (double.TryParse(fields[8], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_TachoTimeStateDriver2", d);
                    if (double.TryParse(fields[9], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_TachoDirection", d);
                    if (double.TryParse(fields[10], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_TachoPerformance", d);
                    AddCANStatus("CAN_TachoHandlingInfo", (fields[11] == "1"));
                    AddCANStatus("CAN_TachoEvent", (fields[12] == "1"));
                    if (double.TryParse(fields[13], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_TachoVehicleSpeed", d / 3.6);
                    AddCANStatus("CAN_Driver1ID", fields[14]);
                    AddCANStatus("CAN_Driver2ID", fields[15]);
                    if (double.TryParse(fields[16], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_Odometer", d * 5);
                    if (double.TryParse(fields[17], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_TotalFuel", d / 2);
                }
                else if (strField.IndexOf("$FMS4") == 0)
                {
                    // Needs the prefix plus 14 values. The fuel values and the speed duration are
                    // in tenths, and the other values are stored unscaled.
                    if (fields.Length < 15) return;
                    if (double.TryParse(fields[1], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_DurationDriving", d);
                    if (double.TryParse(fields[2], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_DurationCruiseActive", d);
                    if (double.TryParse(fields[3], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_IdlingTime", d);
                    if (double.TryParse(fields[4], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_FuelusedDuringIdle", d /10.0);
                    if (double.TryParse(fields[5], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_DurationOfPTO", d);
                    if (double.TryParse(fields[6], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_FuelusedDuringPTO", d / 10.0);
                    if (double.TryParse(fields[7], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_NumberOfBrakeApplications", d);
                    if (double.TryParse(fields[8], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_ThHBrake", d);
                    if (double.TryParse(fields[9], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_NumberOfClutchPresses", d);
                    if (double.TryParse(fields[10], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_IdleDuration", d);
                    if (double.TryParse(fields[11], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_DurationEngineTorque", d);
                    if (double.TryParse(fields[12], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_DurationSpeed", d / 10.0);
                    if (double.TryParse(fields[13], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_DurationRPM", d);
                    if (double.TryParse(fields[14], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d))
                        AddCANStatus("CAN_DurationOfAcceleration", d);
                }             
            }
        }


        /// <summary>
        /// Throws NotSupportedException on every call.
        /// </summary>
        protected override Sentence BuildSentence()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Does nothing; all decoding comes from the byte array in Parse.
		/// </summary>
		protected override void ParseSentence(Sentence sentence)
		{
		}

		/// <summary>
		/// Returns the same fixed text for every report, whatever its content.
		/// </summary>
		public override string ToString()
		{
			return "report";
		}
	}
}
