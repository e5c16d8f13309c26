using System;
using System.Text;

using Privitix.Geo;

namespace WelmeRel.Jalterex
{
	/// <summary>
	/// One codec 8 AVL record: 8-byte time stamp (ms since 1970 UTC), priority, GPS element
	/// (longitude, latitude, altitude, angle, satellites, speed) and the I/O element, whose values
	/// come in groups of 1-, 2-, 4- and 8-byte values. Each value goes through ParsePropertyID,
	/// which maps the property IDs of the FM series (or of the FMB920, see DeviceDefEnum) onto the
	/// message fields of the device definitions; subclasses add the IDs of their property
	/// namespace.
	/// </summary>
	public class TelPacketCodec8 : TelPacket
	{
		/// <summary>
		/// Time stamps are milliseconds after this UTC epoch, so 86 400 000 gives one day after it.
		/// </summary>
		private static readonly DateTime s_dtEpoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

		/// <summary>
		/// Chooses the FMB920 table or the FM table for every property of the packet.
		/// </summary>
		private DeviceDefEnum	_usedDeviceDef = DeviceDefEnum.Default;

		// Green driving type and value arrive as two properties of the same record.
		private int				_iHarshType = 0;
		/// <summary>
		/// NaN means no value for property 254 has been read.
		/// </summary>
		private double			_dHarshValue = double.NaN;

		// 1-Wire sensor IDs (FMB table) and the temperatures read by them, by sensor number.
		private string[]		_arrOneWireID = new string[ 4 ];
		/// <summary>
		/// NaN marks a sensor with no temperature read. _EndOfRecord skips such sensors.
		/// </summary>
		private double[]		_arrOneWireTemp = new double[] { double.NaN, double.NaN, double.NaN, double.NaN };

		public TelPacketCodec8()
			: this( DeviceDefEnum.Default )
		{
		}

		public TelPacketCodec8( DeviceDefEnum usedDeviceDef )
		{
			_usedDeviceDef = usedDeviceDef;
		}

		public override TelCodec	Codec{ get{ return TelCodec.Codec8; } }

		public DeviceDefEnum	UsedDeviceDef{ get{ return _usedDeviceDef; } }

