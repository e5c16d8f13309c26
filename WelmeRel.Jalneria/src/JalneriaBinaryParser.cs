/*
 * Buffers incoming bytes in a 2048-byte circular buffer and cuts them into fixed-size binary
 * packets of a CCC message. The first call to NextReport or IMEI finds the '$$' header and reads
 * the message length, IMEI and package flag from its first three comma fields. NextReport then
 * returns one packet per call once enough data is present. When too few bytes remain for another
 * packet, it builds a 'CCC,<count>' acknowledgement in ACK and resets. A header whose third field
 * is not CCC marks the instance as not binary, and after that Write and NextReport do nothing.
 */
using System;
using System.Text;
using Privitix.Nmea;
using Privitix.Buffer;

namespace WelmeRel.Jalneria
{
	public class JalneriaBinaryParser : IPoolParser
	{
		public JalneriaBinaryReport NextReport()
		{
			if (m_bNotBinary)
				return null;

			m_ParseHeader();
			// The packet length is read only once per message, after all m_iLength bytes have
			// arrived; until then null is returned so the caller can write more data.
			if (m_iLength != 0 && m_iPacketLength == 0)
			{
				if (m_iLength > m_cirBuf.UsedLength)
					return null;
				if (m_iPacketLength == 0)
				{
					m_cirBuf.Seek(m_iBinaryStart);
					m_cirBuf.Seek(2);
					m_iPacketLength = m_cirBuf.ReadShort(false);
					m_cirBuf.Seek(4);
				}
			}

			JalneriaBinaryReport binRep = null;
			if (m_iPacketLength != 0)
			{
				byte[] arrPacket = m_cirBuf.Read(m_iPacketLength);
				binRep = new JalneriaBinaryReport(arrPacket);
				m_iPacketCount++;
				// Too few bytes for another packet ends the message: the ACK carries the number of
				// packets read, and Reset clears both the buffer and the header state.
				if (m_cirBuf.UsedLength < m_iPacketLength)
				{
					Jalneria2Builder sat = new Jalneria2Builder(m_strPackageFlag, m_strIMEI, "CCC," + m_iPacketCount);
					m_arrACK = sat.ToByteArray();
					Reset();
				}
			}
			return binRep;
		}
		
		// Assume clean message start.
		private void m_ParseHeader()
		{
			if (m_iLength == 0)
			{
				// The header needs three commas after '$$'; if fewer have arrived, nothing is set
				// and a later call tries again.
				int iIdx = m_cirBuf.FindData(new byte[] { (byte)'$', (byte)'$' });
				if (iIdx != -1)
				{
					m_cirBuf.Seek(iIdx);
					int iCtr = 0;
					int iFindStart = 0;
					while (iCtr < 3 && (iFindStart = m_cirBuf.FindData((byte)',', iFindStart + 1)) != -1)
						iCtr++;

					if (iCtr == 3)
					{
						string strHeader = Encoding.ASCII.GetString(m_cirBuf.Peek(0, iFindStart));
						string[] arrField = strHeader.Split(',');
						if (arrField[2] == "CCC")
						{
							// Field 0 after its first three characters is the decimal message
							// length; for example '$$A120' gives flag 'A' and length 120.
							m_iLength = int.Parse(arrField[0].Substring(3));
							m_strIMEI = arrField[1];
							m_iBinaryStart = iFindStart + 1;
							m_strPackageFlag = arrField[0].Substring(2, 1);
						}
						else
						{
							// A text report in the message. Don't try again on this message.
							m_bNotBinary = true;
						}
					}
				}
			}
		}

		public string IMEI
		{
			get
			{
				m_ParseHeader();
				return m_strIMEI;
			}
		}

		public byte[] ACK
		{
			get { return m_arrACK; }
		}

		int m_iLength = 0;
		int m_iPacketLength = 0;
		int m_iBinaryStart = 0;
		int m_iPacketCount = 0;
		string m_strPackageFlag = null;
		string m_strIMEI = null;
		bool m_bNotBinary = false;

		Circular m_cirBuf = new Circular(2048);

		private void m_ResetMessage()
		{
			m_iLength = 0;
			m_iPacketLength = 0;
			m_iBinaryStart = 0;
			m_iPacketCount = 0;
			m_strIMEI = null;
		}

		public void Reset()
		{
			m_cirBuf.Reset();
			m_ResetMessage();
		}

		public byte[] ReadBuffer()
		{
			return m_cirBuf.Read(m_cirBuf.UsedLength);
		}

		public int Write(byte[] arrData)
		{
			if (m_bNotBinary)
				return 0;

			// Data that would overflow the buffer discards everything already buffered, including
			// the header state, before it is written.
			if (arrData != null && m_cirBuf.UsedLength + arrData.Length > m_cirBuf.Length)
			{
				Reset();
			}
			return arrData != null ? m_cirBuf.Write(arrData) : 0;
		}

		byte[] m_arrACK = null;
	}
}
