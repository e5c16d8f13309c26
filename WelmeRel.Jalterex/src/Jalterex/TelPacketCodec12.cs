using System.Collections.Generic;
using System.Text;

using Privitix.Geo;
using WelmeRel.Online;

namespace WelmeRel.Jalterex
{
	public class TelPacketCodec12 : TelPacket
	{
		private byte[] _arrData = null;
		private int _iErrorCode = 0;
		private int _iCommandType = 0;

		public TelPacketCodec12()
		{
		}

		public override TelCodec Codec{ get{ return TelCodec.Codec12; } }

		public bool IsGarmin
		{
			get{ return _iCommandType == (int)TelCodec12Type.GarminRawData || _iCommandType == (int)TelCodec12Type.GarminSendCommand || _iCommandType == (int)TelCodec12Type.GarminCommandResponse; }
		}

		public bool IsCommand
		{
			get{ return _iCommandType == (int)TelCodec12Type.ExecCommand_GPRS ||
					_iCommandType == (int)TelCodec12Type.ExecCommand_RS232;
			}
		}

		public bool IsDDD
		{
			get{ return _iCommandType == (int)TelCodec12Type.DDD; }
		}

		public int CommandType{ get{ return _iCommandType; } }

		public int ErrorCode{ get{ return _iErrorCode; } }

		public byte[] Data{ get{ return _arrData; } }

		protected override int DoParseData( byte[] arrPacket, int iStart )
		{
			List<byte> lstTemp = new List<byte>();

			// strip of prefix: 4b (FFFFFFFF) + 4b lenght (not included in iStart)
			int i = iStart + 5;
			for( ; i<(arrPacket.Length-1); i++ ) // -1 to strip away padding at the end of packet
			{
				lstTemp.Add( arrPacket[ i ] );
			}
			_arrData = lstTemp.ToArray();

			// The type byte is read only when present, otherwise the type stays 0.
			if( arrPacket.Length > iStart )
				_iCommandType = arrPacket[ iStart ];

			if( IsCommand && _arrData != null )
			{
				// Only all-ASCII command replies are kept as text.
				if( TelProtocol.IsASCII( _arrData, _arrData.Length ) )
				{
					AddStatus( "OriginalSMS", System.Text.Encoding.ASCII.GetString( _arrData ) );
				}
			}

			if( _iCommandType == 9 ) // 9
			{
				if( arrPacket.Length >= iStart + 5 )
				{
					// For type 9 the four bytes after the type byte are read as the error code.
					_iErrorCode = TelTcpParser.ParseInt32( arrPacket, iStart + 1 );
				}
			}
			else if ( _iCommandType == (int)TelCodec12Type.DDD ) // 17 // DDD Reader
			{
				// DDD data holds 14 ASCII requested bytes, 14 sent bytes, then error text; shorter
				// data adds no DDD status.
				int iErrorOffset = 28;
				if( lstTemp.Count >= iErrorOffset )
				{
					string strRequested = System.Text.Encoding.ASCII.GetString( lstTemp.GetRange( 0, 14 ).ToArray() );
					AddStatus( "DDD_Requested", strRequested );

					string strSent = System.Text.Encoding.ASCII.GetString( lstTemp.GetRange( 14, 14 ).ToArray() );
					AddStatus( "DDD_Sent", strSent );

					// The length bytes are shifted by 24, 16, 8 and 0 bits and summed, then clamped
					// to the data length; error text is added only past offset 28.
					int iErrorLength = ( arrPacket[ iStart + 1 ] << 24 ) + ( arrPacket[ iStart + 2 ] << 16 ) + ( arrPacket[ iStart + 3 ] << 8 ) + ( arrPacket[ iStart + 4 ] );
					if( iErrorLength > lstTemp.Count )
					{
						iErrorLength = lstTemp.Count;
					}
					if( iErrorLength > iErrorOffset )
					{
						string strErrors = System.Text.Encoding.ASCII.GetString( lstTemp.GetRange( iErrorOffset, iErrorLength - iErrorOffset ).ToArray() );
						AddStatus( "DDD_Errors", strErrors );
					}
				}
			}
			else if(  _iCommandType == (int)TelCodec12Type.ExecCommand_RS232 ) // 6 == RS232
			{
				// SMS / RS232 command
				// Starts with "%", ends with CR + LF
				// Separators are "?" + CR + LF
				List<string> lstTracks = ParseRS232_Tracks( lstTemp );
				// Tracks are stored only when exactly three were found.
				if( lstTracks != null && lstTracks.Count == 3 )
				{
					AddStatus( "RS232_Track1", lstTracks[ 0 ] );
					AddStatus( "RS232_Track2", lstTracks[ 1 ] );
					AddStatus( "RS232_Track3", lstTracks[ 2 ] );
				}
			}
			return lstTemp.Count + 1; // +1 to include codec byte
		}

		private List<string> ParseRS232_Tracks( List<byte> lstTracksData )
		{
			List<string> lstTracks = new List<string>();
			List<byte> lstTrack = new List<byte>();
			if( lstTracksData.Count == 0 || lstTracksData[ 0 ] != '%' )
				return null;

			// Stops three short of the end so the look-ahead to i+3 stays in range.
			for( int i = 1; i < lstTracksData.Count - 3; i++ )
			{
				// skip % at the begin and LF+CR at the end
				lstTrack.Add( lstTracksData[ i ] );
				if( lstTracksData[ i + 1 ] == '?' && lstTracksData[ i + 2 ] == 0x0d && lstTracksData[ i + 3 ] == 0x0a )
				{
					// end of track: ? followed by CR followed by LF
					lstTracks.Add( System.Text.Encoding.ASCII.GetString( lstTrack.ToArray() ) );
					// Together with the loop increment this moves past '?', CR, LF and one more
					// byte.
					i += 4;
					lstTrack = new List<byte>();
				}
				// At most three tracks are collected.
				if( lstTracks.Count == 3 )
					break;
			}

			return lstTracks;
		}

		public override string ToString()
		{
			string strToString;

			// Command packets print their data as ASCII text instead of codec and track point.
			if( this.IsCommand )
				strToString = System.Text.Encoding.ASCII.GetString( this.Data );
			else
				strToString = base.ToString();

			return strToString;
		}
	}
}
