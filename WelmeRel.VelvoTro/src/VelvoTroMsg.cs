using System;
using System.Collections.Generic;
using Privitix.Geo;

namespace WelmeRel.VelvoTro
{
	/// <summary>
	/// Base of the VelvoTro messages (Presentation, Application, KeepAlive): the unescaped frame is
	/// parsed once, by the subclass, into the unit ID, a track point and status values.
	/// </summary>
	public abstract class VelvoTroMsg
	{
		private string m_strUnitID = null;
		private TrackPoint m_trackPoint = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		protected VelvoTroMsg(byte[] arrMsg)
		{
			Parse(arrMsg);
		}

		protected abstract void Parse(byte[] arrMsg);

		/// <summary>
		/// The unit ID (IMEI) the message carries, or null
		/// </summary>
		public string UnitID
		{
			get { return m_strUnitID; }
		}

		protected void SetUnitID(string strUnitID)
		{
			m_strUnitID = strUnitID;
		}

		/// <summary>
		/// The position of the message, or null when it has none
		/// </summary>
		public TrackPoint TrackPoint
		{
			get { return m_trackPoint; }
		}

		protected void SetTrackPoint(TrackPoint tp)
		{
			m_trackPoint = tp;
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
	}
}
