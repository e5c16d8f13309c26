/*
 * Frames an outgoing Jalterex byte array. ToByteArray takes a 4-byte prefix from _GetPacketPrefix
 * and a codec-specific payload from _BuildPayload. It then appends a 4-byte payload length, the
 * payload and a 4-byte CRC of the payload. Direction, codec and data are fixed by the constructor,
 * and only Codec10 and Codec12 produce a packet.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Privitix.Geo;
using Privitix.Message;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using Privitix.Buffer.CRC;

namespace WelmeRel.Jalterex
{
	public class TelBuilder
	{
		private TelBuilderDirection _direction = TelBuilderDirection.Out;
		private TelCodec _codec = TelCodec.Codec10;
		private byte[] _arrData = null;

		public TelBuilder( TelBuilderDirection direction, TelCodec codec, byte[] arrData )
		{
			_direction = direction;
			_codec = codec;
			_arrData = arrData;
		}

		public byte[] ToByteArray()
		{
			byte[] arrParserData = null;

			// The prefix is written in BitConverter's host byte order, while the length and CRC
			// are reversed, which gives big-endian on little-endian hosts; 3 data bytes under
			// Codec10 make a 6-byte payload and an 18-byte packet.
			int iPrefix = _GetPacketPrefix();
			byte[] arrPayload = _BuildPayload();
			// Any codec other than Codec10 or Codec12 leaves the payload null, so null is
			// returned.
			if( arrPayload != null )
			{
				byte[] arrTemp;
				List<byte> lstData = new List<byte>();

				arrTemp = BitConverter.GetBytes( iPrefix );
				lstData.AddRange( arrTemp );

				arrTemp = BitConverter.GetBytes( arrPayload.Length );
				Array.Reverse( arrTemp );
				lstData.AddRange( arrTemp );

				lstData.AddRange( arrPayload );

				Crc16 crc16 = new Crc16();
				ulong iCrcOnPayload = crc16.Calc( arrPayload, 0, arrPayload.Length );
				// The CRC covers only the payload, not the prefix or length, and is narrowed to
				// int and written as four bytes.
				int iCrc = (int)iCrcOnPayload;

				arrTemp = BitConverter.GetBytes( iCrc );
				Array.Reverse( arrTemp );
				lstData.AddRange( arrTemp );

				arrParserData = lstData.ToArray();
			}

			return arrParserData;
		}

		private int _GetPacketPrefix()
		{
			int iPrefix = 0;

			// Codec10 packets carry the direction value as prefix; every other codec gets zero.
			if( _codec == TelCodec.Codec10 )
			{
				iPrefix = (int)_direction;
			}

			return iPrefix;
		}

		private byte[] _BuildPayload()
		{
			byte[] arrPayloadCodec = null;

			if( _codec == TelCodec.Codec10 )
			{
				arrPayloadCodec = _BuildPayloadCodec10();
			}
			else if( _codec == TelCodec.Codec12 )
			{
				arrPayloadCodec = _BuildPayloadCodec12();
			}

			return arrPayloadCodec;
		}

		private byte[] _BuildPayloadCodec10()
		{
			List<byte> lstPayload = new List<byte>();

			lstPayload.Add( (byte)(int)_codec );
			// The payload is the codec value as one byte, 0x01, the data unchanged and a closing
			// 0x01; a null _arrData makes AddRange throw.
			lstPayload.Add( (byte)0x01 );
			lstPayload.AddRange( _arrData );
			lstPayload.Add( (byte)0x01 );

			return lstPayload.ToArray();
		}

		private byte[] _BuildPayloadCodec12()
		{
			byte[] arrTemp;
			List<byte> lstPayload = new List<byte>();

			lstPayload.Add( (byte)(int)_codec );
			lstPayload.Add( (byte)0x01 );
			// Unlike Codec10, Codec12 puts the direction inside the payload, followed by a
			// reversed 4-byte data length ahead of the data.
			lstPayload.Add( (byte)(int)_direction );

			arrTemp = BitConverter.GetBytes( _arrData.Length );
			Array.Reverse( arrTemp );
			lstPayload.AddRange( arrTemp );

			lstPayload.AddRange( _arrData );

			lstPayload.Add( (byte)0x01 );

			return lstPayload.ToArray();
		}
	}
}
