using System;
using Privitix.Buffer;

namespace WelmeRel.Holux
{
	/// <summary>
	/// Cuts Holux binary packets out of the stream and hands out their records one by one. A
	/// packet is 0xA5 0x5A, the IMEI (8 bytes BCD, padded with a leading 0), the record count (1
	/// byte), the records (HoluxBinaryBase.RECORD_LENGTH bytes each) and the XOR of all bytes
	/// after the start marker. A packet with a wrong checksum is dropped.
	/// </summary>
	public class HoluxBinaryParser
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		private const int HEADER_LENGTH = 11;

		private Circular m_cirBuf = new Circular(8192);
		private byte[] m_arrPacket = null;
		private long m_lIMEI = 0;
		private int m_iRecordCount = 0;
		private int m_iNextRecord = 0;

		public int Write(byte[] arrData, int iStart, int iLength)
		{
			// Data that would overflow the buffer is dropped together with what it holds.
			if (m_cirBuf.UsedLength + iLength > m_cirBuf.Length)
				m_cirBuf.Reset();
			return m_cirBuf.Write(arrData, iStart, iLength);
		}

		/// <summary>
		/// True when every record of the last packet has been handed out, so the packet can be
		/// acknowledged.
		/// </summary>
		public bool BetweenPackets
		{
			get { return m_arrPacket == null; }
		}

		/// <summary>
		/// The next record, or null until a whole packet is buffered.
		/// </summary>
		public HoluxBinaryBase NextSentence()
		{
			if (m_arrPacket == null && !m_ReadPacket())
				return null;

			HoluxBinaryBase record = new HoluxBinaryBase(m_lIMEI, m_arrPacket, HEADER_LENGTH + m_iNextRecord * HoluxBinaryBase.RECORD_LENGTH);
			m_iNextRecord++;
			if (m_iNextRecord >= m_iRecordCount)
				m_arrPacket = null;
			return record;
		}

		private bool m_ReadPacket()
		{
			while (true)
			{
				int iStart = m_cirBuf.FindData(new byte[] { 0xA5, 0x5A });
				if (iStart == -1)
				{
					// Keeps a last 0xA5 that may start a packet not yet complete.
					if (m_cirBuf.UsedLength > 1)
						m_cirBuf.Seek(m_cirBuf.UsedLength - 1);
					return false;
				}
				m_cirBuf.Seek(iStart);

				if (m_cirBuf.UsedLength < HEADER_LENGTH)
					return false;

				byte[] arrHeader = m_cirBuf.Peek(0, HEADER_LENGTH);
				int iCount = arrHeader[HEADER_LENGTH - 1];
				int iPacketLength = HEADER_LENGTH + iCount * HoluxBinaryBase.RECORD_LENGTH + 1;
				if (m_cirBuf.UsedLength < iPacketLength)
					return false;

				byte[] arrPacket = m_cirBuf.Read(iPacketLength);
				byte bChecksum = 0;
				for (int i = 2; i < iPacketLength - 1; i++)
					bChecksum ^= arrPacket[i];

				if (bChecksum != arrPacket[iPacketLength - 1] || iCount == 0)
				{
					m_nlog.Info("Holux binary packet dropped, checksum or record count wrong");
					continue;
				}

				m_lIMEI = long.Parse(m_BcdToString(arrPacket, 2, 8));
				m_iRecordCount = iCount;
				m_iNextRecord = 0;
				m_arrPacket = arrPacket;
				return true;
			}
		}

		private static string m_BcdToString(byte[] arrData, int iStart, int iLength)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = iStart; i < iStart + iLength; i++)
				sb.Append(arrData[i].ToString("X2"));
			return sb.ToString();
		}
	}
}
