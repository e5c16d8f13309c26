/*
 * Reads a C61 sentence that carries a timestamp, a port number and a raw binary payload after the
 * fifth comma. ParseSentence stores these in the fields behind Utc, Port and Payload; before it
 * runs they hold MinValue, 0 and null.
 */
using System;
using Privitix.Nmea;
using System.Globalization;

namespace WelmeRel.Jalneria
{
	public class Jalneria2Transmission : Jalneria2Base
	{
		public Jalneria2Transmission(Jalneria2Sentence meiSen)
			: base(meiSen)
		{
		}

		int m_iPort = 0;
		byte[] m_arrPayload = null;
		DateTime m_dtUtc = DateTime.MinValue;

		public int Port
		{
			get { return m_iPort; }
		}
		public DateTime Utc
		{
			get { return m_dtUtc; }
		}
		public byte[] Payload
		{
			get { return m_arrPayload; }
		}

		public static bool IsTransmission(Jalneria2Sentence meiSen)
		{
			return (meiSen != null && meiSen.GetField(2) == "C61" && meiSen.FieldCount > 4);
		}

		protected override Sentence BuildSentence()
		{
			throw new NotImplementedException("Jalneria2Transmission.BuildSentence() The method or operation is not implemented.");
		}

		protected override void ParseSentence(Sentence sentence)
		{
			Jalneria2Sentence sen = sentence as Jalneria2Sentence;
			if (!IsTransmission(sen))
				throw new FormatException(string.Format("Not a Jalneria2 Transmission {0}", sentence));

			try
			{
				// Field 3 must match yyyyMMddHHmmss exactly, and the result is marked as UTC.
				m_dtUtc = DateTime.ParseExact(sen.GetField(3), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
				m_dtUtc = DateTime.SpecifyKind(m_dtUtc, DateTimeKind.Utc);
				m_iPort = Parser.ParseNmeaInt(sen.GetField(4));
				byte[] arrData = sen.ToByteArray();
				int iCount = 0;
				// The payload starts after fields 0 to 4 and their five commas and leaves out the
				// last five bytes. For example, field lengths summing to 38 put the start at byte
				// 43, and a 60-byte message then yields a 12-byte payload.
				for (int i = 0; i <= 4; i++)
				{
					iCount += sen.GetField(i).Length;
				}
				iCount += 5;
				int iLength = arrData.Length - iCount - 5;
				m_arrPayload = new byte[iLength];
				Buffer.BlockCopy(arrData, iCount, m_arrPayload, 0, iLength);
			}
			catch (Exception e)
			{
				throw new FormatException(string.Format("Could not parse {0}", sentence), e);
			}
		}
	}
}
