/*
 * Computes a 16-bit CRC seeded with 0xFFFF, and reads the expected CRC that a message carries as
 * four ASCII hex characters just before its last two bytes.
 */
using System;
using System.Text;
using Privitix.Buffer.CRC;
using Privitix.Reflection;


namespace WelmeRel.BelroVel
{
    public class BelroVelCRC16: Crc16
    {
        protected override ushort m_CRCStart()
        {
            return UInt16.MaxValue;
        }
		public ushort GetCRCFromData(byte[] arrData)
        {
			ushort arrCRC = 0;

			StringBuilder sb = new StringBuilder();
			for (int i = (arrData.Length - 6); i < (arrData.Length - 2); i++)
			{
                sb.Append((char)arrData[i]);
			}
			// Characters "1A2B" yield 0x1A2B; non-hex text makes Parse throw, and the method
			// returns 0.
			try{
				arrCRC = UInt16.Parse(sb.ToString(),System.Globalization.NumberStyles.HexNumber);
			}
			catch
			{
			}

            return arrCRC;
		}
    }
}