		/// <summary>
		/// Returns the number of bytes consumed so the caller can move on to the next record.
		/// </summary>
		protected override int	DoParseData( byte[] arrData, int iStart )
		{
			int iOffset = iStart;

			long lTimeStamp = TelTcpParser.ParseInt64( arrData, iOffset );
			iOffset += 8;
			DateTime dtUtc = s_dtEpoch.AddMilliseconds( lTimeStamp );

			int iPriority = arrData[ iOffset ];
			iOffset++;
			AddStatus( "Priority", (double)iPriority );

			// GPS element
			double dLongitude = TelTcpParser.ParseInt32( arrData, iOffset ) / 10000000d;
			iOffset += 4;
			// Coordinates are signed integers in units of 1e-7 degree, so -123456789 gives
			// -12.3456789.
			double dLatitude = TelTcpParser.ParseInt32( arrData, iOffset ) / 10000000d;
			iOffset += 4;
			// Altitude is signed 16-bit. Angle and speed are unsigned 16-bit, with speed in km/h.
			double dAltitude = TelTcpParser.ParseInt16( arrData, iOffset );
			iOffset += 2;
			double dAngle = TelTcpParser.ParseUInt16( arrData, iOffset );
			iOffset += 2;
			int iSatellites = arrData[ iOffset ];
			iOffset++;
			double dSpeed = TelTcpParser.ParseUInt16( arrData, iOffset );
			iOffset += 2;

			// The satellite count is stored even when the fix turns out invalid.
			AddStatus( "SatelliteCount", (double)iSatellites );

			// valid data are defined as a GPS fix with a minimum of 3 satellites
			bool bValid = iSatellites >= 3 && !( dLongitude == 0 && dLatitude == 0 );
			SetTrackPoint( new TrackPoint( new Position( dLongitude, dLatitude, dAltitude ),
				new Velocity( dSpeed, dAngle, SpeedUnits.Kph ),
				dtUtc, bValid ) );

			// I/O element: ID of the property that triggered the record, total count, then the groups
			iOffset++;
			// Both are one byte each. The total is not checked against the sum of the group
			// counts.
			iOffset++;
			// Four groups in the fixed order of 1, 2, 4 and 8 byte values. Each group is a
			// one-byte count followed by pairs of a one-byte ID and a value.
			for( int iSize = 1; iSize <= 8; iSize *= 2 )
			{
				// A count of 0 is an empty group, but its count byte is still consumed.
				int iCount = arrData[ iOffset ];
				iOffset++;
				for( int i = 0; i < iCount; i++ )
				{
					int iPropertyID = arrData[ iOffset ];
					iOffset++;

					if( iSize == 8 )
					{
						// 8-byte values bypass the virtual ParsePropertyID, so subclasses do not
						// see them.
						_ParsePropertyID64( iPropertyID, TelTcpParser.ParseInt64( arrData, iOffset ) );
					}
					else
					{
						uint uiData;
						int iData;
						if( iSize == 1 )
						{
							// 1- and 2-byte values are zero-extended, so iData is never negative
							// for them. Signed fields are recovered per case with (sbyte) or
							// (short) casts.
							uiData = arrData[ iOffset ];
							iData = (int)uiData;
						}
						else if( iSize == 2 )
						{
							uiData = (uint)TelTcpParser.ParseUInt16( arrData, iOffset );
							iData = (int)uiData;
						}
						else
						{
							// The same 4 bytes are read both ways: 0xFFFFFFFF gives uiData
							// 4294967295 and iData -1.
							uiData = TelTcpParser.ParseUInt32( arrData, iOffset );
							iData = TelTcpParser.ParseInt32( arrData, iOffset );
						}
						ParsePropertyID( iPropertyID, iData, iSize, uiData );
					}
					// The offset moves by the group size even for unknown IDs, so alignment is
					// kept.
					iOffset += iSize;
				}
			}

			// Runs after all groups, because related properties may sit in different size groups.
			_EndOfRecord();

			return iOffset - iStart;
		}

		/// <summary>
		/// Decodes one 1-, 2- or 4-byte property. iData holds the value unsigned for 1 and 2 bytes
		/// and signed for 4 bytes, uiData always unsigned.
		/// </summary>
		protected virtual void ParsePropertyID( int iPropertyID, int iData, int iLength, uint uiData )
		{
			// Every device definition other than FMB920 uses the FM table.
			if( _usedDeviceDef == DeviceDefEnum.FMB920 )
			{
				_ParseFMB( iPropertyID, iData, iLength, uiData );
			}
			else
			{
				_ParseFM( iPropertyID, iData, iLength, uiData );
			}
		}

