namespace WelmeRel.VelvoTro
{
	/// <summary>
	/// Helpers that build VelvoTro frames (see VelvoTroProtocol.WrapData): big-endian values and
	/// the escaping that VelvoTroParser.NextMsg undoes (0xDB as DB DD, 0x02 as DB D2, 0x03 as DB D3).
	/// </summary>
	public static class VelvoTroBuilder
	{
		/// <summary>
		/// Writes the low 16 bits of iValue big-endian at arrData[iIndex].
		/// </summary>
		public static void BuildUShort(int iValue, byte[] arrData, int iIndex)
		{
			arrData[iIndex] = (byte)((iValue >> 8) & 0xFF);
			arrData[iIndex + 1] = (byte)(iValue & 0xFF);
		}

		/// <summary>
		/// Length of arrData once escaped.
		/// </summary>
		public static int EscapeLength(byte[] arrData)
		{
			int iLength = arrData.Length;
			foreach (byte b in arrData)
			{
				if (b == 0xDB || b == 0x02 || b == 0x03)
				{
					iLength++;
				}
			}
			return iLength;
		}

		/// <summary>
		/// Writes arrData escaped into arrTarget from iIndex on; arrTarget must hold EscapeLength
		/// bytes from there. Returns the index after the last byte written.
		/// </summary>
		public static int Escape(byte[] arrData, byte[] arrTarget, int iIndex)
		{
			foreach (byte b in arrData)
			{
				switch (b)
				{
					case 0xDB:
						arrTarget[iIndex++] = 0xDB;
						arrTarget[iIndex++] = 0xDD;
						break;
					case 0x02:
						arrTarget[iIndex++] = 0xDB;
						arrTarget[iIndex++] = 0xD2;
						break;
					case 0x03:
						arrTarget[iIndex++] = 0xDB;
						arrTarget[iIndex++] = 0xD3;
						break;
					default:
						arrTarget[iIndex++] = b;
						break;
				}
			}
			return iIndex;
		}
	}
}
