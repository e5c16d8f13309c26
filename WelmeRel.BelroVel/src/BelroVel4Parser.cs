using System;
using Privitix.Buffer;
using Privitix.Nmea;

namespace WelmeRel.BelroVel
{
	/// <summary>
	/// Parses the binary TZ protocol (TZ-AVL05 3G, TZ-AVL19). A packet is "TZ", a 2-byte length (of the bytes
	/// after it, up to the end), the data (header and blocks, see BelroVel4ReportBase), a 2-byte CRC (BelroVelCRC16
	/// of the bytes from the length on) and CR LF. The data type in bytes 4-5 is 0x80 for a GPRS report
	/// (BelroVel4ReportGPRS) and 0x01 for a picture packet (BelroVel4ReportPicture); other packets are skipped.
	/// All numbers are big-endian.
	/// </summary>
	public class BelroVel4Parser : IPoolParser
	{
		public const int TYPE_GPRS = 0x80;
		public const int TYPE_PICTURE = 0x01;

		private static byte[] m_arrPrefix = new byte[] { (byte)'T', (byte)'Z' };
		private Circular m_cirbuf = new Circular(8192);
		private string m_strUnitID = null;

		public static int ParseUInt16(byte[] arrData, int iIndex)
		{
			return (arrData[iIndex] << 8) | arrData[iIndex + 1];
		}

		public static int ParseUInt24(byte[] arrData, int iIndex)
		{
			return (arrData[iIndex] << 16) | (arrData[iIndex + 1] << 8) | arrData[iIndex + 2];
		}

		public static int ParseInt32(byte[] arrData, int iIndex)
		{
			return (arrData[iIndex] << 24) | (arrData[iIndex + 1] << 16) | (arrData[iIndex + 2] << 8) | arrData[iIndex + 3];
		}

		/// <summary>
		/// The IMEI of the unit of the last report, null before the first
		/// </summary>
		public string UnitID
		{
			get { return m_strUnitID; }
		}

		public int Write(byte[] arrData)
		{
			if (arrData == null)
				return 0;

			if (arrData.Length + m_cirbuf.UsedLength > m_cirbuf.Length)
			{
				m_cirbuf.Reset();
			}
			return m_cirbuf.Write(arrData);
		}

		public void Reset()
		{
			m_cirbuf.Reset();
		}

		public byte[] ReadBuffer()
		{
			return m_cirbuf.Read(m_cirbuf.UsedLength);
		}

		/// <summary>
		/// The next report, or null when no complete one is buffered.
		/// </summary>
		public BelroVel4ReportBase NextReport()
		{
			while (true)
			{
				int iStart = m_cirbuf.FindData(m_arrPrefix);
				if (iStart == -1)
				{
					// Keep a last "T" that may start a packet
					if (m_cirbuf.UsedLength > 0 && m_cirbuf.Peek(m_cirbuf.UsedLength - 1, 1)[0] == (byte)'T')
						m_cirbuf.Seek(m_cirbuf.UsedLength - 1);
					else
						m_cirbuf.Reset();
					return null;
				}
				m_cirbuf.Seek(iStart);

				byte[] arrHeader = m_cirbuf.Peek(0, 4);
				if (arrHeader == null)
					return null;

				int iTotal = ParseUInt16(arrHeader, 2) + 4;
				// header up to the GPS block length, CRC and CR LF
				if (iTotal < 28 + 4)
				{
					m_cirbuf.Seek(m_arrPrefix.Length);
					continue;
				}
				byte[] arrPacket = m_cirbuf.Peek(0, iTotal);
				if (arrPacket == null)
					return null;

				BelroVelCRC16 crc = new BelroVelCRC16();
				ushort usCrc = crc.Calc(arrPacket, 2, iTotal - 6);
				if (usCrc != ParseUInt16(arrPacket, iTotal - 4) || arrPacket[iTotal - 2] != '\r' || arrPacket[iTotal - 1] != '\n')
				{
					// Not a packet, go on after its "TZ"
					m_cirbuf.Seek(m_arrPrefix.Length);
					continue;
				}
				m_cirbuf.Seek(iTotal);

				BelroVel4ReportBase report = null;
				switch (ParseUInt16(arrPacket, 4))
				{
					case TYPE_GPRS:
						report = new BelroVel4ReportGPRS(arrPacket);
						break;
					case TYPE_PICTURE:
						report = new BelroVel4ReportPicture(arrPacket);
						break;
				}
				if (report != null)
				{
					m_strUnitID = report.UnitID;
					return report;
				}
			}
		}
	}
}