		/// <summary>
		/// Property IDs of the FM series (FM1100 to FM6320, FM1000 with OBD-II).
		/// </summary>
		private void _ParseFM( int iPropertyID, int iData, int iLength, uint uiData )
		{
			// IDs with no case go to default, where ranges and the packet type decide. An ID
			// matched nowhere is ignored.
			switch( iPropertyID )
			{
				case 1:
				case 2:
				case 3:
				case 4:
					// IDs 1 to 4 give DigitalInput1 to DigitalInput4.
					AddStatus( "DigitalInput" + iPropertyID, iData != 0 );
					break;
				case 9:
					// mV to V, so 12345 gives 12.345.
					AddStatus( "AnalogInput1", iData / 1000d );
					break;
				case 10:
					AddStatus( "AnalogInput2", iData / 1000d );
					break;
				case 11:
					AddStatus( "AnalogInput3", iData / 1000d );
					break;
				case 19:
					AddStatus( "AnalogInput4", iData / 1000d );
					break;
				case 21:
					AddStatus( "GsmSignalStrength", (double)iData );
					break;
				case 22:
					AddStatus( "CurrentProfile", (double)iData );
					break;
				case 24:
					// km/h to m/s
					AddStatus( "Speedometer", iData / 3.6 );
					break;
				case 66:
					AddStatus( "PowerSupplyVoltage", iData / 1000d );
					break;
				case 67:
					AddStatus( "BatteryVoltage", iData / 1000d );
					break;
				case 68:
					// mA to A
					AddStatus( "BatteryCurrent", iData / 1000d );
					break;
				case 69:
					// 0 - short circuit, 1 - connected
					AddStatus( "GpsPower", (double)iData );
					// The same value is stored under both names.
					AddStatus( "GNSSPower", (double)iData );
					AddStatus( "GpsShortcut", iData == 0 );
					break;
				case 70:
					// Signed 16-bit in tenths of a degree, so 65436 becomes -100 and gives -10.0.
					AddStatus( "PcbTemperature", (short)iData / 10d );
					break;
				case 71:
					AddStatus( "GNSSstatus", (double)iData );
					break;
				case 72:
					_AddTemperature( "TemperatureSensor", iData, iLength );
					break;
				case 73:
					_AddTemperature( "TemperatureSensor2", iData, iLength );
					break;
				case 74:
					_AddTemperature( "TemperatureSensor3", iData, iLength );
					break;
				case 75:
					_AddTemperature( "TemperatureSensor4", iData, iLength );
					break;
				case 76:
					AddStatus( "FuelCounter", (double)iData );
					break;
				case 80:
					AddStatus( "FMS80_WheelBasedSpeed", iData / 3.6 );
					break;
				case 81:
					AddStatus( "FMS81_CruiseControlActive", iData != 0 );
					break;
				case 83:
					AddStatus( "FMS83_PTO_State", (double)iData );
					break;
				case 84:
					AddStatus( "FMS84_AcceleratorPedalPosition", (double)iData );
					break;
				case 85:
					AddStatus( "FMS85_EngineLoad", (double)iData );
					break;
				case 86:
					// Cumulative counters use uiData so values above int.MaxValue stay positive.
					AddStatus( "FMS86_TotalFuelUsed", (double)uiData );
					break;
				case 87:
					AddStatus( "FMS87_FuelLevel", (double)iData );
					break;
				case 88:
					AddStatus( "FMS88_EngineRPM", (double)iData );
					break;
				case 104:
					AddStatus( "FMS104_TotalEngineHours", (double)uiData );
					break;
				case 112:
					AddStatus( "FMS112_TotalDistance", (double)uiData );
					AddStatus( "Tachograph_112", (double)uiData );
					break;
				case 135:
					AddStatus( "FMS135_FuelRate", (double)iData );
					break;
				case 136:
					AddStatus( "FMS136_FuelEconomy", (double)iData );
					break;
				case 138:
					AddStatus( "FMS138_TotalFuelUsed", (double)uiData );
					break;
				case 179:
					AddStatus( "DigitalOutput1", iData != 0 );
					break;
				case 180:
					AddStatus( "DigitalOutput2", iData != 0 );
					break;
				case 181:
					AddStatus( "PDOP", iData / 10d );
					break;
				case 182:
					AddStatus( "HDOP", iData / 10d );
					break;
				case 175:
					// 0 - the unit left the auto geofence, 1 - it entered it
					AddStatus( "AutoGeofenceExit", iData == 0 );
					AddStatus( "AutoGeofenceEnter", iData == 1 );
					break;
				case 199:
					AddStatus( "VirtualOdometer", (double)uiData );
					break;
				case 201:
					AddStatus( "FuelLevelMeter1", (double)iData );
					break;
				case 202:
					// A signed byte, so 246 gives -10.
					AddStatus( "FuelTemperature1", (double)(sbyte)iData );
					break;
				case 203:
					AddStatus( "FuelLevelMeter2", (double)iData );
					break;
				case 204:
					AddStatus( "FuelTemperature2", (double)(sbyte)iData );
					break;
				case 205:
					AddStatus( "CellID", (double)uiData );
					break;
				case 206:
					AddStatus( "LAC", (double)uiData );
					break;
				case 207:
					// Eight hex digits, zero-padded, so 0xABCDEF gives "00ABCDEF".
					AddStatus( "RFID", uiData.ToString( "X8" ) );
					break;
				case 239:
					AddStatus( "Ignition", iData != 0 );
					break;
				case 240:
					AddStatus( "Movement", iData != 0 );
					break;
				case 241:
					_AddOperatorCode( uiData );
					break;
				case 247:
					AddStatus( "CrashDetection", iData != 0 );
					break;
				case 249:
					AddStatus( "JammingDetection", iData != 0 );
					// The same flag is stored under both names.
					AddStatus( "Jamming", iData != 0 );
					break;
				case 250:
					AddStatus( "Trip", iData != 0 );
					break;
				case 251:
					AddStatus( "Immobilizer", iData != 0 );
					break;
				case 252:
					AddStatus( "AuthorizedDriving", iData != 0 );
					break;
				case 253:
					// Green driving type: 1 - acceleration, 2 - braking, 3 - cornering
					_iHarshType = iData;
					break;
				case 254:
					// Kept until _EndOfRecord pairs it with the type from property 253.
					_dHarshValue = (double)iData;
					break;
				case 255:
					// km/h to m/s, so 90 gives 25.
					AddStatus( "OverSpeeding", iData / 3.6 );
					break;
				default:
					if( iPropertyID >= 89 && iPropertyID <= 103 )
					{
						// IDs 89 to 103 give AxleWeight_1 to AxleWeight_15.
						AddStatus( "AxleWeight_" + ( iPropertyID - 88 ), (double)uiData );
					}
					else if( ( iPropertyID >= 111 && iPropertyID <= 126 ) || ( iPropertyID >= 129 && iPropertyID <= 131 ) || ( iPropertyID >= 183 && iPropertyID <= 194 ) )
					{
						AddStatus( "Tachograph_" + iPropertyID, (double)uiData );
					}
					else if( iPropertyID >= 145 && iPropertyID <= 154 )
					{
						int iChannel = iPropertyID - 145;
						// IDs 145 to 154 give CAN0 to CAN9. The hex text has two digits per byte,
						// so a 2-byte 0x1A gives "001A".
						AddStatus( "CAN" + iChannel, (double)uiData );
						AddStatus( "CAN" + iChannel + "_HEX", uiData.ToString( "X" + ( iLength * 2 ) ) );
					}
					else if( iPropertyID >= 155 && iPropertyID <= 174 && !( this is TelPacketCodecAT1200 ) )
					{
						// The AT1200 numbers its zones from 157 (its own decoder)
						AddStatus( String.Format( "Geozone{0:00}", iPropertyID - 154 ), iData != 0 );
					}
					else if( this is TelPacketCodecODBII )
					{
						// For OBD packets, IDs 50 and 51 are decoded here, so the DigitalOutput
						// branch below never sees them.
						_ParseOBD( iPropertyID, iData, iLength, uiData );
					}
					else if( iPropertyID == 50 || iPropertyID == 51 )
					{
						// ID 50 gives DigitalOutput3 and ID 51 gives DigitalOutput4.
						AddStatus( "DigitalOutput" + ( iPropertyID - 47 ), iData != 0 );
					}
					break;
			}
		}

