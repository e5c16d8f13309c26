using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Privitix.Nmea;
using Privitix.Buffer;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// Cuts generation-two sentences out of the stream. A sentence is "$$", the package flag, the
	/// length, ",IMEI,type,...", '*', two hex checksum digits and CR LF. The length counts the bytes
	/// from the first comma to the final LF, so payloads that hold CR LF themselves (transparent
	/// transmissions) stay whole. The checksum is the low byte of the sum of all bytes up to and
	/// including '*'. A frame that fails either check is skipped from its "$$".
	/// </summary>
	public class Jalneria2Parser : IPoolParser
	{
		private static readonly byte[] m_arrStart = new byte[] { (byte)'$', (byte)'$' };

		private Circular m_cirBuf = new Circular(8192);

		/// <summary>
		/// Event codes that stand for a status flag of the device definitions.
		/// </summary>
		private static readonly Dictionary<int, string> m_dicEventStatus = new Dictionary<int, string>
		{
			{ 1, "SOS" },
			{ 17, "LowBattery" },
			{ 19, "Overspeed" },
			{ 20, "Geofence" },
			{ 21, "Geofence" },
			{ 23, "ExternalPowerCut" },
			{ 24, "GpsBlind" },
			{ 28, "GpsAntennaCut" },
			{ 36, "Tow" },
			{ 42, "Movement" },
		};

		/// <summary>
		/// Headers of SMS reports and the event code of the same report over GPRS.
		/// </summary>
		private static readonly Dictionary<string, int> m_dicSmsHeaderEvent = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase)
		{
			{ "SOS", 1 },
			{ "Low Battery", 17 },
			{ "Speeding", 19 },
			{ "Enter Geo", 20 },
			{ "Exit Geo", 21 },
			{ "Ext Power On", 22 },
			{ "Ext Power Off", 23 },
			{ "GPS Signal Lost", 24 },
			{ "GPS Signal Recovery", 25 },
			{ "GPS Antenna Cut", 28 },
			{ "Now", 34 },
			{ "Track", 35 },
			{ "Tow", 36 },
			{ "Start Moving", 42 },
		};

		/// <summary>
		/// Date and time as yyMMddHHmmss in UTC, e.g. "100313094354"; anything else throws
		/// FormatException.
		/// </summary>
		public static DateTime Jalneria2ParseDateTime(string strField)
		{
			DateTime dt = DateTime.ParseExact(strField, "yyMMddHHmmss", CultureInfo.InvariantCulture);
			return DateTime.SpecifyKind(dt, DateTimeKind.Utc);
		}

		/// <summary>
		/// The status flag an event code sets, or null when the event sets none.
		/// </summary>
		public static string Jalneria2EventIDToStatus(int iEventID)
		{
			string strStatus = null;
			m_dicEventStatus.TryGetValue(iEventID, out strStatus);
			return strStatus;
		}

		/// <summary>
		/// The event code of an SMS report header, matched without case; an unknown header gives 0
		/// (no event).
		/// </summary>
		public static int Jalneria2SmsHeaderToEventID(string strHeader)
		{
			int iEventID = 0;
			if (strHeader != null)
				m_dicSmsHeaderEvent.TryGetValue(strHeader.Trim(), out iEventID);
			return iEventID;
		}

		/// <summary>
		/// Returns null for sentences of a type that is not handled.
		/// </summary>
		public static Jalneria2Base CreateBase(Jalneria2Sentence sen)
		{
			Jalneria2Base data = null;
			if (Jalneria2Report.IsReport(sen))
			{
				data = new Jalneria2Report(sen);
			}
			else if (Jalneria2Transmission.IsTransmission(sen))
			{
				data = new Jalneria2Transmission(sen);
			}
			return data;
		}

		/// <summary>
		/// The next whole sentence, or null until one is buffered.
		/// </summary>
		public Sentence NextSentence()
		{
			while (true)
			{
				int iStart = m_cirBuf.FindData(m_arrStart);
				if (iStart == -1)
				{
					// A last '$' may be the first half of the next "$$".
					if (m_cirBuf.UsedLength > 1)
						m_cirBuf.Seek(m_cirBuf.UsedLength - 1);
					return null;
				}
				m_cirBuf.Seek(iStart);

				int iComma = m_cirBuf.FindData((byte)',', 2);
				if (iComma == -1)
				{
					// "$$", a flag and at most five length digits come before the comma.
					if (m_cirBuf.UsedLength > 8)
					{
						m_cirBuf.Seek(2);
						continue;
					}
					return null;
				}

				int iLength = m_ParseLength(m_cirBuf.Peek(0, iComma));
				if (iLength < 0)
				{
					m_cirBuf.Seek(2);
					continue;
				}

				int iTotal = iComma + iLength;
				if (m_cirBuf.UsedLength < iTotal)
					return null;

				byte[] arrSentence = m_cirBuf.Peek(0, iTotal);
				if (!m_IsValid(arrSentence))
				{
					m_cirBuf.Seek(2);
					continue;
				}

				m_cirBuf.Seek(iTotal);
				return new Jalneria2Sentence(arrSentence);
			}
		}

		/// <summary>
		/// The length in a header "$$" + flag + digits, or -1 when the header is not of that form.
		/// </summary>
		private static int m_ParseLength(byte[] arrHeader)
		{
			if (arrHeader == null || arrHeader.Length < 4 || arrHeader.Length > 8)
				return -1;
			int iLength = 0;
			for (int i = 3; i < arrHeader.Length; i++)
			{
				if (arrHeader[i] < (byte)'0' || arrHeader[i] > (byte)'9')
					return -1;
				iLength = iLength * 10 + (arrHeader[i] - (byte)'0');
			}
			// At least ",*hh\r\n".
			return iLength >= 6 ? iLength : -1;
		}

		private static bool m_IsValid(byte[] arrSentence)
		{
			int iLength = arrSentence.Length;
			if (arrSentence[iLength - 2] != 0x0D || arrSentence[iLength - 1] != 0x0A || arrSentence[iLength - 5] != (byte)'*')
				return false;

			int iSum = 0;
			for (int i = 0; i <= iLength - 5; i++)
				iSum += arrSentence[i];

			int iChecksum;
			if (!int.TryParse(Encoding.ASCII.GetString(arrSentence, iLength - 4, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iChecksum))
				return false;
			return (iSum & 0xFF) == iChecksum;
		}

		#region IPoolParser Members

		public void Reset()
		{
			m_cirBuf.Reset();
		}

		public byte[] ReadBuffer()
		{
			if (m_cirBuf.UsedLength > 0)
				return m_cirBuf.Read(m_cirBuf.UsedLength);
			return null;
		}

		/// <summary>
		/// Data that would overflow the buffer is dropped together with what the buffer holds.
		/// </summary>
		public int Write(byte[] arrData)
		{
			if (arrData == null)
				return 0;
			if (m_cirBuf.UsedLength + arrData.Length > m_cirBuf.Length)
				m_cirBuf.Reset();
			return m_cirBuf.Write(arrData);
		}

		#endregion
	}
}
