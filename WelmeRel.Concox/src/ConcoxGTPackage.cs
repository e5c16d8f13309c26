/*
 * Wraps one frame and builds its 10-byte acknowledgement at construction, echoing the frame type,
 * protocol number and serial number.
 */
namespace WelmeRel.Concox
{
	public class ConcoxGTPackage
	{
		private byte[] m_arrData = null;
		private byte[] m_arrResponse = null;

		public ConcoxGTPackage(byte[] arrData)
		{
			m_arrData = arrData;

			// Response
			m_arrResponse = new byte[10];
			if (m_arrData[0] == 0x78)
			{
				m_arrResponse[0] = 0x78;
				m_arrResponse[1] = 0x78;
				// The length byte is 5 here and 6 for 0x79 frames; any other first byte leaves
				// bytes 0 to 3 as zero.
				m_arrResponse[2] = 0x05;
				m_arrResponse[3] = m_arrData[3];
			}
			else if (m_arrData[0] == 0x79)
			{
				m_arrResponse[0] = 0x79;
				m_arrResponse[1] = 0x79;
				m_arrResponse[2] = 0x06;
				m_arrResponse[3] = m_arrData[4];
			}

			m_arrResponse[4] = m_arrData[m_arrData.Length - 6]; // Information serial number high order
			m_arrResponse[5] = m_arrData[m_arrData.Length - 5]; // Serial number low

			// Covers response bytes 2 to 5 and writes the result to bytes 6 and 7.
			ConcoxGTChecksum.SetChecksum(m_arrResponse); // Checksum
			m_arrResponse[8] = 0x0D;
			m_arrResponse[9] = 0x0A;
		}

		public int ProtocolNumber
		{
			// 0x79 frames carry a two-byte length, which moves the protocol byte from index 3 to
			// index 4.
			get { return this.m_arrData[this.m_arrData[0] == 0x78 ? 3 : 4]; }
		}

		public byte[] Response
		{
			get { return this.m_arrResponse; }
		}

		public byte[] Data
		{
			get { return this.m_arrData; }
		}
	}
}