		/// <summary>
		/// OBD-II property IDs (FM1000 / FM1010, property namespace OBDII).
		/// </summary>
		private void _ParseOBD( int iPropertyID, int iData, int iLength, uint uiData )
		{
			switch( iPropertyID )
			{
				case 30:
					AddStatus( "DTC_Count", (double)iData );
					break;
				case 31:
					AddStatus( "OBD_CalculatedEngineLoad", (double)iData );
					break;
				case 32:
					// A signed byte, so 216 gives -40.
					AddStatus( "OBD_CoolantTemperature", (double)(sbyte)iData );
					break;
				case 33:
					AddStatus( "OBD_ShortTermFuelTrim1", (double)(sbyte)iData );
					break;
				case 35:
					AddStatus( "OBD_IntakeManifoldAbsolutePressure", (double)iData );
					break;
				case 36:
					AddStatus( "OBD_EngineRPM", (double)iData );
					break;
				case 37:
					AddStatus( "OBD_VehicleSpeed", iData / 3.6 );
					break;
				case 38:
					AddStatus( "OBD_TimingAdvance", (double)(sbyte)iData );
					break;
				case 39:
					AddStatus( "OBD_IntakeAirTemperature", (double)(sbyte)iData );
					break;
				case 40:
					// Hundredths, so 1234 gives 12.34.
					AddStatus( "OBD_MAFAirFlowRate", iData / 100d );
					break;
				case 41:
					AddStatus( "OBD_ThrottlePosition", (double)iData );
					break;
				case 42:
					AddStatus( "OBD_RunTimeSinceEngineStart", (double)iData );
					break;
				case 43:
					// km to m
					AddStatus( "OBD_MIL_Distance", iData * 1000d );
					break;
				case 45:
					AddStatus( "OBD_DirectFuelRailPressure", (double)iData );
					break;
				case 46:
					AddStatus( "OBD_CommandedEGR", (double)iData );
					break;
				case 47:
					AddStatus( "OBD_EGRError", (double)(sbyte)iData );
					break;
				case 48:
					AddStatus( "OBD_FuelLevel", (double)iData );
					break;
				case 49:
					// km to m.
					AddStatus( "OBD_CodeClearDistance", iData * 1000d );
					break;
				case 50:
					AddStatus( "OBD_BarometricPressure", (double)iData );
					break;
				case 51:
					// mV to V.
					AddStatus( "OBD_ControlModuleVoltage", iData / 1000d );
					break;
				case 58:
					// Signed 16-bit.
					AddStatus( "OBD_EngineOilTemperature", (double)(short)iData );
					break;
			}
		}

