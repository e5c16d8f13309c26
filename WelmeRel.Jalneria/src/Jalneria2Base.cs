using System;
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// Base of parsed generation-two sentences: an optional track point, the status values (never
	/// null, so device definitions can add to them), a reply for the device, and chat text when
	/// the sentence carries a chat message.
	/// </summary>
	public abstract class Jalneria2Base : NmeaBase
	{
		private TrackPoint m_tp = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();
		private byte[] m_arrReply = null;
		private string m_strChatMessage = null;

		protected Jalneria2Base(Jalneria2Sentence sen)
			: base(sen)
		{
		}

		public string IMEI
		{
			get { return (ToSentence() as Jalneria2Sentence).IMEI; }
		}

		public TrackPoint TrackPoint
		{
			get { return m_tp; }
		}

		protected void SetTrackPoint(TrackPoint tp)
		{
			m_tp = tp;
		}

		public Dictionary<string, object> Status
		{
			get { return m_dicStatus; }
		}

		/// <summary>
		/// A repeated name overwrites the earlier value.
		/// </summary>
		protected void AddStatus(string strName, object oValue)
		{
			m_dicStatus[strName] = oValue;
		}

		/// <summary>
		/// Bytes the protocol sends back to the device after handling the sentence, or null.
		/// </summary>
		public byte[] Reply
		{
			get { return m_arrReply; }
		}

		protected void SetReply(byte[] arrReply)
		{
			m_arrReply = arrReply;
		}

		/// <summary>
		/// Chat text sent by the device, or null when the sentence is not a chat message.
		/// </summary>
		public string ChatMessage
		{
			get { return m_strChatMessage; }
		}

		protected void SetChatMessage(string strChatMessage)
		{
			m_strChatMessage = strChatMessage;
		}
	}
}
