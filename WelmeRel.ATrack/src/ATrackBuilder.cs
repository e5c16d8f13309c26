/*
 * Builds a fixed 12-byte acknowledgement: two header bytes, the device ID as eight big-endian
 * bytes, then a two-byte sequence number.
 */
using System;

namespace WelmeRel.ATrack
{
    public class ATrackBuilder
    {
		public static byte[] BuildACK(string strDeviceID, int iSeqID)
		{
			// Throws if the ID is null, not decimal, or beyond 64 bits.
			ulong deviceID = UInt64.Parse(strDeviceID);

			byte[] msg = new byte[12];
			msg[0] = 0xFE;
			msg[1] = 0x02;

			msg[2] = (byte) (deviceID >> 56);
			msg[3] = (byte) (deviceID >> 48);
			msg[4] = (byte) (deviceID >> 40);
			msg[5] = (byte) (deviceID >> 32);
			msg[6] = (byte) (deviceID >> 24);
			msg[7] = (byte) (deviceID >> 16);
			msg[8] = (byte) (deviceID >>  8);
			msg[9] = (byte) (deviceID >>  0);

			// Only the low 16 bits survive: 0x12345 gives 0x23, 0x45.
			msg[10] = (byte) (iSeqID >> 8);
			msg[11] = (byte) (iSeqID >> 0);

			return msg;
		}
    }
}
