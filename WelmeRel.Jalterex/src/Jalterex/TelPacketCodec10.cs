using System.Collections.Generic;

using Privitix.Geo;
using WelmeRel.Online;

namespace WelmeRel.Jalterex
{
	public class TelPacketCodec10 : TelPacket
	{
		private byte[]	_arrData = null;

		public TelPacketCodec10()
		{
		}

		public override TelCodec	Codec{ get{ return TelCodec.Codec10; } }

		public byte[]	Data{ get{ return _arrData; } }

		protected override int	DoParseData( byte[] arrData, int iStart )
		{
			List<byte> lstTemp = new List<byte>();

			// Copies from iStart up to but not including the last byte; an empty array results
			// when iStart is at or past that byte.
			for( int i=iStart; i<(arrData.Length-1); i++ ) // -1 to strip away padding at the end of packet
			{
				lstTemp.Add( arrData[ i ] );
			}
			_arrData = lstTemp.ToArray();

			// Returns the bytes copied plus one, so 20 copied bytes give 21.
			return lstTemp.Count + 1; // +1 to include codec byte
		}
	}
}
