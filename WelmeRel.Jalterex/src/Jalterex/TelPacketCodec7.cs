/*
 * Decodes one Codec7 record into a track point and named status values. The record is a 4-byte
 * time and priority word, then a mask byte, then an optional GPS block whose fields follow a
 * second mask. Up to three IO groups follow, holding 1-, 2- and 4-byte values. DoParseData returns
 * the number of bytes consumed from iStart.
 */
using System;

using Privitix.Geo;
using WelmeRel.Online.Command;

namespace WelmeRel.Jalterex
{
	public class TelPacketCodec7 : TelPacket
	{
		public TelPacketCodec7()
		{
		}

		public override TelCodec	Codec{ get{ return TelCodec.Codec7; } }

		protected override int	DoParseData( byte[] arrData, int iStart )
		{
			int iOffset = 0;

			DateTime dtEventTime = TelTcpParser.ParseDateTime2007( arrData, iStart + iOffset );
			// Priority (2 bits)
			uint uiPriority = (uint)TelTcpParser.ParseInt32( arrData, iStart + iOffset );
			// The same four bytes hold both the time and the priority; the unsigned shift keeps
			// only the top two bits, giving 0 to 3, and 2 flags SOS.
			uiPriority >>= 30;
			if( uiPriority == 0x000000002 )
			{
				AddStatus( "SOS", true );
			}
			iOffset += 4;

			int iMaskFlags = (int)( arrData[ iStart + iOffset ] );
			iOffset++;

			bool bGpsHasValidDataFlag = ( iMaskFlags & 0x01 ) != 0;

			// Mask bits 0x02, 0x04 and 0x08 add value widths 1, 2 and 4 in that order; mask 0x0A,
			// for example, gives two groups, first 1-byte and then 4-byte.
			int[] arrData_Octal = new int[ 3 ];
			int iData_Octal_Count = 0;

			if( ( iMaskFlags & 0x02 ) != 0 )
			{
				arrData_Octal[ iData_Octal_Count ] = 1;
				iData_Octal_Count++;
			}
			if( ( iMaskFlags & 0x04 ) != 0 )
			{
				arrData_Octal[ iData_Octal_Count ] = 2;
				iData_Octal_Count++;
			}
			if( ( iMaskFlags & 0x08 ) != 0 )
			{
				arrData_Octal[ iData_Octal_Count ] = 4;
				iData_Octal_Count++;
			}

			if( bGpsHasValidDataFlag )
			{
				double dLatitude = 0;
				double dLongitude = 0;
				double dAltitude = 0;
				double dDirection = 0;
				double dSpeed = 0;

				int iGpsMask = (int)arrData[iStart + iOffset];
				iOffset++;

				if( ( iGpsMask & 0x01 ) != 0 )
				{
					dLatitude = TelTcpParser.ParseFloat( arrData, iStart + iOffset );
					iOffset += 4;
					dLongitude = TelTcpParser.ParseFloat( arrData, iStart + iOffset );
					iOffset += 4;
				}
				if( ( iGpsMask & 0x02 ) != 0 )
				{
					dAltitude = TelTcpParser.ParseInt16( arrData, iStart + iOffset );
					iOffset += 2;
				}
				if( ( iGpsMask & 0x04 ) != 0 )
				{
					// Direction is one byte scaled to degrees, so 64 becomes 90.
					dDirection = ( arrData[iStart + iOffset] * 360d / 256d );
					iOffset++;
				}
				if( ( iGpsMask & 0x08 ) != 0 )
				{
					dSpeed = (float)( (int)( arrData[iStart + iOffset] ) );
					iOffset++;
				}

				// Without a satellite count the fix counts as valid; with one, fewer than three
				// satellites mark it invalid.
				bool bGpsHasValidData = true;
				if( ( iGpsMask & 0x10 ) != 0 )
				{
					int iSatelliteCount = arrData[ iStart + iOffset ];
					AddStatus( "SatelliteCount", (double)iSatelliteCount );
					iOffset++;

					// valid data are defined as a GPS fix with a minimum of 3 satellites
					bGpsHasValidData = iSatelliteCount >= 3;
				}

				// The track point is built before the cell fields, which only add status values;
				// any field left out of the mask stays 0.
				SetTrackPoint( new TrackPoint( new Position( dLongitude, dLatitude, dAltitude ),
					new Velocity( dSpeed, dDirection, SpeedUnits.Kph ),
					dtEventTime, bGpsHasValidData ) );

				if( ( iGpsMask & 0x20 ) != 0 )
				{
					AddStatus( "CellID", (double)TelTcpParser.ParseInt32( arrData, iStart + iOffset ) );
					iOffset += 4;
				}
				if( ( iGpsMask & 0x40 ) != 0 )
				{
					AddStatus( "SignalQuality", (double)( (int)arrData[ iStart + iOffset ] ) );
					iOffset++;
				}
				if( ( iGpsMask & 0x80 ) != 0 )
				{
					uint uiOperatorCode = TelTcpParser.ParseUInt32( arrData, iStart + iOffset );
					AddStatus( "OperatorCode", (double)uiOperatorCode );
					// The operator code splits at two decimal digits: 24601 gives MNC 1 and MCC
					// 246.
					AddStatus( "MNC", (double)( uiOperatorCode % 100 ) );
					AddStatus( "MCC", (double)( uiOperatorCode / 100 ) );
					iOffset += 4;
				}
			}
			else // if not bGpsHasValidDataFlag
			{
				// no data from GPS device
				SetTrackPoint( new TrackPoint( new Position( 0, 0 ), null, dtEventTime, false ) );
			}

			// IO-Elements
			for( int j = 0; j < iData_Octal_Count; j++ )
			{
				// Each group starts with an object count byte; each object is an ID byte followed
				// by a value of the group's width.
				int iObjectCount = (int)( arrData[ iStart + iOffset ] );
				iOffset++;
				for( int i = 0; i < iObjectCount; i++ )
				{
					int iObjectID = (int)( arrData[ iStart + iOffset ] );
					iOffset++;

					int iObjectValue = 0;
					if( arrData_Octal[ j ] == 1 )
					{
						// Byte
						iObjectValue = (int)( arrData[ iStart + iOffset ] );
					}
					else if( arrData_Octal[ j ] == 2 )
					{
						iObjectValue = TelTcpParser.ParseInt16( arrData, iStart + iOffset );
					}
					else if( arrData_Octal[ j ] == 4 )
					{
						iObjectValue = TelTcpParser.ParseInt32( arrData, iStart + iOffset );
					}
					// The offset advances by the width even for IDs the switch ignores, which
					// keeps later objects aligned.
					iOffset += arrData_Octal[ j ];

					switch( iObjectID )
					{
						case 1:
							// Battery Level in %
							AddStatus( "BatteryLevel", (double)( iObjectValue ) );
							break;
						case 2:
							// [Device Status (USB Connected==1)]
							AddStatus( "UsbConnected", iObjectValue != 0 );
							break;
						case 5:
							// [Live Time]
							AddStatus( "LiveTime", (double)( iObjectValue ) );
							break;
						// HDOP, VDOP and PDOP are divided by 10, so 12 becomes 1.2.
						case 20:
							// HDOP value (Horizontal Dilution Of Precision)
							AddStatus( "HDOP", iObjectValue / 10d );
							break;
						case 21:
							// VDOP value (Vertical Dilution Of Precision)
							AddStatus( "VDOP", iObjectValue / 10d );
							break;
						case 22:
							// PDOP value (Position/Perpendicular Dilution Of Precision)
							AddStatus( "PDOP", iObjectValue / 10d );
							break;
						// Divided by 1000, so 4150 becomes 4.15.
						case 103:
							AddStatus( "BatteryVoltage", iObjectValue / 1000d );
							break;
						case 240:
							AddStatus( "Movement", iObjectValue != 0 );
							break;
						case 23:
							AddStatus( "PlusButtonPressed", iObjectValue != 0 );
							break;
						case 24:
							AddStatus( "MinusButtonPressed", iObjectValue != 0 );
							break;
					}
				}
			}

			// iOffset counts bytes from iStart and covers every field read above.
			return iOffset;
		}
	}
}
