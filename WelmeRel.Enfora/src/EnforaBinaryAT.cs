using System;

namespace WelmeRel.Enfora
{
	/// <summary>
	/// An AT command in the binary API form the modem takes over IP: the 4 byte header (API number
	/// 0, command type CommandAT, spare byte) and then the command text.
	/// </summary>
	public class EnforaBinaryAT
	{
		private byte[] m_arrData = null;

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="arrATCommand">The command text, e.g. "AT$OBDDAT=1,66"</param>
		public EnforaBinaryAT(byte[] arrATCommand)
		{
			m_arrData = new byte[4 + arrATCommand.Length];
			m_arrData[0] = 0x00;
			m_arrData[1] = 0x00;
			m_arrData[2] = (byte)CommandType.CommandAT;
			m_arrData[3] = 0x00;
			Buffer.BlockCopy(arrATCommand, 0, m_arrData, 4, arrATCommand.Length);
		}

		public byte[] ToByteArray()
		{
			return m_arrData;
		}
	}
}
