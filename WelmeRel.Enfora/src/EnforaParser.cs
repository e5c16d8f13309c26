using System;
using System.Text;
using Privitix.Buffer;
using Privitix.Nmea;

namespace WelmeRel.Enfora
{
	/// <summary>
	/// Facillitate parsing of Enfora streams for all API devices
	/// </summary>
	public class EnforaParser : IPoolParser
	{
		#region Statics
		/// <summary>
		/// Parse arbitrary Latitude
		/// </summary>
		/// <param name="arrData"></param>
		/// <param name="iIndex"></param>
		/// <returns></returns>
		public static double ParseBinaryLatitude(byte []arrData, int iIndex)
		{
			// Value is signed 24-bit degrees and minutes scaled as DDMMmmm, e.g. 5912345 gives 59
			// degrees plus 12.345 minutes, which is 59.20575. Negative values keep the sign in
			// both parts because integer division truncates toward zero.
			int iLat = ParseInt24(arrData, iIndex);
			// Get the degree part
			int iLatDeg = iLat / 100000;
			// Get the minutes part
			double dblLatMin = (iLat - (iLatDeg * 100000.0))/1000.0;
			// Add the minutes to the degrees
			return iLatDeg + (dblLatMin / 60.0);
		}

		/// <summary>
		/// Parse arbitrary Longitude
		/// </summary>
		/// <param name="arrData"></param>
		/// <param name="iIndex"></param>
		/// <returns></returns>
		public static double ParseBinaryLongitude(byte []arrData, int iIndex)
		{
			// Same DDMMmmm scaling as latitude, but 4 bytes wide so three-digit degrees fit, e.g.
			// 18030000 gives 180.5.
			int iLong = ParseInt32(arrData, iIndex);
			// Get the degree part
			int iLonDeg = iLong / 100000;
			// Get the minutes part
			double dblLonMin = (iLong - (iLonDeg * 100000.0))/1000.0;
			// Add the minutes to the degrees
			return iLonDeg + (dblLonMin / 60.0);
		}

		/// <summary>
		/// Convert binary date/time of the format ddmmyy, hhmmss to DateTime class
		/// </summary>
		/// <param name="arrData"></param>
		/// <param name="iIndexDate"></param>
		/// <param name="iIndexTime"></param>
		/// <returns></returns>
		public static DateTime ParseBinaryDateTime(byte []arrData, int iIndexDate, int iIndexTime)
		{
			int iDate = ParseInt24(arrData, iIndexDate);
			int iTime = ParseInt24(arrData, iIndexTime);

			// A zero date field falls back to the current UTC time instead of being parsed.
			return (iDate != 0) ? Parser.ParseNmeaDateTime(iDate.ToString(), iTime.ToString()) : DateTime.UtcNow;
		}

		/// <summary>
		/// Same as ParseBinaryDateTime but without the fallback: a zero date is passed on as "0".
		/// </summary>
		public static DateTime ParseBinaryDateTime2(byte []arrData, int iIndexDate, int iIndexTime)
		{
			int iDate = ParseInt24(arrData, iIndexDate);
			int iTime = ParseInt24(arrData, iIndexTime);

			return Parser.ParseNmeaDateTime(iDate.ToString(), iTime.ToString());
		}

		/// <summary>
		/// Parse arbitrary 32bit integer
		/// </summary>
		/// <param name="arrData"></param>
		/// <param name="iIndex"></param>
		/// <returns></returns>
		public static int ParseInt32(byte []arrData, int iIndex)
		{
			// Big-endian. A first byte of 0x80 or more lands in the sign bit, so the result is
			// negative.
			return (arrData[iIndex] << 24) | (arrData[iIndex+1] << 16) | (arrData[iIndex+2] << 8) | arrData[iIndex+3];
		}

		/// <summary>
		/// Parse 24bit integer
		/// </summary>
		/// <param name="arrData"></param>
		/// <param name="iIndex"></param>
		/// <returns></returns>
		public static int ParseInt24(byte []arrData, int iIndex)
		{
			// Big-endian 24-bit two's complement, sign-extended into the top byte, e.g. FF FF FF
			// gives -1 and 80 00 00 gives -8388608.
			return ((arrData[iIndex] >= 0x80) ? unchecked((int)0xFF000000) : 0) | (arrData[iIndex] << 16) | (arrData[iIndex+1] << 8) | arrData[iIndex+2];
		}

		/// <summary>
		/// Parse 16bit integer
		/// </summary>
		/// <param name="arrData"></param>
		/// <param name="iIndex"></param>
		/// <returns></returns>
		public static int ParseInt16(byte []arrData, int iIndex)
		{
			// Big-endian and unsigned, always in the range 0 to 65535.
			return (arrData[iIndex] << 8) | arrData[iIndex+1];
		}

