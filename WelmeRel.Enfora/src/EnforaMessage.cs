using System;
using System.Collections.Generic;
using Privitix.Geo;

namespace WelmeRel.Enfora
{
	/// <summary>
	/// Base of all Enfora API messages. A message starts with a 4 byte header: the API number (2
	/// bytes), the command type (byte 2) and a spare byte; the constructor parses the message.
	/// </summary>
	public abstract class EnforaMessage
	{
		private byte[] m_arrData = null;
		private string m_strModemID = null;
		private TrackPoint m_tp = null;
		private Dictionary<string, object> m_dicStatus = null;

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="arrData">The message without the TCP length prefix</param>
		protected EnforaMessage(byte[] arrData)
		{
			m_arrData = arrData;
			Parse(arrData);
		}

		/// <summary>
		/// Parses the data common to all messages: the header must be complete.
		/// </summary>
		protected virtual void Parse(byte[] arrData)
		{
			if (arrData == null || arrData.Length < 4)
			{
				throw new FormatException("Enfora message shorter than its header");
			}
		}

		/// <summary>
		/// The modem (device) identifier, or null when the message carries none.
		/// </summary>
		public string ModemID
		{
			get { return m_strModemID; }
		}

		protected void SetModemID(string strModemID)
		{
			m_strModemID = strModemID;
		}

		/// <summary>
		/// The position of the message, or null when it has none.
		/// </summary>
		public virtual TrackPoint TrackPoint
		{
			get { return m_tp; }
		}

		protected void SetTrackPoint(TrackPoint tp)
		{
			m_tp = tp;
		}

		/// <summary>
		/// The named values of the message.
		/// </summary>
		public virtual Dictionary<string, object> Status
		{
			get
			{
				if (m_dicStatus == null)
				{
					m_dicStatus = new Dictionary<string, object>();
				}
				return m_dicStatus;
			}
		}

		/// <summary>
		/// A later value of the same name replaces the earlier one.
		/// </summary>
		protected void AddStatus(string strName, object oValue)
		{
			if (m_dicStatus == null)
			{
				m_dicStatus = new Dictionary<string, object>();
			}
			m_dicStatus[strName] = oValue;
		}

		/// <summary>
		/// The message as it came (no TCP length prefix).
		/// </summary>
		public byte[] ToByteArray()
		{
			return m_arrData;
		}

		/// <summary>
		/// The message as it comes over TCP: a 2 byte length (counting itself) before the data.
		/// </summary>
		public byte[] ToByteArrayTcp()
		{
			int iLength = m_arrData.Length + 2;
			byte[] arrReturn = new byte[iLength];
			arrReturn[0] = (byte)(iLength >> 8);
			arrReturn[1] = (byte)iLength;
			Buffer.BlockCopy(m_arrData, 0, arrReturn, 2, m_arrData.Length);
			return arrReturn;
		}

		public override string ToString()
		{
			return string.Format("{0} {1}", GetType().Name, ModemID);
		}
	}
}
