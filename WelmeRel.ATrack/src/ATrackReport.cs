/*
 * Turns one ATrack report sentence into a track point and a set of named status values. The
 * constructor passes the sentence to _ParseSentence, which works in two stages. First it reads
 * fixed positional fields, unless the report uses a user-defined format. These include a free-text
 * field that may carry fuel tags, FMS vehicle data or tyre data. Then it applies named extra
 * fields, matched against the fields at the end of the sentence. Time, position, speed and heading
 * are built up across both stages, with extra fields overriding positional ones. Any exception
 * along the way is rethrown as a FormatException.
 */
using System;

using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.ATrack
{
	/// <summary>
	/// A report is any sentence that ATrackAT.IsAT does not accept; all parsing happens at
	/// construction.
	/// </summary>
	public class ATrackReport : ATrackBase
	{
		/// <summary>
		/// The base takes the sentence first, then the whole parse runs here, so a sentence that
		/// cannot be parsed makes the constructor throw FormatException instead of returning a
		/// partly filled report.
		/// </summary>
		public ATrackReport(ATrackSentence sen, ReportFormat format) : base(sen)
		{
			_ParseSentence(sen, format);
		}

		/// <summary>
		/// Declared with 'new', so it hides the base IsReport and the static type named at the call
		/// decides which one runs. A sentence qualifies when it is non-null, is not accepted by
		/// ATrackAT.IsAT and has more than two bytes; a 2-byte sentence never qualifies.
		/// </summary>
		public static new bool IsReport(ATrackSentence sen)
		{
			return (sen != null
			        && !ATrackAT.IsAT(sen)
			        && sen.ToByteArray().Length > 2);
		}

		protected override Sentence BuildSentence()
		{
			throw new System.NotImplementedException("ATrackReport.BuildSentence() The method or operation is not implemented.");
		}

		protected override void ParseSentence(Sentence sentence)
		{
		}

		#region Private Functions

		/// <summary>
		/// Both stages share the local time, position and speed values. Positional fields come
		/// first, extra fields second and may fill in or overwrite those values, then the track
		/// point is set and the CAN bus data processed.
		/// </summary>
		private void _ParseSentence(Sentence sentence, ReportFormat format)
		{
			ATrackSentence sen = sentence as ATrackSentence;
			
			// Repeats the IsReport test, so a sentence reaching this method by any path must pass
			// the same non-AT and length check.
			if (sen == null || !ATrackReport.IsReport(sen))
				throw new System.FormatException(string.Format("Not a ATrack report {0}", sen));

			// Every exception raised inside, including Parse failures on mandatory positional
			// fields, is rethrown by the catch at the end as a FormatException.
			try
			{
				// When the sentence has a sequence header, ATrackSentence returns the IMEI from
				// field 4, so report data starts at field 5; otherwise it starts at field 0. Every
				// field index below is relative to this offset.
				int iFieldOffset = (sen.IMEI == null) ? 0 : 5;
				// A null format means the fixed positional layout with no extra field names,
				// unless the sentence itself supplies names further down.
				bool bUserDefinedFormat = (format != null) ? format.UserDefinedFormat : false;
				string[] arrExtraFields = (format != null) ? format.ExtraFields : null;

				// MinValue marks a time as not yet known; the GT, RT and ST extra fields test for
				// it when filling the other two times.
				System.DateTime trackTime = System.DateTime.MinValue;
				System.DateTime transTime = System.DateTime.MinValue;
				System.DateTime statusTime = System.DateTime.MinValue;
				bool bPositionFix = false;
				double lon = 0;
				double lat = 0;
				double heading = 0;
				double speedKph = 0;
				double alt = 0;
				double tmpVal = 0;
				int tmpInt32 = 0;

				// A first data field beginning with '%' switches to user-defined format and
				// supplies the extra field names, replacing any from format. For example,
				// '%GT%LA%LG' yields GT, LA and LG.
				if (sen.GetField(iFieldOffset + 0).StartsWith("%"))
                {
					bUserDefinedFormat = true;
					arrExtraFields = sen.GetField(iFieldOffset + 0).Split( new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries );
				}
				
				if (bUserDefinedFormat)
				{
					// Nothing
				}
				else
				{
					// Fixed layout: data fields 0 to 2 are the three times, 3 and 4 the position,
					// 5 the heading and 10 the speed. The remaining positions up to 16 are
					// optional values read with TryParse.
					trackTime = ATrackParser.ParseATrackDateTime(sen.GetField(iFieldOffset + 0));
					transTime = ATrackParser.ParseATrackDateTime(sen.GetField(iFieldOffset + 1));
					statusTime = ATrackParser.ParseATrackDateTime(sen.GetField(iFieldOffset + 2));

					// Coordinates arrive in millionths of a degree, so 18063000 becomes 18.063.
					// These Parse calls throw on a missing or non-numeric field, which ends the
					// whole parse.
					lon = double.Parse(sen.GetField(iFieldOffset + 3))*0.000001;
					lat = double.Parse(sen.GetField(iFieldOffset + 4))*0.000001;
					heading = double.Parse(sen.GetField(iFieldOffset + 5), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);
					speedKph = double.Parse(sen.GetField(iFieldOffset + 10), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);
					// The fixed layout carries no altitude; only an AT extra field sets one.
					alt = 0.0;

					if (int.TryParse(sen.GetField(iFieldOffset + 6), System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpInt32))
					{
						// Adds both a numeric ReportID and a per-report flag, so report 101 gives
						// ReportID 101 and Report101 true.
						AddStatus("ReportID", (double)tmpInt32);
						AddStatus("Report" + tmpInt32, true);
					}

					if (double.TryParse(sen.GetField(iFieldOffset + 7), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
					{
						if (tmpVal != 0.0)
						{
							tmpVal *= 100;	// Convert to 10-thousands of a meter
							AddStatus("OdometerAcc", tmpVal);
						}
					}

					if (double.TryParse(sen.GetField(iFieldOffset + 8), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
					{
						// The raw value is in tenths, so 12 gives HDOP 1.2.
						tmpVal *= 0.1;
						AddStatus("HDOP", tmpVal);
					}

					// A field that is not an integer simply leaves inputs or outputs unreported
					// instead of failing the parse.
					if (int.TryParse(sen.GetField(iFieldOffset + 9), out tmpInt32))
						ParseInput(tmpInt32);

					if (int.TryParse(sen.GetField(iFieldOffset + 11), out tmpInt32))
						ParseOutput(tmpInt32);

					if (double.TryParse(sen.GetField(iFieldOffset + 12), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
					{
						// One raw value feeds two statuses at different scales: 2500 gives
						// AnalogInput1 2.5 and FuelGauge 25.
						AddStatus("AnalogInput1", tmpVal * 0.001); 
						AddStatus("FuelGauge", tmpVal * 0.01); 
					}

					if (!string.IsNullOrEmpty(sen.GetField(iFieldOffset + 13)))
					{
						AddStatus("DriverID", sen.GetField(iFieldOffset + 13));
					}

					// Fields 14 and 15 go to temperature slots 1 and 2 through ParseTemperature.
					if (double.TryParse(sen.GetField(iFieldOffset + 14), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
						ParseTemperature(tmpVal, 1);

					if (double.TryParse(sen.GetField(iFieldOffset + 15), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
						ParseTemperature(tmpVal, 2);

					// Field 16 is free text. Its prefix decides which parser, if any, reads data
					// from it and from the fields that follow it.
					string textMessage = sen.GetField(iFieldOffset + 16);
					
					if (!string.IsNullOrEmpty(textMessage))
					{
						// Strip quotes and end-of-file character
						textMessage = textMessage.Trim(new char[] {'"', (char)0x1A});

						// A message made only of quotes and 0x1A characters adds no TextMessage
						// status.
						if (textMessage.Length > 0)
					    {
							string message = textMessage;

							// Text longer than 255 characters is split, so a 300-character message
							// gives 255 characters in TextMessage and 45 in TextMessage2.
							// TextMessage2 is set in both branches, empty when no split is needed.
							if (message.Length > 255)
							{
								AddStatus("TextMessage", message.Substring(0, 255));
								AddStatus("TextMessage2", message.Substring(255));
							}
							else
							{
								AddStatus("TextMessage", message);
								AddStatus("TextMessage2", "");
							}
					    }

						// A FULS: message holds key=value tags separated by spaces or colons, as
						// in 'FULS:F=12.5 t=3 N=7'. F, t and N map to three RS232 analog values;
						// any other key, or a non-numeric value, is ignored.
						if (textMessage.IndexOf("FULS:") == 0)
						{
							string[] arrTags = textMessage.Split(new char[] {' ', ':'});
							foreach (string sTag in arrTags)
							{
								string[] arrTag = sTag.Split(new char[] {'='});
								
								if (arrTag.Length == 2 && double.TryParse(arrTag[1], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
								{
									switch (arrTag[0])
									{
										case "F":
											AddStatus("RS232_Analog1", tmpVal);
											break;
										case "t":
											AddStatus("RS232_Analog2", tmpVal);
											break;
										case "N":
											AddStatus("RS232_Analog3", tmpVal);
											break;
									}
								}
							}
						}
						else if (textMessage.IndexOf("$FMS") == 0)
						{
							// Vehicle data
							if (textMessage.IndexOf("$FMS1") == 0)
							{
								// FMS values are not in the text itself but in the sentence fields
								// after it, starting at data field 17. Their layout depends on the
								// digit after $FMS, and any other suffix adds nothing.
								if (double.TryParse(sen.GetField(iFieldOffset + 17), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_Odometer", tmpVal * 5.0);	// Resolution 0.05 km, convert into meters
								if (double.TryParse(sen.GetField(iFieldOffset + 18), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_TotalFuel", tmpVal * 0.5);	// Resolution 0.5 l/h
								if (double.TryParse(sen.GetField(iFieldOffset + 19), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_EngineHours", tmpVal / 20.0);	// Resolution 0.05 h
								// The raw value is divided by 36, so 360 gives 10.
								if (double.TryParse(sen.GetField(iFieldOffset + 20), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_ActualSpeed", tmpVal / 36.0);
								if (double.TryParse(sen.GetField(iFieldOffset + 21), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_ActualEngineSpeed", tmpVal * 0.125);	// Resolution 1/8 RPM
								if (double.TryParse(sen.GetField(iFieldOffset + 22), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_ActualEngineTorque", tmpVal);
								// Switch fields are true only for the exact string "1"; an empty
								// field or any other value gives false, so these statuses are
								// added on every $FMS1 message.
								AddCANStatus("CAN_KickdownSwitch", sen.GetField(iFieldOffset + 23) == "1");
								if (double.TryParse(sen.GetField(iFieldOffset + 24), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_AcceleratorPedalPosition", tmpVal * 0.4);	// Raw (0-250) -> Normalized to 0-100
								AddCANStatus("CAN_BrakeSwitch", sen.GetField(iFieldOffset + 25) == "1");
								AddCANStatus("CAN_ClutchSwitch", sen.GetField(iFieldOffset + 26) == "1");
								AddCANStatus("CAN_CruiseActive", sen.GetField(iFieldOffset + 27) == "1");
								if (double.TryParse(sen.GetField(iFieldOffset + 28), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_PTOActive", tmpVal);	// Raw (0-250)
								if (double.TryParse(sen.GetField(iFieldOffset + 29), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_FuelLevel", tmpVal * 0.4);	// Raw (0-250) -> Normalized to 0-100
								if (double.TryParse(sen.GetField(iFieldOffset + 30), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_EngineTemperature", tmpVal);	// Raw value in degree celsius
								if (double.TryParse(sen.GetField(iFieldOffset + 31), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_TurboPressure", tmpVal * 2000.0);	// Resolution 2 bar, convert it to Pascal
								
								// Axle weights
								if (double.TryParse(sen.GetField(iFieldOffset + 32), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_AxleWeight0", tmpVal / 2.0);
								// Each axle weight raw value is halved, so 7000 gives 3500.
								if (double.TryParse(sen.GetField(iFieldOffset + 33), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_AxleWeight1", tmpVal / 2.0);
								if (double.TryParse(sen.GetField(iFieldOffset + 34), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_AxleWeight2", tmpVal / 2.0);
								if (double.TryParse(sen.GetField(iFieldOffset + 35), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_AxleWeight3", tmpVal / 2.0);

								// Service distance
								if (double.TryParse(sen.GetField(iFieldOffset + 36), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_ServiceDistance", tmpVal * 100.0);	// Resouloution 100 m, convert it to m
							}
							else if (textMessage.IndexOf("$FMS2") == 0)
							{
								// Vehicle data 2
								AddCANStatus("CAN_VehicleID", sen.GetField(iFieldOffset + 17));
								// The vehicle ID and registration number are stored as raw
								// strings, even when empty; the numeric date and time parts
								// follow.
								AddCANStatus("CAN_VehicleRegNumber", sen.GetField(iFieldOffset + 18));
								if (double.TryParse(sen.GetField(iFieldOffset + 19), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_Year", tmpVal);
								if (double.TryParse(sen.GetField(iFieldOffset + 20), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_Month", tmpVal);
								// Days are counted in quarters, so 60 gives 15.
								if (double.TryParse(sen.GetField(iFieldOffset + 21), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_Day", tmpVal * 0.25);	// Resolution 0.25, convert into day
								if (double.TryParse(sen.GetField(iFieldOffset + 22), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_Hours", tmpVal);
								if (double.TryParse(sen.GetField(iFieldOffset + 23), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_Minutes", tmpVal);
								if (double.TryParse(sen.GetField(iFieldOffset + 24), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_Seconds", tmpVal * 0.25);	// Resolution 0.25 seconds
								if (double.TryParse(sen.GetField(iFieldOffset + 25), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_LocalMinuteOffset", tmpVal);
								if (double.TryParse(sen.GetField(iFieldOffset + 26), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_LocalHourOffset", tmpVal);
							}
							else if (textMessage.IndexOf("$FMS3") == 0)
							{
								// Vehicle data 3 Tachometer
								AddCANStatus("CAN_TachoDriveRecognise", sen.GetField(iFieldOffset + 17) == "1");
								if (double.TryParse(sen.GetField(iFieldOffset + 18), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_TachoWorkStateDrive1", tmpVal);	// Raw value
								if (double.TryParse(sen.GetField(iFieldOffset + 19), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_TachoWorkStateDrive2", tmpVal);	// Raw value
								AddCANStatus("CAN_TachoOverspeed", sen.GetField(iFieldOffset + 20) == "1");
								AddCANStatus("CAN_TachoDriver1CardPresent", sen.GetField(iFieldOffset + 21) == "1");
								AddCANStatus("CAN_TachoDriver2CardPresent", sen.GetField(iFieldOffset + 22) == "1");
								if (double.TryParse(sen.GetField(iFieldOffset + 23), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_TachoTimeStateDriver1", tmpVal);	// Raw value
								if (double.TryParse(sen.GetField(iFieldOffset + 24), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_TachoTimeStateDriver2", tmpVal);	// Raw value
								if (double.TryParse(sen.GetField(iFieldOffset + 25), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_TachoDirection", tmpVal);	// Raw value
								if (double.TryParse(sen.GetField(iFieldOffset + 26), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_TachoPerformance", tmpVal);	// Raw value
								AddCANStatus("CAN_TachoHandlingInfo", sen.GetField(iFieldOffset + 27) == "1");
								AddCANStatus("CAN_TachoEvent", sen.GetField(iFieldOffset + 28) == "1");
								// The raw value is divided by 3.6, so 36 gives 10.
								if (double.TryParse(sen.GetField(iFieldOffset + 29), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_TachoVehicleSpeed", tmpVal / 3.6);
								
								// Driver IDs are stored as raw strings, so both are added on every
								// $FMS3 message even when empty.
								AddCANStatus("CAN_Driver1ID", sen.GetField(iFieldOffset + 30));
								AddCANStatus("CAN_Driver2ID", sen.GetField(iFieldOffset + 31));

								// $FMS3 repeats odometer and total fuel at fields 32 and 33, with
								// the same scaling as $FMS1.
								if (double.TryParse(sen.GetField(iFieldOffset + 32), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_Odometer", tmpVal * 5.0);	// Resolution 0.05 km, convert into meters
								if (double.TryParse(sen.GetField(iFieldOffset + 33), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_TotalFuel", tmpVal * 0.5);	// Resolution 0.5 l/h
							}
							else if (textMessage.IndexOf("$FMS4") == 0)
							{
								// Vehicle data 4 Daily Driver Statistics
								if (double.TryParse(sen.GetField(iFieldOffset + 17), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_DurationDriving", tmpVal); // Raw (0-30 min), Max 2 hours
								if (double.TryParse(sen.GetField(iFieldOffset + 18), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_DurationCruiseActive", tmpVal); // Raw (0-30 min), Max 2 hours
								if (double.TryParse(sen.GetField(iFieldOffset + 19), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_IdlingTime", tmpVal); // Raw (0-30 min), Max 2 hours
								// Fuel raw values are in tenths, so 125 gives 12.5.
								if (double.TryParse(sen.GetField(iFieldOffset + 20), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_FuelusedDuringIdle", tmpVal / 10.0); // Raw, Resolution 0.1 l/h, Max 120 l/h
								if (double.TryParse(sen.GetField(iFieldOffset + 21), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_DurationOfPTO", tmpVal); // Raw (0-30 min), Max 2 hours
								if (double.TryParse(sen.GetField(iFieldOffset + 22), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_FuelusedDuringPTO", tmpVal / 10.0); // Raw, Resolution 0.1 l/h, Max 120 l/h
								if (double.TryParse(sen.GetField(iFieldOffset + 23), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_NumberOfBrakeApplications", tmpVal); // Raw
								if (double.TryParse(sen.GetField(iFieldOffset + 24), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_ThHBrake", tmpVal); // Raw (about 4 times of the standard)
								if (double.TryParse(sen.GetField(iFieldOffset + 25), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_NumberOfClutchPresses", tmpVal); // Raw
								if (double.TryParse(sen.GetField(iFieldOffset + 26), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_IdleDuration", tmpVal); // Raw (0-2.125 hours)
								if (double.TryParse(sen.GetField(iFieldOffset + 27), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_DurationEngineTorque", tmpVal); // Raw
								if (double.TryParse(sen.GetField(iFieldOffset + 28), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_DurationSpeed", tmpVal / 10.0); // Raw, Resolution 0.1 km/h
								if (double.TryParse(sen.GetField(iFieldOffset + 29), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_DurationRPM", tmpVal); // Raw (0-30 min), Max 2 hours
								if (double.TryParse(sen.GetField(iFieldOffset + 30), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddCANStatus("CAN_DurationOfAcceleration", tmpVal); // Raw (0-30 min), Max 2 hours
							}
						}
						else if (textMessage.IndexOf("55AA") != -1 && textMessage.IndexOf("55AA") + 4 + 10 <= textMessage.Length)
						{
							// Tyre (AVLGenericTPMS) message
							// Parse any hexadecimal pressure- and temperature-values present in message
							// Valid messages has at least one, at those offsets, valid messages has noticeable higher character count than other RS232-messages
							int offset = textMessage.IndexOf("55AA");
							
							// Each record is the 4-character marker followed by three 2-digit hex
							// values: tyre id, pressure, temperature. The offset then steps 14
							// characters. The entry test guarantees that the first 14 characters
							// exist. Later records are read at fixed 14-character steps without
							// checking for the marker, and the loop stops once fewer than 14
							// characters remain.
							do
							{
								// Worked record after the marker, '01' '2D' '4B': tyre 1, pressure
								// (45 / 0.1818 - 100) * 1000, about 147525, and temperature 75 -
								// 50 = 25.
								int tyreid = 0;
								int pressure = 0;
								int temperature = 0;

								// A non-hex id, or one outside 1 to 22, skips the record, but the
								// offset still advances.
								if (int.TryParse(textMessage.Substring(offset + 4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out tyreid) && (tyreid > 0 && tyreid <= 22))
								{
									// Resolution: 1 psi/0.1818 kPa + offset, convert to microkilopascals
									if (int.TryParse(textMessage.Substring(offset + 6, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out pressure))
										AddStatus("TyrePressure"+tyreid, (((double)pressure/0.1818) - 100.0) * 1000.0);

									// Resolution: 1 degree celsius + offset 
									if (int.TryParse(textMessage.Substring(offset + 8, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out temperature) && (temperature >= 0 && temperature <= 255))
										AddStatus("TyreTemperature"+tyreid, temperature - 50.0);
								}

								offset = offset + 14;
							} while ((offset + 14) <= textMessage.Length);
						}
					}
				}
				
				// In any format, a later field containing %CI supplies the extra field names
				// instead. The search starts at data field 17, and only the first matching field
				// counts.
				for (int i = 17 + iFieldOffset; i < sen.FieldCount; i++)
				{
					if (sen.GetField(i).IndexOf("%CI") != -1)
					{
						arrExtraFields = sen.GetField(i).Split( new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries );
						break;
					}
				}

				// Names and values are paired from the end: the last name goes with the last
				// field, the one before with the field before, and so on. With names SA and MV and
				// a sentence ending in '9,125', MV gives MainPower 12.5 and SA gives
				// SatelliteCount 9.
				if (arrExtraFields != null)
				{
					for (int i = 0; i < arrExtraFields.Length; i++)
					{
						string sExtraField = arrExtraFields[arrExtraFields.Length - 1 - i];
						string sFieldVal = sen.GetField(sen.FieldCount - 1 - i);
						// Each value is parsed as both double and int up front. A failed parse
						// leaves 0, so a blank or text value yields 0 or false for numeric and
						// flag statuses.
						double.TryParse(sFieldVal, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal);
						int.TryParse(sFieldVal, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpInt32);
						switch (sExtraField)
						{
							case "CM":
								AddStatus("IMSI", tmpVal.ToString());
								break;
							case "CD":
								AddStatus("SIM CID", sFieldVal);
								break;
							case "PS":
								AddStatus("MainPowerLost", tmpVal == 1);
								break;
							// CU is recognised but adds nothing.
							case "CU":
								break;
							case "SA":
								AddStatus("SatelliteCount", tmpVal);
								break;
							case "MV":
								AddStatus("MainPower", tmpVal / 10.0);
								break;
							case "BV":
								AddStatus("BackupBattery", tmpVal / 10.0);
								break;
							case "GQ":
								AddStatus("GsmSignalLevel", tmpVal);
								break;
							case "CE":
								AddStatus("CellID", tmpVal);
								break;
							case "LC":
								AddStatus("LAC", tmpVal);
								break;
							case "CN":
								
								// CN splits into a 3-digit MCC and the remainder as MNC, so
								// '24001' gives MCC 240 and MNC 1.
								if (sFieldVal.Length >= 3 && double.TryParse(sFieldVal.Substring(0, 3), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddStatus("MCC", tmpVal);

								if (sFieldVal.Length > 3 && double.TryParse(sFieldVal.Substring(3), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tmpVal))
									AddStatus("MNC", tmpVal);

								break;
							case "RL":
								AddStatus("RXLEV", tmpVal);
								break;
							case "PC":
								AddStatus("PulseCount", tmpVal);
								break;
							case "AT":
								// This is the only source of altitude; without AT it stays 0.
								alt = tmpVal;
								break;
							case "GS":
								AddStatus("GsmStatus", tmpVal);
								break;
							// Generic OBD II reader messages begin
							case "VN":
								AddStatus("VIN", sFieldVal);
								break;
							case "RP":
								AddStatus("EngineRPM", tmpVal);
								break;
							case "MF":
								AddStatus("MassAirFlowRate", tmpVal / 100.0);
								break;
							case "EL":
								AddStatus("EngineLoad", tmpVal);
								break;
							case "TR":
								AddStatus("ThrottlePosition", tmpVal);
								break;
							case "ET":
								AddStatus("EngineCoolantTemperature", tmpVal);
								break;
							case "FL":
								AddStatus("FuelLevelPercent", tmpVal);
								break;
							case "ML":
								AddStatus("MIL", tmpVal == 1);
								break;
							case "FC":
								AddCANStatus("FuelUsed", tmpVal / 10.0);
								break;
							// Generic OBD II reader messages end
							case "AV1":
								// This is a custom field, if you define it with ATControl Settings
								// Prefix number optional
								AddStatus("AV1", tmpVal);
								break;
							case "SM":
								AddStatus("MaxSpeed", tmpVal / 3.6);
								break;
							//	SS	GPS antenna state	Bit 0: GPS antenna disconnected 
							//						Bit 1: GPS antenna input short circuited to GND 
							case "SS":
								// Either of the two low bits counts as disconnected, so 2 gives
								// true and 4 gives false.
								AddStatus("GpsAntennaDisconnected", (tmpInt32 & 0x03) != 0);

								break;
							case "SS1":
								AddStatus("GpsAntennaDisconnected", tmpInt32 != 0);
								break;
							case "SS2":
								AddStatus("GpsAntennaShortCircuit", tmpInt32 != 0);
								break;
							case "SS3":
								AddStatus("GpsSignalTimeout", tmpInt32 != 0);
								break;
							case "EG":
								AddStatus("EngineOn", tmpInt32 == 1);
								break;
							case "GT":
								// A time from one of GT, RT and ST also fills whichever of the
								// other two are still MinValue. With only GT present, all three
								// become that time, and the fix test later sees a zero difference.
								trackTime = ATrackParser.ParseATrackDateTime(sFieldVal);
								transTime = (transTime == System.DateTime.MinValue) ? trackTime : transTime;
								statusTime = (statusTime == System.DateTime.MinValue) ? trackTime : statusTime;
								break;
							case "RT":
								transTime = ATrackParser.ParseATrackDateTime(sFieldVal);
								trackTime = (trackTime == System.DateTime.MinValue) ? transTime : trackTime;
								statusTime = (statusTime == System.DateTime.MinValue) ? transTime : statusTime;
								break;
							case "ST":
								statusTime = ATrackParser.ParseATrackDateTime(sFieldVal);
								trackTime = (trackTime == System.DateTime.MinValue) ? statusTime : trackTime;
								transTime = (transTime == System.DateTime.MinValue) ? statusTime : transTime;
								break;
							case "LG":
								// Extra-field position, heading and speed overwrite the positional
								// values because this loop runs after the fixed fields; the
								// coordinate scale is the same as there.
								lon = tmpVal * 0.000001;
								break;
							case "LA":
								lat = tmpVal * 0.000001;
								break;
							case "HD":
								heading = tmpVal;
								break;
							case "RD":
								AddStatus("ReportID", (double)tmpInt32);
								break;
							case "OD":
								AddStatus("OdometerAcc", tmpVal * 100.0);
								break;
							case "HP":
								AddStatus("HDOP", tmpVal * 0.1);
								break;
							//	IN0	Input 0	'1' when input 0 is High 
							case "IN0":
								AddStatus("Input0", (tmpInt32 != 0));
								// Input 0 is also reported as Ignition.
								AddStatus("Ignition", (tmpInt32 != 0));
								break;
							//	IN1	Input 1	'1' when input 1 is High
							case "IN1":
								AddStatus("Input1", (tmpInt32 != 0));
								break;
							//	IN2	Input 2	'1' when input 2 is High
							case "IN2":
								AddStatus("Input2", (tmpInt32 != 0));
								break;
							//	IN3	Input 3	'1' when input 3 is High
							case "IN3":
								AddStatus("Input3", (tmpInt32 != 0));
								break;
							//	IN4	Input 4	'1' when input 4 is High
							case "IN4":
								AddStatus("Input4", (tmpInt32 != 0));
								break;
							//	IN5	Input 5	'1' when input 5 is High
							case "IN5":
								AddStatus("Input5", (tmpInt32 != 0));
								break;
							case "VS":
								speedKph = tmpVal;
								break;
							//	OP0	Output 0	'0' when output 0 is Low
							case "OP0":
								AddStatus("Output0", (tmpInt32 != 0));
								break;
							//	OP1	Output 1	'0' when output 1 is Low 
							case "OP1":
								AddStatus("Output1", (tmpInt32 != 0));
								break;
							//	OP2	Output 2	'0' when output 2 is Low 
							case "OP2":
								AddStatus("Output2", (tmpInt32 != 0));
								break;
							//	OP3	Output 3	'0' when output 3 is Low 
							case "OP3":
								AddStatus("Output3", (tmpInt32 != 0));
								break;
							//	AN1	Voltage on analog input 1 (0.001V) 
							case "AN1":
								AddStatus("AnalogInput1", tmpVal * 0.001); // mV -> V
								break;
							case "AN2":
								AddStatus("AnalogInput2", tmpVal * 0.001);
								break;
							case "AN3":
								AddStatus("AnalogInput3", tmpVal * 0.001);
								break;
							//	DD	RFID driver	Driver card no.
							case "DD":
								AddStatus("DriverID", sFieldVal);
								break;
							//	TP1	Temperature 1	Resolution: 1 degree celsius + offset 
							case "TP1":
								ParseTemperature(tmpVal, 1);
								break;
							case "TP2":
								ParseTemperature(tmpVal, 2);
								break;
							case "TP3":
								ParseTemperature(tmpVal, 3);
								break;
							case "TP4":
								ParseTemperature(tmpVal, 4);
								break;
							//	MS	SMS message	Payload contains the SMS content 
							case "MS":
								// Uses the same 255-character split as the positional text field.
								string message = sFieldVal;

								if (message.Length > 255)
								{
									AddStatus("TextMessage", message.Substring(0, 255));
									AddStatus("TextMessage2", message.Substring(255));
								}
								else
								{
									AddStatus("TextMessage", message);
									AddStatus("TextMessage2", "");
								}

								break;
							//	MT	Motion status 
							case "MT":
								AddStatus("Motion", tmpInt32 == 1);
								break;
							//	IP	Impact	Payload 1: Impact detected * 
							case "IP":
								AddStatus("Impact", tmpInt32 == 1);
								break;
							//	CR	Network flag	Payload 1: Connected to home network
							case "CR":
								AddStatus("HomeNetwork", tmpInt32 == 1);
								break;
							//	GV	G-force	Payload 16 bytes, Hexadecimal, formatted as Xforce + Yforce + Zforce.
							//	4 bytes per value, sent without dots.  
							case "GV":
								// Needs at least 12 characters, meaning three 4-digit hex groups.
								// Convert.ToInt16 with base 16 reads each group as a signed 16-bit
								// value, so FFF6 gives -10. A bad group is logged, any groups
								// already read stay added, and parsing moves on to the next field.
								if (sFieldVal != null && sFieldVal.Length >= 12)
								{
									try
									{
										AddStatus("Xforce", (double)Convert.ToInt16(sFieldVal.Substring(0, 4),16));
										AddStatus("Yforce", (double)Convert.ToInt16(sFieldVal.Substring(4, 4),16));
										AddStatus("Zforce", (double)Convert.ToInt16(sFieldVal.Substring(8, 4),16));
									}
									catch (Exception e)
									{
										m_nlog.Error("Error parsing GV extra field: {0}", e.Message);
									}
								}
								break;
							default:
								// Unknown names are ignored except FMS tags: JH, JO and JL values
								// go to AddFMS as unsigned numbers, JS values as strings.
								if ((sExtraField.StartsWith("JH") || sExtraField.StartsWith("JO")) || sExtraField.StartsWith("JL"))
								{
									// Values above int.MaxValue fail int.TryParse, so the double
									// is used instead; 3000000000 is passed as 3000000000, not 0.
									if (tmpVal > (double)0x7FFFFFFF)
										AddFMS(sExtraField, (uint)tmpVal);
									else
										AddFMS(sExtraField, (uint)tmpInt32);
								}
								else if (sExtraField.StartsWith("JS"))
								{
									AddFMS(sExtraField, sFieldVal);
								}
								break;
						}
					}
				}

				// A fix means the transmit time is less than 60 seconds after the track time: 30
				// seconds gives true, 90 gives false, and a transmit time earlier than the track
				// time also gives true.
				bPositionFix = (transTime - trackTime).TotalSeconds < 60;

				// The track point is stamped with the transmit time, not the track time.
				SetTrackPoint(new TrackPoint(
									new Position(lon, lat, alt),
									new Velocity(speedKph, heading, SpeedUnits.Kph),
				                transTime, bPositionFix));
				
				// Called last, after every CAN status from the FMS text and the extra fields has
				// been added.
				ParseCANBusData();
			}
			catch (Exception e)
			{
				// Keeps the original exception as the inner exception.
				throw new System.FormatException(string.Format("Could not parse {0}", sen), e);
			}
		}
		#endregion
		
		/// <summary>
		/// Shared by all instances and used here only to log bad GV values.
		/// </summary>
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
	}
}
