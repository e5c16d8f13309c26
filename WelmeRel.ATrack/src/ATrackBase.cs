/*
 * Collects parsed ATrack report values into a per-instance dictionary of named values, plus an
 * optional track point. Subclasses call AddStatus directly, or call AddFMS and AddCANStatus, which
 * route FMS and CAN values through an alias table so that related names share one value.
 * ParseCANBusData reads the ReportID and TextMessage entries that a subclass has already stored,
 * so those two entries must be added first. It turns the hex text into bytes and hands them to one
 * of four fixed-layout CAN decoders. The output, input and temperature helpers turn raw integers
 * into boolean and scaled entries.
 */
using System;
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.ATrack
{
	/// <summary>
	/// Base class for ATrack sentences.
	/// </summary>
	public abstract class ATrackBase : 
		NmeaBase
	{
		#region Private Attributes
		/// <summary>
		/// Null until a subclass calls SetTrackPoint; the TrackPoint property returns it as is.
		/// </summary>
		private TrackPoint m_tp = null;
		/// <summary>
		/// Status hands out this same dictionary, so callers see, and can change, the live entries.
		/// </summary>
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();
		/// <summary>
		/// CAN status fields.
		/// </summary>
		private string[][] _arrCanAlias = 
		{
			new string[]{"CAN_TotalFuel", "FMS_TotalFuelUsed", "FuelUsed"},
			new string[]{"CAN_EngineHours", "FMS_TotalEngineHours", "EngineHours"},
			new string[]{"CAN_ActualSpeed", "FMS_WheelBasedSpeed"}
		};
		#endregion
		#region Constructors
		protected ATrackBase(ATrackSentence sentence) : base(sentence) {}
		#endregion
		
		#region Public Properties
		public Privitix.Geo.TrackPoint TrackPoint
		{
			get{return m_tp;}
		}

		protected void SetTrackPoint(TrackPoint tp)
		{
			m_tp = tp;
		}

		public Dictionary<string, object> Status
		{
			get{return m_dicStatus;}
		}

		/// <summary>
		/// Indexer assignment, so a duplicate name replaces the old value instead of throwing as
		/// Dictionary.Add would.
		/// </summary>
		protected void AddStatus(string strName, object oValue)
		{
			m_dicStatus[strName] = oValue;
		}

		/// <summary>
		/// Decodes one raw FMS field by its code, either scaling the value to a double or testing
		/// two-bit states. Codes JO2, JO6, JO10, JO12 and JL4, and any unknown code, store nothing.
		/// For example, JH2 with 8000 gives FMS_EngineRPM 1000.0, and JH10 with 9600 gives 9600 *
		/// 0.03125 - 273 = 27.0.
		/// </summary>
		protected void AddFMS(string strField, uint uiValue)
		{
			switch(strField)
			{
				case "JO1":
					// Each flag tests a two-bit field: for 0x51, 0x51 & 0x03 = 0x01, 0x51 & 0x30 =
					// 0x10 and 0x51 & 0xC0 = 0x40, so all three are true, while state 11 in any
					// pair gives false.
					AddCANStatus("FMS_CruiseControl", (uiValue & 0x03)==0x01);
					AddCANStatus("FMS_BrakePedal", (uiValue &0x30)==0x10);
					AddCANStatus("FMS_ClutchPedal", (uiValue &0xC0)==0x40);
					break;
				case "JO2":
					break;
				case "JO3":
					AddCANStatus("FMS_AccelerationPedal", (uiValue * 0.4));
					break;
				case "JO4":
					AddCANStatus("FMS_EngineLoad", (double)uiValue);
					break;
				case "JO5":
					AddCANStatus("FMS_FuelLevel", (uiValue * 0.4));
					break;
				case "JO6":
				break;
				case "JO7":
					// Bits 0-2 and 3-5 give the two driver states as numbers; for 0x4A, Driver1 is
					// 2 and Driver2 is 0x08 >> 3 = 1.
					AddCANStatus("FMS_Driver1Working", (double)(uiValue&0x0007));
					AddCANStatus("FMS_Driver2Working", (double)((uiValue&0x0038) >> 3));
					// As with the pedal flags, only state 01 gives true.
					AddCANStatus("FMS_Motion", (uiValue&0x00C0)==0x0040);
					break;
				case "JO8":
					AddCANStatus("FMS_Driver1Time", (double)(uiValue&0x0F));
					AddCANStatus("FMS_Driver1Card", (uiValue&0x30)==0x10);
					AddCANStatus("FMS_OverSpeed", (uiValue&0xC0)==0x40);
					break;
				case "JO9":
					AddCANStatus("FMS_Driver2Time", (double)(uiValue&0x0F));
					AddCANStatus("FMS_Driver2Card", (uiValue&0x30)==0x10);
					break;
				case "JO10":
					break;
				case "JO11":
					AddCANStatus("FMS_EngineCoolantTemp", (uiValue - 40.0));
					break;
				case "JO12":
					break;
				case "JH1":
					// Dividing by 256 turns 12800 into 50.0; this name is in the alias table, so
					// CAN_ActualSpeed gets the same value.
					AddCANStatus("FMS_WheelBasedSpeed", (uiValue / 256.0));
					break;
				case "JH2":
					AddCANStatus("FMS_EngineRPM", (uiValue * 0.125));
					break;
				case "JH3":
					AddCANStatus("FMS_AxelWeight0", (uiValue * 0.5));
					break;
				case "JH4":
					AddCANStatus("FMS_AxelWeight1", (uiValue * 0.5));
					break;
				case "JH5":
					AddCANStatus("FMS_AxelWeight2", (uiValue * 0.5));
					break;
				case "JH6":
					AddCANStatus("FMS_AxelWeight3", (uiValue * 0.5));
					break;
				case "JH7":
					AddCANStatus("FMS_AxelWeight4", (uiValue * 0.5));
					break;
				case "JH8":
					AddCANStatus("FMS_ServiceDistance", (uiValue * 5000.0));
					break;
				case "JH9":
					AddCANStatus("FMS_TachoVehicleSpeed", (double)uiValue);
					break;
				case "JH10":
					AddCANStatus("FMS_AmbientAirTemp", (uiValue * 0.03125 - 273));
					break;
				case "JH11":
					AddCANStatus("FMS_FuelRate", (uiValue * 0.05));
					break;
				case "JH12":
					AddCANStatus("FMS_FuelEconomy", (double)uiValue);
					break;
				case "JL1":
					// Aliased, so the same value is also stored as CAN_TotalFuel and FuelUsed.
					AddCANStatus("FMS_TotalFuelUsed", (uiValue * 0.5));
					break;
				case "JL2":
					// Aliased to CAN_EngineHours and EngineHours, the same group that
					// _ParseCAN4BusMessage writes, so whichever runs last sets all three names.
					AddCANStatus("FMS_TotalEngineHours", (uiValue * 0.05));
					break;
				case "JL3":
					AddCANStatus("FMS_VehicleDistance", (uiValue * 5.0));
					break;
				case "JL4":
					break;
			}
		}

		protected void AddFMS(string strField, string strValue)
		{
		}

		/// <summary>
		/// Should only be called for FMS_ data (status field starts with FMS_)
		/// </summary>
		/// <param name="strName">The name of the SR status field</param>
		protected void AddCANStatus(string strName, object oValue)
		{
			// find out if there is any alias for this item
			string[] strArr = null;
			// Linear search for the first group containing strName; the break leaves only the
			// inner loop, so the strArr check ends the outer one.
			foreach(string[] strGroup in _arrCanAlias)
			{
				foreach(string strAlias in strGroup)
				{
					if(strAlias==strName)
					{
						strArr = strGroup;
						break;
					}
				}
				if(strArr!=null)
					break;
			}

			// if there is an alias store its the same value under all names
			if(strArr!=null)
			{
				// A match stores oValue under every name in its group, e.g. FMS_WheelBasedSpeed
				// also writes CAN_ActualSpeed; an unmatched name is stored only as given.
				foreach(string str in strArr)
					AddStatus(str, oValue);
			}
			else
			{
				AddStatus(strName, oValue);
			}

		}

		/// <summary>
		/// Decodes only for ReportID 250, 251, 252 or 254 with a TextMessage entry present; any
		/// other id or a missing entry leaves Status untouched.
		/// </summary>
		protected void ParseCANBusData()
		{
			double dblReportId = 0;
			string strTextMsg = null;
						
			if(Status.ContainsKey("ReportID"))
			{
				// The entry must be a boxed double; any other boxed type makes this unboxing cast
				// throw InvalidCastException.
				dblReportId = (double)Status["ReportID"];
			}
			// The braceless if takes the following if as its body, so TextMessage is checked only
			// for the four ids.
			if(dblReportId==250 || dblReportId==251 || dblReportId==252 || dblReportId==254)
				if(Status.ContainsKey("TextMessage"))
				{
					strTextMsg = (string)Status["TextMessage"];
				
					// string contains 'e.g."011400320801996719680800001A'. This needs to be converted first
					strTextMsg = strTextMsg.Trim(new char[]{'"', (char)0x1A});

					// Throws ArgumentException on an odd digit count and FormatException on a
					// non-hex pair, so a bad message stops before any CAN entry is written.
					byte[] bArr = _ConvertHexStringToByteArray(strTextMsg);
                
					// The cast to int is exact, since the id matched one of four whole numbers
					// above.
					switch((int)dblReportId)
					{
						case 250:
							_ParseCAN0BusMessage(bArr);
							break;
						case 251:
							_ParseCAN1BusMessage(bArr);
							break;
						case 252:
							_ParseCAN2BusMessage(bArr);
							break;
						case 254:
							_ParseCAN4BusMessage(bArr);
							break;
					}
				}
		}
		
		protected void ParseOutput(int iValue)
		{
			// Bit n maps to Output(n+1); for example, 0x05 sets Output1 and Output3 true and
			// Output2 and Output4 false. Higher bits are ignored.
			AddStatus("Output1", (iValue & 0x01)!=0);
			AddStatus("Output2", (iValue & 0x02)!=0);
			AddStatus("Output3", (iValue & 0x04)!=0);
			AddStatus("Output4", (iValue & 0x08)!=0);
		}

		protected void ParseInput(int iValue)
		{
			// Ignition copies bit 0, so it always equals Input0.
			AddStatus("Ignition", (iValue & 0x01)!=0);

			AddStatus("Input0", (iValue & 0x01)!=0);
			AddStatus("Input1", (iValue & 0x02)!=0);
			AddStatus("Input2", (iValue & 0x04)!=0);
			AddStatus("Input3", (iValue & 0x08)!=0);
			AddStatus("Input4", (iValue & 0x10)!=0);
			AddStatus("Input5", (iValue & 0x20)!=0);
		}

		protected void ParseTemperature(double dblValue, int iIndex)
		{
			// The 2000 test uses the raw value, before the tenths scaling below, and only sets the
			// disconnected flag.
			AddStatus("Temp" + iIndex + "_Disconnected", dblValue==2000);
		
			if(dblValue!=2000)
			{
				dblValue = dblValue * 0.1;
				
				// Strict bounds: 253 becomes 25.3 and is stored, while 1280 gives 128.0 and adds
				// no TemperatureN entry, leaving any earlier value for that index in place.
				if(dblValue > -55 && dblValue < 128)
					AddStatus("Temperature" + iIndex, dblValue);
			}
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Parse CAN0 Bus.<br></br>
		/// Details in PD30139.0901.A - VTUComm.
		/// </summary>
		private void _ParseCAN0BusMessage(byte[] bArrMessage)
		{
			// Eleven bytes are read below, one per field except two for RPM, so this check covers
			// every index.
			_EnsureMessageLength(bArrMessage, 11);

			// Each post-increment advances the read position; C# evaluates operands left to right,
			// so in a shifted pair the first byte read is the high byte.
			int iInstanceOfFirstByte = 0;
			
			AddCANStatus("FuelPressure", (double)bArrMessage[iInstanceOfFirstByte++]);
			// Big-endian with no scaling here, so bytes 0x0B 0xB8 give 3000, unlike the scaled RPM
			// in _ParseCAN1BusMessage.
			AddCANStatus("Engine_RPM", (double)((bArrMessage[iInstanceOfFirstByte++] << 8) | bArrMessage[iInstanceOfFirstByte++]));

            //raw CAN data is km/h

			AddCANStatus("Speed", bArrMessage[iInstanceOfFirstByte++] / Privitix.Geo.SpeedUnits.Kph);

			// Percent of a full byte: 255 gives 100.0 and 128 gives about 50.2.
			AddCANStatus("CalculatedEngineLoad", (bArrMessage[iInstanceOfFirstByte++] * 100.0 / 255));
			// Offset by 40, so raw 0 gives -40.0 and 130 gives 90.0; the intake temperature uses
			// the same rule.
			AddCANStatus("EngineCoolantTemperature", (bArrMessage[iInstanceOfFirstByte++] - 40.0));
			AddCANStatus("IntakeAirTemperature", (bArrMessage[iInstanceOfFirstByte++] - 40.0));
			AddCANStatus("ThrottlePosition", (bArrMessage[iInstanceOfFirstByte++] * 100.0 / 255));
			AddCANStatus("MIL", (bArrMessage[iInstanceOfFirstByte++] == 1));
			AddCANStatus("FuelLevel", (double)bArrMessage[iInstanceOfFirstByte++]);
			AddCANStatus("MassAirFlowRate", (bArrMessage[iInstanceOfFirstByte++] * 3.0));
		}

		/// <summary>
		/// Parse CAN1 Bus.<br></br>
		/// Details in PD30139.0901.A - VTUComm.
		/// </summary>
		private void _ParseCAN1BusMessage(byte[] bArrMessage)
		{
			// Twenty-two bytes: six two-byte fields and ten single-byte fields.
			_EnsureMessageLength(bArrMessage, 22);

			int iInstanceOfFirstByte = 0;
			
			// Two big-endian bytes times 0.125: 0x1F 0x40 = 8000 gives 1000.0.
			AddCANStatus("Engine_RPM", (((bArrMessage[iInstanceOfFirstByte++] << 8) | bArrMessage[iInstanceOfFirstByte++]) * 0.125));
			AddCANStatus("Speed", (((bArrMessage[iInstanceOfFirstByte++] << 8) | bArrMessage[iInstanceOfFirstByte++]) / 256.0));
			AddCANStatus("FuelConsumption", (double)bArrMessage[iInstanceOfFirstByte++]);
			AddCANStatus("FuelLevel", (bArrMessage[iInstanceOfFirstByte++] * 0.4));
			AddCANStatus("AxleWeight1", (((bArrMessage[iInstanceOfFirstByte++] << 8) | bArrMessage[iInstanceOfFirstByte++]) * 0.5));
			AddCANStatus("AxleWeight2", (((bArrMessage[iInstanceOfFirstByte++] << 8) | bArrMessage[iInstanceOfFirstByte++]) * 0.5));
			AddCANStatus("AxleWeight3", (((bArrMessage[iInstanceOfFirstByte++] << 8) | bArrMessage[iInstanceOfFirstByte++]) * 0.5));
			AddCANStatus("AxleWeight4", (((bArrMessage[iInstanceOfFirstByte++] << 8) | bArrMessage[iInstanceOfFirstByte++]) * 0.5));
			AddCANStatus("EngineTurbochargerBoostPressure", (bArrMessage[iInstanceOfFirstByte++] * 2.0));
			AddCANStatus("EngineCoolantTemperature", (bArrMessage[iInstanceOfFirstByte++] - 40.0));
			AddCANStatus("EngineIntakeManifold1Temperature", (bArrMessage[iInstanceOfFirstByte++] - 40.0));
			AddCANStatus("AcceleratorPedal", (bArrMessage[iInstanceOfFirstByte++] * 0.4));
			AddCANStatus("BrakePedalPosition", (bArrMessage[iInstanceOfFirstByte++] * 0.4));
			AddCANStatus("ParkingAndTrailerAirPressure", (bArrMessage[iInstanceOfFirstByte++] * 8.0));
			AddCANStatus("ServiceBrakeAirPressureCircuit1", (bArrMessage[iInstanceOfFirstByte++] * 8.0));
			AddCANStatus("ServiceBrakeAirPressureCircuit2", (bArrMessage[iInstanceOfFirstByte++] * 8.0));
		}

		/// <summary>
		/// Parse CAN4 Bus.<br></br>
		/// Details in PD30139.0901.A - VTUComm.
		/// </summary>
		private void _ParseCAN4BusMessage(byte[] bArrMessage)
		{
			// Seventeen bytes: 8 of text, then fields of 2, 4, 1 and 2 bytes.
			_EnsureMessageLength(bArrMessage, 17);

			int iInstanceOfFirstByte = 0;

			//8 chars
			AddCANStatus("VehicleID", System.Text.Encoding.ASCII.GetString(bArrMessage, iInstanceOfFirstByte, 8));
			// GetString does not move the index, so the eight text bytes are skipped here.
			iInstanceOfFirstByte += 8;
			// Two big-endian bytes times 5, less a fixed offset; raw 0 gives -160635.0.
			AddCANStatus("ServiceDistance", (((bArrMessage[iInstanceOfFirstByte++] << 8) | bArrMessage[iInstanceOfFirstByte++]) * 5.0 - 160635.0));
			// Four big-endian bytes times 0.05; EngineHours is aliased, so CAN_EngineHours and
			// FMS_TotalEngineHours get the same value.
			AddCANStatus("EngineHours", (((bArrMessage[iInstanceOfFirstByte++] << 24) | bArrMessage[iInstanceOfFirstByte++] << 16 | bArrMessage[iInstanceOfFirstByte++] << 8 | bArrMessage[iInstanceOfFirstByte++]) * 0.05));
			AddCANStatus("EngineStartedMode", (double)bArrMessage[iInstanceOfFirstByte++]);
			AddCANStatus("TimeABSActive", (double)(bArrMessage[iInstanceOfFirstByte++] << 8 | bArrMessage[iInstanceOfFirstByte++]));
		}

		/// <summary>
		/// Parse CAN2 Bus.<br></br>
		/// Details in PD30139.0901.A - VTUComm.
		/// </summary>
		private void _ParseCAN2BusMessage(byte[] bArrMessage)
		{
			// Fourteen bytes: two four-byte totals, two single bytes and two two-byte timers.
			_EnsureMessageLength(bArrMessage, 14);

			int iInstanceOfFirstByte = 0;

			AddCANStatus("Odometer", ((bArrMessage[iInstanceOfFirstByte++] << 24) | bArrMessage[iInstanceOfFirstByte++] << 16 | bArrMessage[iInstanceOfFirstByte++] << 8 | bArrMessage[iInstanceOfFirstByte++]) * 0.005);
			// Unlike FMS_TotalFuelUsed, this name is not in the alias table, so it is stored only
			// under itself.
			AddCANStatus("TotalFuelUsed", ((bArrMessage[iInstanceOfFirstByte++] << 24) | bArrMessage[iInstanceOfFirstByte++] << 16 | bArrMessage[iInstanceOfFirstByte++] << 8 | bArrMessage[iInstanceOfFirstByte++]) * 0.5);
			AddCANStatus("BrakeSwitchApplyTime", (double)bArrMessage[iInstanceOfFirstByte++]);
			AddCANStatus("ClutchSwitchApplyTime", (double)bArrMessage[iInstanceOfFirstByte++]);
			AddCANStatus("TimeCruiseActive", (double)(bArrMessage[iInstanceOfFirstByte++] << 8 | bArrMessage[iInstanceOfFirstByte++]));
			AddCANStatus("TimePTOActive", (double)(bArrMessage[iInstanceOfFirstByte++] << 8 | bArrMessage[iInstanceOfFirstByte++]));
		}
		
		/// <summary>
		/// Two hex characters per byte, so "0A1F" gives {0x0A, 0x1F}; an empty string gives an
		/// empty array.
		/// </summary>
		private static byte[] _ConvertHexStringToByteArray(string hexString)
		{
			if (hexString.Length % 2 != 0)
			{
				throw new ArgumentException("The binary key cannot have an odd number of digits: {0}", hexString);
			}

			byte[] b = new byte[hexString.Length / 2];
			for (int i = 0; i < b.Length; i++)
			{
				string hex = hexString.Substring(i * 2, 2);
				b[i] = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
			}
			return b;
		} 

		/// <summary>
		/// Only a lower bound: the CAN decoders ignore extra bytes, and a null array is reported as
		/// 0 bytes.
		/// </summary>
		private static void _EnsureMessageLength(byte[] bArrMessage, int iLength)
		{
			if (bArrMessage == null || bArrMessage.Length < iLength)
			{
				throw new FormatException(String.Format("CAN message has {0} bytes, expected at least {1}", bArrMessage == null ? 0 : bArrMessage.Length, iLength));
			}
		}
		#endregion
	}
}