		/// <summary>
		/// Property IDs of the FMB920 (FMB series).
		/// </summary>
		private void _ParseFMB( int iPropertyID, int iData, int iLength, uint uiData )
		{
			switch( iPropertyID )
			{
				case 1:
					AddStatus( "DigitalInput1", iData != 0 );
					break;
				case 12:
					// 0.001 l
					AddStatus( "FuelUsedGPS", uiData / 1000d );
					break;
				case 13:
					// 0.01 l / 100 km
					AddStatus( "AvarageFuelUse", iData / 100d );
					break;
				case 16:
					AddStatus( "TotalOdometer", (double)uiData );
					break;
				case 17:
					// Signed 16-bit per axis, so 65535 gives -1.
					AddStatus( "AxisX", (double)(short)iData );
					break;
				case 18:
					AddStatus( "AxisY", (double)(short)iData );
					break;
				case 19:
					AddStatus( "AxisZ", (double)(short)iData );
					break;
				case 21:
					AddStatus( "GsmSignalStrength", (double)iData );
					break;
				case 24:
					AddStatus( "Speedometer", iData / 3.6 );
					break;
				case 66:
					AddStatus( "ExternalVoltage", iData / 1000d );
					break;
				case 67:
					AddStatus( "BatteryVoltage", iData / 1000d );
					break;
				case 68:
					AddStatus( "BatteryCurrent", iData / 1000d );
					break;
				case 69:
					// Unlike the FM table, this is stored as a flag.
					AddStatus( "GnnssStatus", iData != 0 );
					break;
				case 72:
				case 73:
				case 74:
				case 75:
					// IDs 72 to 75 fill slots 0 to 3 in tenths of a degree, so 235 gives 23.5.
					// Each is held until _EndOfRecord pairs it with its sensor ID.
					_arrOneWireTemp[ iPropertyID - 72 ] = (short)iData / 10d;
					break;
				case 80:
					AddStatus( "DataMode", (double)iData );
					break;
				case 179:
					AddStatus( "DigitalOutput1", iData != 0 );
					break;
				case 181:
					AddStatus( "PDOP", iData / 10d );
					break;
				case 182:
					AddStatus( "HDOP", iData / 10d );
					break;
				case 199:
					AddStatus( "TripOdometer", (double)uiData );
					break;
				case 200:
					AddStatus( "SleepMode", (double)iData );
					break;
				case 205:
					AddStatus( "CellID", (double)uiData );
					break;
				case 206:
					AddStatus( "LAC", (double)uiData );
					break;
				case 239:
					AddStatus( "Ignition", iData != 0 );
					break;
				case 240:
					AddStatus( "Movement", iData != 0 );
					break;
				case 241:
					_AddOperatorCode( uiData );
					break;
				case 247:
					AddStatus( "CrashDetection", iData != 0 );
					break;
			}
		}

