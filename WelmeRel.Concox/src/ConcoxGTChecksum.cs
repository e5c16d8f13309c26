/*
 * Computes, checks and writes the two-byte frame checksum. It covers bytes from index 2 up to the
 * serial number, skipping the start bytes, the checksum itself and the two stop bytes, and is
 * stored high byte first just before the stop bytes.
 */
namespace WelmeRel.Concox
{
	public class ConcoxGTChecksum
	{
		private static ushort[] crc16_table = {
													0x0000, 0x1081, 0x2102, 0x3183, 0x4204, 0x5285, 0x6306, 0x7387,
													0x8408, 0x9489, 0xA50A, 0xB58B, 0xC60C, 0xD68D, 0xE70E, 0xF78F  
												 };

		public static bool VerifyChecksum(byte[] arrPackage)
		{
			int nChecksum = crc16(arrPackage, 2, arrPackage.Length - 6);

			return (((nChecksum & 0xFF00) >> 8) == arrPackage[arrPackage.Length - 4]) && ((nChecksum & 0xFF) == (arrPackage[arrPackage.Length - 3]));
		}

		public static void SetChecksum(byte[] arrPackage)
		{
			int nChecksum = crc16(arrPackage, 2, arrPackage.Length - 6);

			arrPackage[arrPackage.Length - 4] = (byte)((nChecksum & 0xFF00) >> 8);
			arrPackage[arrPackage.Length - 3] = (byte)(nChecksum & 0xFF);
		}
		private static int crc16(byte[] buf, int iStart, int buflen)
		{
			int fcs = 0xFFFF;
			for (int i = iStart; i < buflen + iStart; i++)
			{
				// Each byte feeds the table twice, low nibble then high nibble, four bits per
				// step. The register starts at 0xFFFF and is inverted at the end.
				fcs = (fcs >> 4) ^ crc16_table[(int)((fcs & 0xF) ^ (int)(buf[i] & 0x0F))];
				fcs = (fcs >> 4) ^ crc16_table[(int)((fcs & 0xF) ^ (int)(buf[i] / 16))];
			}
			return (fcs ^ 0xFFFF);
		}
	}
}
