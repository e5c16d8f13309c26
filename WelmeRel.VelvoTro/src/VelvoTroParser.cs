/*
 * Splits a byte stream into frames between 0x02 and 0x03, undoes 0xDB escape pairs and builds a
 * message object from each frame's second byte. Write fills a per-instance 2048-byte circular
 * buffer that NextMsg drains, while the static helpers decode big-endian values, tagged fields and
 * a 16-bit checksum.
 */
using System;
using System.Text;
using Privitix.Buffer;

namespace WelmeRel.VelvoTro
{
	public class VelvoTroParser
	{
		/// <summary>
		/// Big-endian, so bytes 01 2C give 300.
		/// </summary>
		public static int ParseUShort(byte[] arrData, int iIndex)
		{
			return (arrData[iIndex] << 8) + arrData[iIndex + 1];
		}

		/// <summary>
		/// Reads the four bytes as little-endian on any machine; on a big-endian host the array is
		/// briefly reversed in place and then restored.
		/// </summary>
		public static uint ParseUInt32(byte[] arrData, int iStartIndex)
		{
			uint iVal;

			// If Big Endian Machine i.e. Mac PowerPC
			if (BitConverter.IsLittleEndian == false)
				Array.Reverse(arrData, iStartIndex, 4);

			iVal = BitConverter.ToUInt32(arrData, iStartIndex);

			// Set back byte-order to input reference since Reverse is used
			if (BitConverter.IsLittleEndian == false)
				Array.Reverse(arrData, iStartIndex, 4);

			return iVal;
		}

		public static byte[] ParseBinaryField(byte[] arrMsg, int iIndex)
		{
			//	Start	Field	Format	Comments
			//	0	DataTag	%c	x00-x7E except 0xFF(msgID)
			//	1	[MSB]	DataLength	%c	

			byte[] arrData = null;

			// A 0xFF byte marks a binary field: a big-endian length follows at iIndex + 1 and the
			// data starts at iIndex + 3; any other byte yields null.
			if (arrMsg[iIndex] == 0xFF)	// Binary field starts with 0xFF
			{
				int iDataLength = VelvoTroParser.ParseUShort(arrMsg, iIndex + 1);
				arrData = new byte[iDataLength];
				for (int i = 0; i < iDataLength; ++i)
				{
					arrData[i] = arrMsg[iIndex + 3 + i];

				}
			}

			return arrData;
		}

		public static string ParseTextField(byte[] arrMsg, int iIndex)
		{
			string sData = null;

			// Text runs up to a 0x00 terminator, which is left out of the string.
			if (arrMsg[iIndex] != 0xFF)	// Not a binary field
			{
				int iFieldLength = 0;

				while (true)
				{
					// find the ending 0x00
					if (arrMsg[iFieldLength + iIndex] == 0x00)
						break;

					iFieldLength++;
				}

				sData = Encoding.ASCII.GetString(arrMsg, iIndex, iFieldLength);
			}

			return sData;
		}

		public static int CalculateCheckSum(byte[] arrData, int iStartIndex, int iLength)
		{
			ulong ulChecksum = 0;

			ushort usValue = 0;

			// Sums big-endian byte pairs; an odd last byte counts as the high byte, so 12 34 56
			// gives 0x1234 + 0x5600 = 0x6834.
			for (int i = 0; i < iLength - 1; i += 2)
			{
				usValue = (ushort)((arrData[iStartIndex + i] << 8) + arrData[iStartIndex + i + 1]);
				ulChecksum += (ulong)usValue;

			}

			if (iLength % 2 == 1)
			{
				usValue = (ushort)(arrData[iStartIndex + iLength - 1] << 8);
				ulChecksum += (ulong)usValue;
			}

			// do unsigned ones' complement addition of checksum and auxilliaryw checksum
			while (ulChecksum > 0xFFFF)
			{
				// Folds carries back into the low 16 bits, so 0x10000 becomes 0x0001; the sum is
				// returned without inversion.
				usValue = (ushort)((ulChecksum >> 16) & 0xFFFF);
				ulChecksum = (ulChecksum & 0xFFFF) + usValue;
			}

			return (int)ulChecksum;
		}

		private Circular m_cirBuf = new Circular(2048);
		public void Write(byte[] arrData)
		{
			// When the chunk would overflow, the buffer is cleared first, dropping any unread
			// partial frame.
			if (m_cirBuf.UsedLength + arrData.Length > m_cirBuf.Length)
			{
				m_cirBuf.Reset();
			}

			m_cirBuf.Write(arrData);
		}

		public VelvoTroMsg NextMsg()
		{
			VelvoTroMsg msg = null;

			// Find start marker
			int iIdx = m_cirBuf.FindData((byte)0x02);
			// With no start marker, every buffered byte is discarded.
			if (iIdx == -1)
			{
				m_cirBuf.Reset();
			}
			else
			{
				m_cirBuf.Seek(iIdx);

				// Find end marker
				int iEnd = 0;
				while (true)
				{
					// An 0x03 that is preceded by 0xDB is skipped.
					iEnd = m_cirBuf.FindData((byte)0x03, iEnd + 1);

					// Find last 0xDB
					if (iEnd == -1 || m_cirBuf.Peek(iEnd - 1, 1)[0] != 0xDB)
						break;
				}

				if (iEnd != -1) // has message
				{
					byte[] arrMsg = m_cirBuf.Read(iEnd + 1);

					// Count number of escaped chars
					int iNumEscaped = 0;
					foreach (byte bMsg in arrMsg)
					{
						if (bMsg == 0xDB)
							iNumEscaped++;
					}

					byte[] arrUnEscapedMsg = null;

					if (iNumEscaped == 0)
					{
						arrUnEscapedMsg = arrMsg;
					}
					else
					{
						// Each 0xDB and the byte after it become one byte, so 02 31 DB D3 03
						// becomes 02 31 03 03.
						arrUnEscapedMsg = new byte[arrMsg.Length - iNumEscaped];
						int i = 0, j = 0;
						while (i < arrMsg.Length)
						{
							if (arrMsg[i] == 0xDB)
							{
								if (arrMsg[i + 1] == 0xDD)
									arrUnEscapedMsg[j] = 0xDB;
								else if (arrMsg[i + 1] == 0xD2)
									arrUnEscapedMsg[j] = 0x02;
								else if (arrMsg[i + 1] == 0xD3)
									arrUnEscapedMsg[j] = 0x03;

								i++;
							}
							else
							{
								arrUnEscapedMsg[j] = arrMsg[i];
							}

							i++;
							j++;
						}
					}

					// Byte 1 picks the type (49 application, 50 presentation); keep-alive and
					// other frames leave msg null, which ends the caller's read loop.
					if (VelvoTroMsgApplication.IsApplication(arrUnEscapedMsg))
					{
						msg = new VelvoTroMsgApplication(arrUnEscapedMsg);
					}
					else if (VelvoTroMsgPresentation.IsPresentation(arrUnEscapedMsg))
					{
						msg = new VelvoTroMsgPresentation(arrUnEscapedMsg);
					}
					else if (VelvoTroMsgKeepAlive.IsKeepAlive(arrUnEscapedMsg))
					{
						// no message should be sent to the device...
					}
				}
			}

			return msg;
		}
	}
}
