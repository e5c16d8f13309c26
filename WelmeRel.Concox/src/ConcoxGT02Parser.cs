using System;

namespace WelmeRel.Concox
{
	/// <summary>
	/// Takes GT02 frames (0x68 0x68 ... 0x0D 0x0A) out of the stream.
	/// </summary>
	public class ConcoxGT02Parser : ConcoxParser
	{
		/// <summary>
		/// Stream bytes build up here across calls until a whole frame can be taken out.
		/// </summary>
		private Privitix.Buffer.Circular m_cirBuf;

		public ConcoxGT02Parser()
		{
			m_cirBuf = new Privitix.Buffer.Circular(512);
		}

		public int Write(byte[] arrData)
		{
			if (null != arrData)
			{
				// As in the GT parser: new data that would overflow drops the unfinished frame.
				if ((m_cirBuf.UsedLength + arrData.Length) > m_cirBuf.Length)
				{
					m_cirBuf.Reset();
				}

				m_cirBuf.Write(arrData);

				return arrData.Length;
			}
			else
			{
				return 0;
			}
		}

		public void Reset()
		{
			m_cirBuf.Reset();
		}

		public byte[] ReadBuffer()
		{
			return m_cirBuf.Read(m_cirBuf.UsedLength);
		}

		/// <summary>
		/// Returns the next whole frame, or null when none is complete yet. A frame without its
		/// 0x0D 0x0A end is dropped by its start bytes, so a real frame inside it is still found.
		/// </summary>
		public ConcoxGT02Package NextPackage()
		{
			ConcoxGT02Package package = null;
			while (package == null)
			{
				int nStartIndex = m_cirBuf.FindData(new byte[] { 0x68, 0x68 });
				if (-1 == nStartIndex)
				{
					// Nothing in the buffer can begin a frame; a last 0x68 may be the first start byte.
					byte[] arrRest = m_cirBuf.Read(m_cirBuf.UsedLength);
					if (arrRest != null && arrRest.Length > 0 && arrRest[arrRest.Length - 1] == 0x68)
					{
						m_cirBuf.Write(new byte[] { 0x68 });
					}
					break;
				}
				if (nStartIndex > 0)
				{
					m_cirBuf.Seek(nStartIndex); // Skip bytes before start indication
				}
				if (m_cirBuf.UsedLength < 3)
				{
					break;
				}

				byte[] arrHeader = m_cirBuf.Peek(0, 3);
				// Start bytes, length byte, the counted bytes, 0x0D 0x0A
				int nPackageSize = arrHeader[2] + 5;
				if (m_cirBuf.UsedLength < nPackageSize)
				{
					// An incomplete frame stays buffered until more bytes arrive.
					break;
				}

				byte[] arrFrame = m_cirBuf.Peek(0, nPackageSize);
				if (nPackageSize >= 18 && arrFrame[nPackageSize - 2] == 0x0D && arrFrame[nPackageSize - 1] == 0x0A)
				{
					m_cirBuf.Seek(nPackageSize);
					package = new ConcoxGT02Package(arrFrame);
				}
				else
				{
					m_cirBuf.Seek(2); // Skip start indication of malformed package
				}
			}
			return package;
		}

		/// <summary>
		/// The report of a frame: a position report, or null for any other frame (heartbeat,
		/// command answer).
		/// </summary>
		public static ConcoxGT02Base CreateBase(ConcoxGT02Package package)
		{
			ConcoxGT02Base baseReport = null;
			if (ConcoxGT02Base.IsReport(package))
			{
				baseReport = new ConcoxGT02Base(package);
			}
			return baseReport;
		}
	}
}
