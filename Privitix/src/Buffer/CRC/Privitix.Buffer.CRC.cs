/*
 * Computes 16-bit CRCs over a byte range. Each subclass builds a 256-entry table once in its
 * constructor, then consumes one input byte per table lookup. Crc16 uses the reflected,
 * right-shifting form with start value from m_CRCStart, while CrcCCITT shifts left and starts from
 * 0xFFFF unless a caller passes another value.
 */
namespace Privitix.Buffer.CRC
{
    using System;

    public abstract class Crc
    {
        public abstract ushort Calc(byte[] arrData, int iStart, int iLength);

        public static byte[] ShortToByteArray(ushort usCrc)
        {
            // High byte first, so 0x1234 becomes {0x12, 0x34}.
            return new byte[] { (byte)(usCrc >> 8), (byte)(usCrc & 0xFF) };
        }
    }

    public class Crc16 : Crc
    {
        /// <summary>
        /// Traditional CRC-16 with generator polynomial x16 + x15 + x2 + 1
        /// </summary>
        private ushort[] m_arrTable = new ushort[256];

        public Crc16()
            : base()
        {
            ushort nCrcAccum;
            ushort n_Polynomial = 0xA001;

            // Entry n holds the CRC of the single byte n from a zero accumulator, so Calc can
            // process a whole byte per lookup.
            for (ushort n_dividend = 0; n_dividend < m_arrTable.Length; n_dividend++)
            {
                nCrcAccum = 0;
                ushort shiftedDividend = n_dividend;
                for (byte bit = 0; bit < 8; ++bit)
                {
                    // Bits are taken least significant first; 0xA001 is 0x8005 bit-reversed to
                    // match that order.
                    if (((nCrcAccum ^ shiftedDividend) & 0x01) != 0)
                        nCrcAccum = (ushort)((nCrcAccum >> 1) ^ n_Polynomial);
                    else
                        nCrcAccum >>= 1;
                    shiftedDividend >>= 1;
                }
                m_arrTable[n_dividend] = nCrcAccum;
            }
        }

        /// <summary>
        /// Calculate the CRC16 value on the supplied data.
        /// </summary>
        /// <param name="arrData">Array with data</param>
        /// <param name="iStart">Start index</param>
        /// <param name="iLength">Length of data to calculate crc on</param>
        /// <returns>Calculated CRC check</returns>
        public override ushort Calc(byte[] arrData, int iStart, int iLength)
        {
            ushort nCrcAccum = m_CRCStart();
            // No bounds check: iStart..iStart+iLength must lie inside arrData; a zero length
            // returns the start value unchanged.
            for (int i = iStart; i < iStart + iLength; i++)
            {
                // The low byte of the accumulator XOR the data byte picks the entry; the remaining
                // high byte shifts down into place.
                byte nIndex = (byte)(nCrcAccum ^ arrData[i]);
                nCrcAccum = (ushort)((nCrcAccum >> 8) ^ m_arrTable[nIndex]);
            }
            return nCrcAccum;
        }

        /// <summary>
        /// Subclasses override this to change the initial accumulator.
        /// </summary>
        protected virtual ushort m_CRCStart()
        {
            return (0);
        }
    }

    public class CrcCCITT : Crc
    {
        private ushort[] m_arrTable = new ushort[256];

        public CrcCCITT()
        {
            //x16 + x12 + x5 + 1
            ushort poly = 0x1021;

            for (int i = 0; i < 256; ++i)
            {
                ushort crc = 0;
                ushort a
                             = (ushort)(i << 8);

                for (int j = 0; j < 8; ++j)
                {
                    // Most significant bit first, the mirror of Crc16's loop.
                    if (((crc ^ a) & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ poly);
                    else
                        crc <<= 1;
                    a <<= 1;
                }

                m_arrTable[i] = crc;
            }
        }

        public override ushort Calc(byte[] arrData, int iStart, int iLength)
        {
            return Calc(arrData, iStart, iLength, 0xFFFF);
        }


        public ushort Calc(byte[] arrData, int iStart, int iLength, ushort initializedValue)
        {
            ushort crc = initializedValue;

            for (int i = iStart; i < iStart + iLength; i++)
            {
                // Here the high byte of crc combines with the data byte, and the low byte shifts
                // up.
                byte index = (byte)((crc >> 8) ^ arrData[i]);
                crc = (ushort)((crc << 8) ^ m_arrTable[index]);
            }

            return crc;
        }
    }

}
