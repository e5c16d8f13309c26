namespace WelmeRel.Concox
{
	/// <summary>
	/// One GT02 frame: 0x68 0x68, length (the bytes from byte 3 up to the 0x0D 0x0A end), power,
	/// GSM signal, IMEI (8 BCD bytes at byte 5), serial number (2 bytes), protocol number (byte
	/// 15), content, 0x0D 0x0A. Only a heartbeat is answered.
	/// </summary>
	public class ConcoxGT02Package
	{
		private byte[] m_arrData = null;
		private byte[] m_arrResponse = null;
		private string m_strIMEI = null;

		public ConcoxGT02Package(byte[] arrData)
		{
			m_arrData = arrData;

			// The 8 BCD bytes give 16 digits; leading zeros are removed, as for the GT login.
			m_strIMEI = ConcoxParser.ParseBCDString(m_arrData, 5, 8).TrimStart('0');

			if (ConcoxGT02HeartBeat.IsHeartBeat(this))
			{
				m_arrResponse = new byte[] { 0x54, 0x68, 0x1A, 0x0D, 0x0A };
			}
		}

		public int ProtocolNumber
		{
			get { return m_arrData[15]; }
		}

		public string IMEI
		{
			get { return m_strIMEI; }
		}

		/// <summary>
		/// The answer to send back, or null when the frame needs none.
		/// </summary>
		public byte[] Response
		{
			get { return m_arrResponse; }
		}

		public byte[] Data
		{
			get { return m_arrData; }
		}
	}
}
