/*
 * Reads values of 1, 8, 32 or any number of bits from bytes queued in a circular buffer. Callers
 * push bytes with WriteData and then read. Each read uses m_iBitIndex, the bit position inside the
 * front byte, and seeks the buffer one byte once a byte is used up. The LSB-first flag sets the
 * bit order inside a byte, and ReadInt32 joins four 8-bit reads in big- or little-endian order.
 */
using System;

namespace Privitix.Buffer
{
	public class BitParser
	{
		#region Public properties
		
		public int BitsInBuffer
		{
			get
			{
				// Bits already taken from the front byte are subtracted. For example, 3 bytes with
				// index 5 give 24 - 5 = 19.
				int bits = m_cirBuf.UsedLength * 8;

				if(bits > 0)
					bits -= m_iBitIndex;
			
				return bits;
			}
		}
		#endregion
		#region Private variables
		
		private int m_iBitIndex = 0;
		private Circular m_cirBuf = null;
		private bool m_bBigEndian = false;
		private bool m_bParseLsbFirst = false;
		#endregion
		public BitParser(int iSizeInBytes, bool bParseLsbFirst, bool bBigEndian)
		{
			m_cirBuf = new Circular(iSizeInBytes);
			m_bBigEndian = bBigEndian;
			m_bParseLsbFirst = bParseLsbFirst;
		}
		
		public int WriteData(byte[] arrData, int iStart, int iLength)
		{
			return m_cirBuf.Write(arrData, iStart, iLength);
		}
		
		public int ReadInt1()
		{
			int result		= 0;
			// A -1 here means no byte is available, and that -1 is returned as the result.
			int iByte		= m_cirBuf.PeekByte();
			if(iByte == -1)
			{
				result = -1;
			}
			else
			{
				if(m_bParseLsbFirst)
				{
					result = (iByte >> m_iBitIndex ) & 0x01;
				}
				else
				{
					result = (iByte >> (7 - m_iBitIndex ) ) & 0x01;
				}

				// After the eighth bit the front byte is used up, so the index resets and the
				// buffer moves one byte on.
				if(++m_iBitIndex >= 8)
				{
					m_iBitIndex = 0;
					m_cirBuf.Seek(1);
				}
			}
			return result;
		}
		
		public int ReadInt8()
		{
			int result	= 0;
			if (BitsInBuffer < 8)
			{
				result = -1;
			}
			else
			{
				int iFirstByte	= m_cirBuf.PeekByte(); // reads a byte but does not change the cursor
				m_cirBuf.Seek(1); // we don't need the byte we just read, so we move cursor
				int iNextByte	= m_cirBuf.PeekByte();
                
				if(m_bParseLsbFirst)
				{
					// For example, with index 3 the upper 5 bits of the first byte fill the low
					// bits of the result and the next byte's low 3 bits fill the top.
					result = ( (iFirstByte >> m_iBitIndex) | iNextByte << (8 - m_iBitIndex) ) & 0xFF;
				}
				else
				{
					result = (iFirstByte << m_iBitIndex) & 0xFF;
					if (iNextByte != -1)
					{
						result |= ( iNextByte >> (8 - m_iBitIndex ) ) & 0xFF;
					}				
				}
			}
			return result;
		}

		
		public int ReadInt32()
		{
			int result	= 0;
			// c0         c1       c2     c3
			// 01234567 89012345  67890123 45678901  - bits
			// eeeeeeee eeeeeeee  eeeeeeee eeeeeeee
			int c0	= ReadInt8();
			int c1	= ReadInt8();
			int c2	= ReadInt8();
			int c3	= ReadInt8();

			if(m_bBigEndian)
			{
				result  = (c0<<24) | (c1<<16) | (c2<<8) | c3;		
			}
			else
			{
				result =  c0|(c1<<8)|(c2<<16)|(c3<<24);
			}
			return result;
		}
		
		public int ReadIntX(int iCount)
		{
			int result = 0;
			// Capping the count at 31 keeps the result below the sign bit of an int, and -1 means
			// too few bits or too large a count.
			if(iCount > 31 || iCount > BitsInBuffer)
			{
				result = -1;
			}
			else
			{
				for(int i = 0; i < iCount; i++)
				{
					int iBit = ReadInt1();
					if(m_bParseLsbFirst)
					{
						result |= iBit<<i;
					}
					else
					{
						// In MSB-first order the first bit read lands highest. For example, iCount
						// 3 reading 1, 0, 1 gives 0b101 = 5.
						result |= iBit<<(iCount - i - 1);
					}
				}
			}
			return result;
		}

        public ulong ReadULongX(int iCount)
        {
            ulong result = 0;
            if (iCount > 64 || iCount > BitsInBuffer)
            {
                throw new ArgumentOutOfRangeException(String.Format("Invalid argument iCount = {0}", iCount));
            }
            for (int i = 0; i < iCount; i++)
            {
                ulong iBit = (uint)(ReadInt1());
                if (m_bParseLsbFirst)
                {
                    result |= (iBit << i);
                }
                else
                {
                    result |= (iBit << (iCount - i - 1));
                }
            }
            return result;
        }
	}
}