		/// <summary>
		/// 8-byte properties: iButton (FM series) and the 1-Wire sensor IDs (FMB table).
		/// </summary>
		private void _ParsePropertyID64( int iPropertyID, long lData )
		{
			if( _usedDeviceDef == DeviceDefEnum.FMB920 )
			{
				int iSensor = -1;
				// The IDs are not consecutive. 76, 77, 79 and 71 map to slots 0 to 3 in that
				// order.
				switch( iPropertyID )
				{
					case 76: iSensor = 0; break;
					case 77: iSensor = 1; break;
					case 79: iSensor = 2; break;
					case 71: iSensor = 3; break;
				}
				// An ID of 0 leaves the slot empty, so that sensor's temperature is dropped.
				if( iSensor >= 0 && lData != 0 )
				{
					_arrOneWireID[ iSensor ] = lData.ToString( "X16" );
				}
			}
			else if( iPropertyID == 78 )
			{
				// Outside the FMB920, only ID 78 is decoded. A value of 0 stores only
				// IButton_Connected as false.
				bool bConnected = lData != 0;
				AddStatus( "IButton_Connected", bConnected );
				if( bConnected )
				{
					// IButton is most significant byte first. IButton_Reverse lists the bytes as
					// BitConverter returns them, so 0x0102030405060708 gives "0807060504030201".
					byte[] arrID = BitConverter.GetBytes( lData );
					// BitConverter gives the bytes least significant first
					StringBuilder sbReverse = new StringBuilder();
					foreach( byte b in arrID )
					{
						sbReverse.AppendFormat( "{0:X2}", b );
					}
					AddStatus( "IButton", lData.ToString( "X16" ) );
					AddStatus( "IButton_Reverse", sbReverse.ToString() );
				}
			}
		}

		private void _AddTemperature( string strName, int iData, int iLength )
		{
			// 2-byte values are sign-extended via short, so 65336 gives -200 and then -20.0.
			// 4-byte values are already signed.
			double dTemperature = ( iLength == 2 ? (short)iData : iData ) / 10d;

			// The device sends values outside the sensor's range (for example 850 or 3000) when the
			// sensor is not ready or not connected.
			bool bValid = dTemperature >= -55 && dTemperature <= 125;
			// The _Valid flag is always written. The temperature itself is added only when it is
			// in range.
			AddStatus( strName + "_Valid", bValid );
			if( bValid )
			{
				AddStatus( strName, dTemperature );
			}
		}

		private void _AddOperatorCode( uint uiOperatorCode )
		{
			AddStatus( "OperatorCode", (double)uiOperatorCode );
			// The operator code splits as MCC then two-digit MNC, so 24001 gives MCC 240 and MNC 1.
			AddStatus( "MNC", (double)( uiOperatorCode % 100 ) );
			AddStatus( "MCC", (double)( uiOperatorCode / 100 ) );
		}

		/// <summary>
		/// Adds the values made of several properties of the record.
		/// </summary>
		private void _EndOfRecord()
		{
			// A type outside 1 to 3, including 0 when 253 was absent, adds nothing. Any value read
			// is then dropped.
			if( _iHarshType >= 1 && _iHarshType <= 3 )
			{
				string[] arrNames = new string[] { "HarshAcceleration", "HarshBraking", "HarshCornering" };
				for( int i = 0; i < arrNames.Length; i++ )
				{
					// Exactly one flag is true, so type 2 sets HarshBraking and clears the other
					// two.
					AddStatus( arrNames[ i ], i == _iHarshType - 1 );
				}
				if( !double.IsNaN( _dHarshValue ) )
				{
					// The value's name follows the type, for example HarshBrakingValue.
					AddStatus( arrNames[ _iHarshType - 1 ] + "Value", _dHarshValue );
				}
			}

			for( int i = 0; i < _arrOneWireID.Length; i++ )
			{
				// A sensor is reported only when both its ID and its temperature were read.
				if( _arrOneWireID[ i ] != null && !double.IsNaN( _arrOneWireTemp[ i ] ) )
				{
					AddOneWire( _arrOneWireID[ i ], _arrOneWireTemp[ i ] );
				}
			}
		}
	}
}