		/// <summary>
		/// Parse arbitrary byte array to a string
		/// </summary>
		/// <param name="arrData"></param>
		/// <param name="iIndexStart"></param>
		/// <param name="iLength"></param>
		/// <returns></returns>
		public static string ParseString(byte []arrData, int iIndexStart, int iLength)
		{
			// A length of zero means read to the end of the array.
			if(iLength == 0)
				iLength = arrData.Length - iIndexStart;
			return Encoding.ASCII.GetString(arrData, iIndexStart, iLength).Trim();
		}

		public static string ParseModemID(byte []arrData, int iIndexStart, int iLength)
		{
			// The bounds check runs before a zero length is expanded, so a zero length only
			// requires the start to be inside the array.
			if(iIndexStart + iLength > arrData.Length)
				return null;
			if(iLength == 0)
				iLength = arrData.Length - iIndexStart;
			for(int i=iIndexStart; i<iIndexStart+iLength; i++)
			{
				byte bData = arrData[i];
				// Any byte outside 32 to 122 rejects the whole id with null rather than returning
				// part of it.
				if(bData < 32 || bData > 122)
					return null;
			}
			return Encoding.ASCII.GetString(arrData, iIndexStart, iLength).Trim();
		}
		#endregion

		private bool m_bTcpStyle = false;
		/// <summary>
		/// Fixed 512-byte buffer. Write discards everything buffered when a new chunk would not
		/// fit.
		/// </summary>
		private Circular m_cirBuf = new Circular(512);

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="bTcpStyle"></param>
		public EnforaParser(bool bTcpStyle) : base()
		{
			m_bTcpStyle = bTcpStyle;
		}

		/// <summary>
		/// Data to be parsed
		/// </summary>
		/// <param name="arrData"></param>
		public void Write(byte []arrData)
		{
			// Just a test to make sure we don't crash
			if(arrData.Length+m_cirBuf.UsedLength > m_cirBuf.Length)
				m_cirBuf.Reset();
			m_cirBuf.Write(arrData);
		}

		/// <summary>
		/// Reset buffer
		/// </summary>
		public void Reset()
		{
			m_cirBuf.Reset();
		}

		/// <summary>
		/// Acquire data
		/// </summary>
		/// <returns></returns>
		public EnforaMessage NextMessage()
		{
			byte []arrParse = null;
			EnforaMessage emReturn = null;

			// In other modes everything buffered is treated as one message.
			if(m_bTcpStyle)
			{
				int iLength = 0;
				// In TCP mode each frame starts with a 2-byte big-endian length that counts those
				// 2 bytes. Lengths outside 6 to 256 discard the whole buffer to resynchronise.
				if(m_cirBuf.UsedLength > 2)
				{
					// Parse initial length
					iLength = ParseInt16(m_cirBuf.Peek(0, 2), 0);
					// Check length
					if(iLength < 6 || iLength > 256)
						m_cirBuf.Reset();
				}
				// Waits, returning null, until the whole frame including its header is buffered.
				if(iLength != 0 && iLength <= m_cirBuf.UsedLength)
				{
					// Have complete message, get it!
					m_cirBuf.Seek(2);
					arrParse = m_cirBuf.Read(iLength - 2);
				}
			}
			else
				arrParse = m_cirBuf.Read(m_cirBuf.UsedLength);
			
			if(arrParse != null)
			{
				// First match wins, so the order of these checks matters. Unrecognised data yields
				// null even though its bytes were already consumed.
				if(EnforaStatusAscii.IsStatusAscii(arrParse))
					emReturn = new EnforaStatusAscii(arrParse);
				else if(EnforaStatusBinary.IsStatusBinary(arrParse))
					emReturn = new EnforaStatusBinary(arrParse);
				else if(EnforaModemID.IsModemID(arrParse))
					emReturn = new EnforaModemID(arrParse);
				else if(EnforaStatusWakeup.IsWakeup(arrParse))
					emReturn = new EnforaStatusWakeup(arrParse);
				else if(EnforaATResponse.IsATResponse(arrParse))
					emReturn = new EnforaATResponse(arrParse);
				else if(EnforaError.IsError(arrParse))
					emReturn = new EnforaError(arrParse);
			}

			return emReturn;
		}

		/// <summary>
		/// Retrieve latest messages without removing it from stream
		/// </summary>
		/// <returns></returns>
		public virtual byte[] PeekBuffer()
		{
			// Returns the bytes not yet consumed without removing them, or null when the buffer is
			// empty.
			return (m_cirBuf.UsedLength > 0) ? m_cirBuf.Peek(0, m_cirBuf.UsedLength) : null;
		}

		#region Not implemented
        public byte[] ReadBuffer()
        {
            throw new NotImplementedException();
        }

        int IPoolParser.Write(byte[] arrData)
        {
            throw new NotImplementedException();
        }
		#endregion
	}
}
