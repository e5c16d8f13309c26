/*
 * Table-driven reflected CRC-16 with polynomial 0xA001, which is 0x8005 bit-reversed, and an
 * initial value of 0. The constructor fills a 256-entry table once. ComputeChecksum then folds
 * each byte from a start index to the end of the array, using one table lookup per byte.
 */
using System;
using System.Text;

namespace WelmeRel.ATrack
{
    /// <summary>
    /// Simple 16-bit CRC-class.
    /// </summary>
    /// <remarks>
    /// It provides a table-driven method to compute 16-bit crc values using the polynomial of 'polynomial'.
    /// </remarks>
    public class Crc16
    {
        #region Members

        private ushort[] table = new ushort[256];

        /// <summary>
        /// Polynomial used to calculate CRC.
        /// </summary>
        private const ushort polynomial = 0xA001;

        #endregion

        #region Constructors

        public Crc16()
        {
            // Entry i is the CRC of the single byte i. It is built with 8 right shifts, XORing in
            // the polynomial whenever the low bit of crc ^ c is set.
            for (ushort i = 0; i < table.Length; ++i)
            {
                ushort crc = 0;
                ushort c = i;

                for (byte j = 0; j < 8; ++j)
                {
                    if (((crc ^ c) & 1) != 0)
                    {
                        crc = (ushort)((crc >> 1) ^ polynomial);
                    }
                    else
                    {
                        crc >>= 1;
                    }
                    c >>= 1;
                }

                table[i] = crc;
            }
        }
        #endregion

        #region Methods

        public ushort ComputeChecksum(byte[] bytes, int iStart)
        {
            // timeInTicks holds the running CRC. An iStart equal to the array length returns 0.
            ushort timeInTicks = 0;
            for (int i = iStart; i < bytes.Length; ++i)
            {
                // The low byte of the running CRC XOR the input byte selects the table entry, and
                // the high byte shifts down.
                byte index = (byte) (timeInTicks ^ bytes[i]);
                timeInTicks = (ushort) ((timeInTicks >> 8) ^ table[index]);
            }
            return timeInTicks;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes, int iStart)
        {
            ushort sum = ComputeChecksum(bytes, iStart);
            // BitConverter uses machine byte order, so the low byte comes first on little-endian
            // machines.
            return BitConverter.GetBytes(sum);
        }
        #endregion
    }
}
