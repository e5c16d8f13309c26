/*
 * Reassembles frames from a byte stream and turns them into report objects. Write appends received
 * bytes to a 512-byte circular buffer. NextPackage pulls at most one checksum-valid frame from the
 * front of that buffer per call. CreateBase then picks the report class for that frame's protocol
 * number. NextPackage returns null both when no full frame is buffered yet and when a frame is
 * dropped, so null alone doesn't tell these cases apart.
 */
using System;
using NLog;

namespace WelmeRel.Concox
{
	public class ConcoxGTParser : ConcoxParser
	{
		private Privitix.Buffer.Circular m_cirBuf;

		public ConcoxGTParser()
		{
			m_cirBuf = new Privitix.Buffer.Circular(512);
		}

		public int Write(byte[] arrData)
		{
			if (null != arrData)
			{
				// Data that would overflow the buffer empties it first, dropping any partial frame
				// it holds.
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

		public ConcoxGTPackage NextPackage()
		{
			ConcoxGTPackage package = null;
			int nStartIndexOfShortPackage = m_cirBuf.FindData(new byte[] { 0x78, 0x78 });
			int nStartIndexOfLongPackage = m_cirBuf.FindData(new byte[] { 0x79, 0x79 });
			// With no start marker anywhere, all buffered bytes are discarded.
			if (-1 == nStartIndexOfShortPackage && -1 == nStartIndexOfLongPackage)
			{
				m_cirBuf.Reset();
			}
			else
			{
				// Whichever marker is found first wins, and the bytes ahead of it are skipped.
				bool bShortPackage = (-1 != nStartIndexOfShortPackage) &&
					(-1 == nStartIndexOfLongPackage || nStartIndexOfShortPackage < nStartIndexOfLongPackage);
				int nStartIndex = bShortPackage ? nStartIndexOfShortPackage : nStartIndexOfLongPackage;
				if (nStartIndex > 0)
				{
					m_cirBuf.Seek(nStartIndex); // Skip bytes before start indication
				}

				if (m_cirBuf.UsedLength > (bShortPackage ? 5 : 6)) // Previous package less than end indication length
				{
					byte[] tmp = m_cirBuf.Peek(0, m_cirBuf.UsedLength);
					// Short frames have a one-byte length and long frames a two-byte length. For
					// example, length byte 0x0D gives an 18-byte frame.
					int nPackageSize = bShortPackage ? (tmp[2] + 5) : (ParseUInt16(tmp, 2) + 6);
					int nMinPackageSize = bShortPackage ? 10 : 11;
					// Too small to be a frame: only the two marker bytes are dropped, so the next
					// call searches again.
					if (nPackageSize < nMinPackageSize)
					{
						m_cirBuf.Seek(2); // Skip start indication of malformed package
						tmp = null;
					}
					else if (nPackageSize < tmp.Length)
					{
						tmp = m_cirBuf.Read(nPackageSize);
					}
					else if (nPackageSize == tmp.Length)
					{
						// Exactly one frame is buffered, so the peeked copy already holds it and
						// only the read position moves.
						m_cirBuf.Seek(nPackageSize);
					}
					else
					{
						// An incomplete frame stays buffered for a later Write.
						tmp = null;
					}

					if (null != tmp)
					{
						// A frame that fails its checksum has already been consumed and yields
						// null.
						if (ConcoxGTChecksum.VerifyChecksum(tmp))
						{
							package = new ConcoxGTPackage(tmp);
						}
					}
				}
			}

			return package;
		}

		/// <summary>
		/// Maps a frame's protocol number to its report class, returning null for a null package or
		/// an unlisted number.
		/// </summary>
		public static ConcoxGTBase CreateBase(ConcoxGTPackage package)
		{
			ConcoxGTBase baseReport = null;
			if (ConcoxGTLogin.IsLogin(package))
			{
				baseReport = new ConcoxGTLogin(package);
			}
			else if (ConcoxGT06Report10.IsReport10(package))
			{
				baseReport = new ConcoxGT06Report10(package);
			}
			else if (ConcoxGT06Report11.IsReport11(package))
			{
				baseReport = new ConcoxGT06Report11(package);
			}
			else if (ConcoxGT06Report12.IsReport12(package))
			{
				baseReport = new ConcoxGT06Report12(package);
			}
			else if (ConcoxGTReport13.IsReport13(package))
			{
				baseReport = new ConcoxGTReport13(package);
			}
			else if (ConcoxGT06Report16.IsReport16(package))
			{
				baseReport = new ConcoxGT06Report16(package);
			}
			else if (ConcoxGTReport22.IsReport22(package))
			{
				baseReport = new ConcoxGTReport22(package);
			}
			else if (ConcoxGTReport26.IsReport26(package))
			{
				baseReport = new ConcoxGTReport26(package);
			}
			else if (ConcoxGTReport27.IsReport27(package))
			{
				baseReport = new ConcoxGTReport27(package);
			}
			else if (ConcoxGT230Report28.IsReport28(package))
			{
				baseReport = new ConcoxGT230Report28(package);
			}
			else if (ConcoxGT230Report2A.IsReport2A(package))
			{
				baseReport = new ConcoxGT230Report2A(package);
			}
			else if (ConcoxGT230Report8C.IsReport8C(package))
			{
				baseReport = new ConcoxGT230Report8C(package);
			}
			else if (ConcoxGT06Report94.IsReport94(package))
			{
				baseReport = new ConcoxGT06Report94(package);
			}
			
			return baseReport;
		}
	}
}
